/*
 * The raid lobby: the weekly attempts left of the most, when they are reset, the hunter points,
 * how many raids have rewards to claim, and the raids of the tab asked for.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BossRaidListData
{
	public int weeklyAttemptsLeft;
	public int weeklyAttemptsMax;
	public long weeklyResetAt;
	public int hunterPoints;
	public int claimableCount;
	public List<BossRaidData> raids;
}
