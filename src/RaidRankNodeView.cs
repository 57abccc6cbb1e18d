/*
 * One row of a raid's ranking: the place, the hunter and the damage dealt.
 */
using TMPro;
using UnityEngine;

[DisallowMultipleComponent]
public class RaidRankNodeView : MonoBehaviour
{
    public TMP_Text rankText;
    public TMP_Text playerNameText;
    public TMP_Text damageText;
}
