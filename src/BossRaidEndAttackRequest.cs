/*
 * Request body for ending an attack with the damage it dealt.
 */
using System;

[Serializable]
public class BossRaidEndAttackRequest
{
	public BossRaidRequestData data;
}
