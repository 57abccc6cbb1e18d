/*
 * The wallet, the item base acted on and how many of it.
 */
using System;

[Serializable]
public class GenericItemBaseRequestData
{
	public string accountWalletId;
	public string itemBaseId;
	public int quantity;

	public GenericItemBaseRequestData()
	{
	}

	public GenericItemBaseRequestData(string accountWalletId, string itemBaseId, int quantity)
	{
		this.accountWalletId = accountWalletId;
		this.itemBaseId = itemBaseId;
		this.quantity = quantity;
	}
}
