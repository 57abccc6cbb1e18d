/*
 * Plain data holders: a boss's lobby icon and detail artwork, keyed by the boss's id, and a
 * serializable reward slot whose root can be shown or hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class BossRaidVisualMapping
{
    public string bossRaidBaseId;
    public Sprite lobbyIcon;
    public Sprite detailArtwork;
}

[Serializable]
public class BossRaidRewardSlotView
{
    public GameObject root;
    public Image frameImage;
    public Image iconImage;
    public TMP_Text quantityText;

    public void SetVisible(bool visible)
    {
        if (root != null) root.SetActive(visible);
    }
}
