/*
 * Reply to a summon: the new raid.
 */
using System;

[Serializable]
public class BossRaidOpenResponse
{
	public string resultCode;
	public string resultMessage;
	public BossRaidData data;
}
