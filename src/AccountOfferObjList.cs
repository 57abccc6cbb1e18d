/*
 * Holds an account's offer purchase records and finds one by its offer base id.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AccountOfferObjList
{
	public List<AccountOfferObj> items;

	/// <summary>
	/// Returns the first record whose offerBaseId matches, or null when items is null or nothing
	/// matches. Each record's offerBaseId must be non-null.
	/// </summary>
	public AccountOfferObj GetAccountOfferByOfferBaseId(string offerBaseId)
	{
		if (items != null)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].offerBaseId.Equals(offerBaseId))
				{
					return items[i];
				}
			}
		}

		return null;
	}
}
