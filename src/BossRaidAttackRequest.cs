/*
 * Request body for starting an attack on a raid, which spends a weekly attempt.
 */
using System;

[Serializable]
public class BossRaidAttackRequest
{
	public BossRaidRequestData data;
}
