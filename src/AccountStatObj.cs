/*
 * An account's running stats: season level and points, the latest stage cleared, energy used
 * today, and how many primal cores it has salvaged, primal chests it has opened and meta crystals
 * it has crafted.
 */
using System;

[Serializable]
public class AccountStatObj
{
	public int seasonLevel;
	public int seasonPoint;
	public int latestStageCleared;
	public int dailyEnergyCount;
	public int salvagePrimalCount;
	public int primalChestOpened;
	public int metaCraftCount;
}
