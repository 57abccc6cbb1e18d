/*
 * Shows a group of tip objects for a limited number of refreshes and hides them afterwards, or
 * whenever tips are hidden globally. Each refresh that shows the tips increments a per-key counter
 * in PlayerPrefs. With timesToShow at 10, the tips appear on the first ten refreshes and stay
 * hidden from the eleventh on.
 */
using System.Collections.Generic;
using UnityEngine;

public class TipsController : MonoBehaviour
{
    public string tipsKey;
    public int timesToShow = 10;

    public List<GameObject> tipsObjects;

    // Start is called before the first frame update
    void Start()
    {
        RefreshTips();
    }

    public void RefreshTips()
    {
        // When tipsKey is unset (null, or empty as the inspector leaves it) nothing changes and the
        // tip objects keep their current state.
        if (!string.IsNullOrEmpty(tipsKey))
        {
            bool shouldHideTips = false;
            if (PlayerPrefs.HasKey("HIDE_TIPS"))
            {
                if (PlayerPrefs.GetInt("HIDE_TIPS") == 1)
                {
                    shouldHideTips = true;
                }
            }
            else
            {
                // Seeds the global flag as 0. Only the value 1 hides tips.
                PlayerPrefs.SetInt("HIDE_TIPS", 0);
            }

            if (!shouldHideTips)
            {
                int timesShown = 0;
                if (PlayerPrefs.HasKey(tipsKey))
                {
                    timesShown = PlayerPrefs.GetInt(tipsKey);
                }

                if (timesShown < timesToShow)
                {
                    ShowTips();
                    // The counter only advances on refreshes that show the tips, so hidden
                    // refreshes never use up a showing.
                    PlayerPrefs.SetInt(tipsKey, timesShown + 1);
                }
                else
                {
                    HideTips();
                }
            }
            else
            {
                HideTips();
            }
        }
    }

    public void ShowTips()
    {
        if (tipsObjects != null)
        {
            foreach (GameObject tipsObject in tipsObjects)
            {
                tipsObject.SetActive(true);
            }
        }
    }

    public void HideTips()
    {
        if (tipsObjects != null)
        {
            foreach (GameObject tipsObject in tipsObjects)
            {
                tipsObject.SetActive(false);
            }
        }
    }
}
