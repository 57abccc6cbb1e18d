/*
 * A bid on a marketplace listing: its price, the bidder, its status (2 lost, 3 collected) and a
 * summary of the listing it is on.
 */
using System;

[Serializable]
public class MarketplaceItemBidObj
{
	public string id;
	public int price;
	public string accountWalletId;
	public AccountWalletObj AccountWallet;
	public int status;
	public MarketplaceItemMiniObj MarketplaceItem;
}
