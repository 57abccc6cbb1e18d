/*
 * The wallet and the marketplace listing a call acts on; either may be empty when the call needs
 * only the other.
 */
using System;

[Serializable]
public class GenericMarketplaceItemRequestData
{
	public string accountWalletId;
	public string marketplaceItemId;

	public GenericMarketplaceItemRequestData()
	{
	}

	public GenericMarketplaceItemRequestData(string accountWalletId, string marketplaceItemId)
	{
		this.accountWalletId = accountWalletId;
		this.marketplaceItemId = marketplaceItemId;
	}
}
