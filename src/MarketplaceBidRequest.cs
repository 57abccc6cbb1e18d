/*
 * Request body for a call on a bid: placing one on a marketplace listing, or collecting one.
 */
using System;

[Serializable]
public class MarketplaceBidRequest
{
	public MarketplaceBidRequestData data;
}
