/*
 * Models a mail message with its reward shards, gems and items, plus active and collected flags.
 * Reward items come either from the rewardItems array or from the single name and quantity pair,
 * and the entries themselves accept several field names.
 */
using System;
using UnityEngine;
    
[Serializable]
public class AccountMailObj
{
	public string id;
	public string accountWalletID;
	public long timestamp;
	public long expiryDate;
	public string sender;
	public string subject;
	public string body;
	public int rewardShard;
	public int rewardGem;
	public string rewardItemName;
	public int rewardItemQuantity;
	public AccountMailRewardItemObj[] rewardItems;
	public int active;
	public int collected;

	public AccountMailRewardItemObj[] GetRewardItems()
	{
		// A non-empty array takes precedence over the single-item fields.
		if (rewardItems != null && rewardItems.Length > 0)
		{
			return rewardItems;
		}

		if (!string.IsNullOrEmpty(rewardItemName) && rewardItemQuantity > 0)
		{
			// The single name and quantity pair is turned into a one-entry array, but only when
			// the name is set and the quantity is positive.
			return new AccountMailRewardItemObj[]
			{
				new AccountMailRewardItemObj(rewardItemName, rewardItemQuantity)
			};
		}

		// Returns an empty array rather than null, so callers can iterate without checking.
		return new AccountMailRewardItemObj[0];
	}
}

[Serializable]
public class AccountMailRewardItemObj
{
	public string itemName;
	public string rewardItemName;
	public string name;
	public int quantity;
	public int rewardItemQuantity;

	public AccountMailRewardItemObj()
	{
	}

	public AccountMailRewardItemObj(string itemName, int quantity)
	{
		this.itemName = itemName;
		this.quantity = quantity;
	}

	/// <summary>
	/// Uses itemName first, then rewardItemName, then name, which may be null.
	/// </summary>
	public string GetDisplayName()
	{
		if (!string.IsNullOrEmpty(itemName))
		{
			return itemName;
		}

		if (!string.IsNullOrEmpty(rewardItemName))
		{
			return rewardItemName;
		}

		return name;
	}

	/// <summary>
	/// Uses quantity if it is positive, and otherwise falls back to rewardItemQuantity, which may
	/// be 0.
	/// </summary>
	public int GetQuantity()
	{
		if (quantity > 0)
		{
			return quantity;
		}

		return rewardItemQuantity;
	}
}
