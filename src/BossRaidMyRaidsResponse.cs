/*
 * Reply to the player's raids: the summary and the raids of the tab asked for.
 */
using System;

[Serializable]
public class BossRaidMyRaidsResponse
{
	public string resultCode;
	public string resultMessage;
	public BossRaidListData data;
}
