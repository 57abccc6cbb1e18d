/*
 * An owned meta crystal: its account item, its base, and the traits and specials it rolled, read
 * from the item's "Trait" and "Special" metadata (type name in value, amount in factor).
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MetaObj
{
	public AccountItemObj accountItemObj;
	public MetaBaseObj metaBaseObj;
	public List<MetaTraitObj> traits;
	public List<MetaTraitObj> specials;

	public MetaObj(AccountItemObj accountItemObj)
	{
		this.accountItemObj = accountItemObj;
		traits = new List<MetaTraitObj>();
		specials = new List<MetaTraitObj>();
		if (accountItemObj == null)
		{
			return;
		}

		ItemBaseObj itemBase = accountItemObj.ItemBase != null
			? accountItemObj.ItemBase
			: AxieDatabaseHelper.GetItemBaseById(accountItemObj.GetItemBaseId());
		metaBaseObj = itemBase != null ? AxieDatabaseHelper.GetMetaBaseByName(itemBase.name) : null;

		if (accountItemObj.ItemMetadatas == null || accountItemObj.ItemMetadatas.items == null)
		{
			return;
		}

		foreach (AccountItemMetadataObj metadata in accountItemObj.ItemMetadatas.items)
		{
			if (metadata == null)
			{
				continue;
			}

			MetaTraitObj trait = new MetaTraitObj();
			trait.type = metadata.value;
			trait.factor = metadata.factor;
			if ("Trait".Equals(metadata.name))
			{
				traits.Add(trait);
			}
			else if ("Special".Equals(metadata.name))
			{
				specials.Add(trait);
			}
		}
	}
}
