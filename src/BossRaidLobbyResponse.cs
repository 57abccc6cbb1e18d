/*
 * Reply to the raid lobby: the summary and the active raids.
 */
using System;

[Serializable]
public class BossRaidLobbyResponse
{
	public string resultCode;
	public string resultMessage;
	public BossRaidListData data;
}
