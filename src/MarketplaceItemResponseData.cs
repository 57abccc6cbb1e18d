/*
 * The marketplace listing a call created or renewed.
 */
using System;

[Serializable]
public class MarketplaceItemResponseData
{
	public MarketplaceItemObj marketplaceItem;
}
