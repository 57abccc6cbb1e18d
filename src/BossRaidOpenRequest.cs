/*
 * Request body for summoning a boss.
 */
using System;

[Serializable]
public class BossRaidOpenRequest
{
	public BossRaidRequestData data;
}
