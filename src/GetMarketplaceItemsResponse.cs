/*
 * The server's reply listing marketplace listings, such as a wallet's own.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GetMarketplaceItemsResponse
{
	public string resultCode;
	public string resultMessage;
	public List<MarketplaceItemObj> data;
}
