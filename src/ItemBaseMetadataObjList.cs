/*
 * Holds an item base's metadata entries as an array and finds one by its metadata name.
 */
using System;

[Serializable]
public class ItemBaseMetadataObjList
{
	public ItemBaseMetadataObj[] items;

	/// <summary>
	/// Returns the first entry whose name is the enum's name, or null when there is none.
	/// </summary>
	public ItemBaseMetadataObj GetItemBaseMetadataByName(ItemMetadataName metadataName)
	{
		if (items == null)
		{
			return null;
		}

		string name = metadataName.ToString();
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i] != null && name.Equals(items[i].name))
			{
				return items[i];
			}
		}

		return null;
	}
}
