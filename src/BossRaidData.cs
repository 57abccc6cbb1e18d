/*
 * A boss raid's health as a battle starts: the boss's total HP and the damage all attackers have
 * dealt so far.
 */
using System;

[Serializable]
public class BossRaidData
{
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
