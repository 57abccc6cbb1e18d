/*
 * Snapshot of one side during a battle: its index, health, shield, resources, burn and creatures.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PlayerStateData
{
	public int playerIndex;
	public int currentHealth;
	public int maxHealth;
	public int currentShield;
	public int[] resources;
	public int burnDamage;
	public List<AxieStateData> axies;
}
