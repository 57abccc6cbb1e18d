/*
 * Request body for a call on one marketplace listing, or on the listings of a wallet.
 */
using System;

[Serializable]
public class GenericMarketplaceItemRequest
{
	public GenericMarketplaceItemRequestData data;
}
