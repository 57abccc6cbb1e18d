/*
 * Hands out the busy target of a button: the root given (a GameObject, or a CanvasGroup and its
 * GameObject), the CanvasGroup on it, its Button and its label. The label is the one given, or
 * else the first text under the root. A root keeps one target for as long as it lives, so a
 * screen that prepares it again while a request runs gets the busy one back and can tell. A null
 * root gives no target.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class LobbyBusyButtonUtility
{
    private static readonly Dictionary<GameObject, InlineBusyTarget> targets = new Dictionary<GameObject, InlineBusyTarget>();

    public static InlineBusyTarget Prepare(GameObject root, string busyText = null, TMP_Text label = null)
    {
        if (root == null)
        {
            return null;
        }

        return Prepare(root, root.GetComponent<CanvasGroup>(), busyText, label);
    }

    public static InlineBusyTarget Prepare(CanvasGroup root, string busyText = null, TMP_Text label = null)
    {
        if (root == null)
        {
            return null;
        }

        return Prepare(root.gameObject, root, busyText, label);
    }

    private static InlineBusyTarget Prepare(GameObject root, CanvasGroup canvasGroup, string busyText, TMP_Text label)
    {
        DropDestroyedRoots();

        InlineBusyTarget target;
        if (!targets.TryGetValue(root, out target))
        {
            target = new InlineBusyTarget();
            targets[root] = target;
        }

        // While busy the target keeps the parts whose idle look it holds, so the restore goes to
        // the same label and group.
        if (!target.isBusy)
        {
            target.canvasGroup = canvasGroup;
            target.button = root.GetComponentInChildren<Button>(true);
            target.label = label != null ? label : root.GetComponentInChildren<TMP_Text>(true);
            target.busyText = busyText;
        }

        return target;
    }

    private static void DropDestroyedRoots()
    {
        List<GameObject> destroyedRoots = new List<GameObject>();
        foreach (GameObject root in targets.Keys)
        {
            if (root == null)
            {
                destroyedRoots.Add(root);
            }
        }

        foreach (GameObject root in destroyedRoots)
        {
            targets.Remove(root);
        }
    }
}
