/*
 * The wallet, the account item to list, its price in gems and how many units the listing holds.
 */
using System;

[Serializable]
public class ListItemRequestData
{
	public string accountWalletId;
	public string accountItemId;
	public int price;
	public int quantity;

	public ListItemRequestData()
	{
	}

	public ListItemRequestData(string accountWalletId, string accountItemId, int price, int quantity)
	{
		this.accountWalletId = accountWalletId;
		this.accountItemId = accountItemId;
		this.price = price;
		this.quantity = quantity;
	}
}
