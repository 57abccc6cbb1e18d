/*
 * The server's reply to listing or relisting an item: the listing as it now stands.
 */
using System;

[Serializable]
public class MarketplaceItemResponse
{
	public string resultCode;
	public string resultMessage;
	public MarketplaceItemResponseData data;
}
