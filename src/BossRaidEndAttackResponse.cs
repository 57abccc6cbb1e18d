/*
 * Reply to the end of an attack: the raid with the damage dealt.
 */
using System;

[Serializable]
public class BossRaidEndAttackResponse
{
	public string resultCode;
	public string resultMessage;
	public BossRaidData data;
}
