/*
 * An item base and a quantity: one reward of a boss raid, or one item that a summon spends.
 */
using System;

[Serializable]
public class BossRaidRewardObj
{
	public string itemBaseId;
	public int quantity;
}
