/*
 * A boss that can be summoned for a raid, from the game data: its name, the stage whose creatures
 * fight as the boss, its total HP, how long a raid lasts, the least damage that makes a hunter a
 * contributor, the rewards of the owner, the contributors and the MVP, and the items a summon
 * spends.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BossRaidBaseObj
{
	public string id;
	public string name;
	public int stageNo;
	public int maxHp;
	public int durationHours;
	public int minDamage;
	public List<BossRaidRewardObj> ownerRewards;
	public List<BossRaidRewardObj> contributorRewards;
	public List<BossRaidRewardObj> mvpRewards;
	public List<BossRaidRewardObj> requirements;
}
