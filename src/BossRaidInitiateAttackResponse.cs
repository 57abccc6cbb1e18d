/*
 * Reply to the start of an attack: the raid as the battle starts.
 */
using System;

[Serializable]
public class BossRaidInitiateAttackResponse
{
	public string resultCode;
	public string resultMessage;
	public BossRaidData data;
}
