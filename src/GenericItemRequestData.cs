/*
 * The wallet and account item a call acts on, with the quantity or item base it uses where the
 * call takes one. accountItemId may hold several ids joined by commas.
 */
using System;

[Serializable]
public class GenericItemRequestData
{
	public string accountWalletId;
	public string accountItemId;
	public int quantity;
	public string itemBaseId;

	public GenericItemRequestData()
	{
	}

	public GenericItemRequestData(string accountWalletId, string accountItemId)
	{
		this.accountWalletId = accountWalletId;
		this.accountItemId = accountItemId;
	}

	public GenericItemRequestData(string accountWalletId, string accountItemId, int quantity)
	{
		this.accountWalletId = accountWalletId;
		this.accountItemId = accountItemId;
		this.quantity = quantity;
	}

	public GenericItemRequestData(string accountWalletId, string accountItemId, string itemBaseId)
	{
		this.accountWalletId = accountWalletId;
		this.accountItemId = accountItemId;
		this.itemBaseId = itemBaseId;
	}
}
