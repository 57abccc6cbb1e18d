/*
 * A boss raid as the server shows it: the boss, the stage whose creatures fight as the boss, the
 * owner, the end date, the hunters who attacked it, whether the player has rewards to claim, and
 * its health: the boss's total HP and the damage all attackers have dealt so far.
 */
using System;

[Serializable]
public class BossRaidData
{
	public string id;
	public string bossRaidBaseId;
	public string bossName;
	public int stageNo;
	public int minDamage;
	public string ownerWalletId;
	public string ownerName;
	public string ownerProfileIconId;
	public long endsAt;
	public int participantCount;
	public bool claimable;
	public int maxHp;
	public int totalDamage;

	public int GetMaxHp()
	{
		return maxHp;
	}

	/// <summary>
	/// Total HP less the damage dealt; not clamped.
	/// </summary>
	public int GetRemainingHp()
	{
		return maxHp - totalDamage;
	}
}
