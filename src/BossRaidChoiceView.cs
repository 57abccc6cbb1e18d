/*
 * One boss in the summon screen's choice strip: its button, icon and name, and the frame that
 * shows while it is the selected boss.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class BossRaidChoiceView : MonoBehaviour
{
    public Button button;
    public Image bossImage;
    public TMP_Text bossNameText;
    public GameObject selectedFrame;
}
