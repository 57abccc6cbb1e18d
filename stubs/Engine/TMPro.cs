/*
 * Stands in for TextMesh Pro: text components hold their text and their sizing settings, and draw
 * nothing.
 */
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text;
        public bool enableAutoSizing;
        public float fontSize = 36f;
        public float fontSizeMax;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
