/*
 * Record of one side at the end of a battle: its index, health, shield, resources, totals of what
 * it did, and its creatures.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PlayerStateHeader
{
	public int playerIndex;
	public int currentHealth;
	public int maxHealth;
	public int currentShield;
	public int[] resources;
	public int playerComboStreak;
	public int playerUseSkill;
	public int playerHeal;
	public int playerHighestHeal;
	public int playerShield;
	public int playerHighestShield;
	public int playerBreakShield;
	public int playerMatchMoon;
	public int playerMatchStar;
	public int playerMatchSun;
	public int playerMatchPower;
	public List<AxieStateHeader> axies;
}
