/*
 * One possible drop of a land: the land it belongs to (empty for any land), the kind of drop, the
 * item and quantity it gives, and its weight among the land's drops.
 */
using System;

[Serializable]
public class LandDropRateObj
{
	public string landbaseID;
	public string dropType;
	public string itemName;
	public int itemQuantity;
	public int rate;
}
