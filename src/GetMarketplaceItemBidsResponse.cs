/*
 * The server's reply listing the bids on a marketplace listing.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GetMarketplaceItemBidsResponse
{
	public string resultCode;
	public string resultMessage;
	public List<MarketplaceItemBidObj> data;
}
