/*
 * A marketplace listing: the item and quantity listed, the seller, the starting price, when it
 * ends, how many bids it has and the latest one, and its status (1 while live and not collected).
 */
using System;

[Serializable]
public class MarketplaceItemObj
{
	public string id;
	public AccountItemObj AccountItem;
	public AccountWalletObj AccountWallet;
	public int price;
	public int quantity;
	public long endDate;
	public int bidCount;
	public int status;
	public MarketplaceItemBidObj latestBid;
}
