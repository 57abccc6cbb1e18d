/*
 * The lobby's land explore screen; the settings popup reads whether its panel is open.
 */
using UnityEngine;

public class LandExploreController : MonoBehaviour
{
    public GameObject landExplorePanel;
}
