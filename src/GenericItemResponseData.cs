/*
 * What a call gave the account: items with their new quantities, currencies and points, profile
 * icons, and for a batch call how many of the sent entries it committed and which item ids it
 * consumed, in the order sent.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GenericItemResponseData
{
	public List<AccountItemObj> obtainedItems;
	public int axpObtained;
	public int gemObtained;
	public int hunterPointsObtained;
	public int exploreObtained;
	public int shardObtained;
	public int seasonPointsObtained;
	public int valorObtained;
	public int energyObtained;
	public List<string> profileIconsObtained;
	public int committedCount;
	public List<string> consumedItemIds;
}
