/*
 * The wallet, the listing bid on and the bid's price in gems, or the bid to collect; the fields a
 * call does not need stay empty.
 */
using System;

[Serializable]
public class MarketplaceBidRequestData
{
	public string accountWalletId;
	public string marketplaceItemId;
	public string marketplaceItemBidId;
	public int price;

	public MarketplaceBidRequestData()
	{
	}

	public MarketplaceBidRequestData(string accountWalletId, string marketplaceItemId, string marketplaceItemBidId, int price)
	{
		this.accountWalletId = accountWalletId;
		this.marketplaceItemId = marketplaceItemId;
		this.marketplaceItemBidId = marketplaceItemBidId;
		this.price = price;
	}
}
