/*
 * One raid in full: the raid, its boss with the rewards, the ranking of its hunters, the weekly
 * attempts left, and the reward tiers (Owner, Contributor, Mvp) that the player has earned and
 * those already claimed.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BossRaidDetailData
{
	public BossRaidData BossRaid;
	public BossRaidBaseObj BossRaidBase;
	public List<BossRaidRankObj> ranking;
	public int weeklyAttemptsLeft;
	public List<string> eligibleTiers;
	public List<string> claimedTiers;
}
