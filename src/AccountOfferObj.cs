/*
 * Records how many times the account has bought a given offer and when it last bought it.
 */
using System;

[Serializable] 
public class AccountOfferObj
{
	public string id;
	public string offerBaseId;
	public int purchasedQuantity;
	public long lastPurchasedDate;
}
