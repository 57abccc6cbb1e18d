/*
 * The lobby's part selection screen; the settings popup reads whether its panel is open.
 */
using UnityEngine;

public class PartSelectController : MonoBehaviour
{
    public GameObject partSelectPanel;
}
