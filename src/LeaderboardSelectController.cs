/*
 * Shows and hides the leaderboard selection panel, with a click sound on open and close;
 * HideLeaderboardSelect hides it silently. leaderboardSelectPanel must be assigned, since it is
 * used without a check.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// 리더보드 선택 패널을 열고 닫는 컨트롤러.
/// </summary>
public class LeaderboardSelectController : MonoBehaviour
{
    public GameObject leaderboardSelectPanel;
    public void DisplayLeaderboardSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        leaderboardSelectPanel.SetActive(true);
    }

    public void CloseLeaderboardSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideLeaderboardSelect();
    }

    public void HideLeaderboardSelect()
    {
        leaderboardSelectPanel.SetActive(false);
    }
}
