/*
 * Holds a player's stack of one item type, including how many are listed for sale, its base
 * definition and its metadata. The helpers compare items by rank, settle the two redundant base-id
 * fields, and derive the sellable and on-sale state from the quantities.
 */
using System;

[Serializable]
public class AccountItemObj
{
	public string id;
	public int quantity;
	public int quantityOnSale;
	public string accountItemItemBaseId;
	public string itemBaseID;
	public string accountItemAccountWalletId;
	public ItemBaseObj ItemBase;
	public AccountItemMetadataObjList ItemMetadatas;

	/// <summary>
	/// A missing ItemBase counts as rank 1. The result is negative when this item ranks lower, so
	/// it sorts items in ascending rank order.
	/// </summary>
	public int CompareByRank(AccountItemObj targetItem)
	{
		int sourceRank = ItemBase != null ? ItemBase.rank : 1;
		int targetRank = targetItem.ItemBase != null ? targetItem.ItemBase.rank : 1;
		return sourceRank - targetRank;
	}

	public string GetItemBaseId()
	{
		if (string.IsNullOrEmpty(accountItemItemBaseId))
		{
			return itemBaseID;
		}

		return accountItemItemBaseId;
	}

	/// <summary>
	/// If both ids are empty, both are filled from ItemBase.id. Otherwise each empty id is copied
	/// from the other, so afterwards both ids hold the same value unless both were empty and no
	/// ItemBase id was present.
	/// </summary>
	public void NormalizeItemBaseId()
	{
		if (string.IsNullOrEmpty(accountItemItemBaseId) &&
			string.IsNullOrEmpty(itemBaseID) &&
			ItemBase != null &&
			!string.IsNullOrEmpty(ItemBase.id))
		{
			accountItemItemBaseId = ItemBase.id;
			itemBaseID = ItemBase.id;
			return;
		}

		if (string.IsNullOrEmpty(accountItemItemBaseId))
		{
			accountItemItemBaseId = itemBaseID;
		}

		if (string.IsNullOrEmpty(itemBaseID))
		{
			itemBaseID = accountItemItemBaseId;
		}
	}

	/// <summary>
	/// For example, a quantity of 5 with 3 on sale leaves 2 available.
	/// </summary>
	public int GetAvailableQuantity()
	{
		return quantity - quantityOnSale;
	}

	public bool HasAvailableQuantity()
	{
		return GetAvailableQuantity() > 0;
	}

	/// <summary>
	/// True only when every unit is listed for sale and at least one is listed.
	/// </summary>
	public bool IsOnSale()
	{
		return GetAvailableQuantity() <= 0 && quantityOnSale > 0;
	}
}
