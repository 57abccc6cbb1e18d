/*
 * Holds an item's metadata entries and finds one by its name.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AccountItemMetadataObjList
{
	public List<AccountItemMetadataObj> items;

	/// <summary>
	/// Returns the first entry whose name matches exactly, or null. Both items and each entry's
	/// name must be non-null.
	/// </summary>
	public AccountItemMetadataObj GetMetadataByName(string name)
	{
		for(int i = 0; i < items.Count; i++)
		{
			if (items[i].name.Equals(name))
			{
				return items[i];
			}
		}

		return null;
	}
}
