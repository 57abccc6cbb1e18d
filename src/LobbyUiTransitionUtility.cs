/*
 * Opens and closes the lobby's panels and pop-ups. Show activates the panel at once, so the caller
 * can lay it out or start its coroutines right after; Hide deactivates it. Both let a null panel,
 * or one already in the asked state, pass. The Immediate forms are the ones the tabs use to swap
 * two panels in place; Show and Hide play no animation, so both forms do the same.
 */
using UnityEngine;

public static class LobbyUiTransitionUtility
{
    public static void Show(GameObject panel)
    {
        ShowImmediate(panel);
    }

    public static void Hide(GameObject panel)
    {
        HideImmediate(panel);
    }

    public static void ShowImmediate(GameObject panel)
    {
        if (panel != null)
        {
            panel.SetActive(true);
        }
    }

    public static void HideImmediate(GameObject panel)
    {
        if (panel != null)
        {
            panel.SetActive(false);
        }
    }
}
