/*
 * Stands in for TextMesh Pro: text components hold their text and their sizing and wrapping
 * settings, and draw nothing.
 */
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text;
        public bool richText = true;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;
        public bool enableAutoSizing;
        public float fontSize = 36f;
        public float fontSizeMin;
        public float fontSizeMax;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public enum TextWrappingModes
    {
        Normal = 1,
    }

    public enum TextOverflowModes
    {
        Ellipsis = 1,
    }
}
