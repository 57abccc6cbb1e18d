/*
 * A summary of a marketplace listing as carried by a bid: the item and its base, the seller and
 * when the listing ends.
 */
using System;

[Serializable]
public class MarketplaceItemMiniObj
{
	public ItemBaseObj ItemBase;
	public AccountItemObj AccountItem;
	public AccountWalletObj AccountWallet;
	public long endDate;
}
