/*
 * An owned mana core: its account item, its base and its grade (the item's Grade metadata).
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[Serializable]
public class ManaCoreObj
{
	public AccountItemObj accountItemObj;
	public ManaCoreBaseObj manaCoreBase;
	public int grade;

	/// <summary>
	/// Fills the core from an item: the base named as the item's base and the grade from the
	/// Grade metadata's factor.
	/// </summary>
	public void ConvertFromAccountItem(AccountItemObj accountItem)
	{
		accountItemObj = accountItem;
		ItemBaseObj itemBase = accountItem.ItemBase != null
			? accountItem.ItemBase
			: AxieDatabaseHelper.GetItemBaseById(accountItem.GetItemBaseId());
		manaCoreBase = itemBase != null ? AxieDatabaseHelper.GetManaCoreBaseByName(itemBase.name) : null;

		AccountItemMetadataObj gradeMetadata = accountItem.ItemMetadatas != null && accountItem.ItemMetadatas.items != null
			? accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString())
			: null;
		grade = gradeMetadata != null ? (int)gradeMetadata.factor : 0;
	}

	/// <summary>
	/// The effects active at the core's grade; empty without a base.
	/// </summary>
	public List<ManaCoreEffectBaseObj> GetManaCoreEffectBases()
	{
		return manaCoreBase != null ? manaCoreBase.RetrieveManaEffectByGrade(grade) : new List<ManaCoreEffectBaseObj>();
	}

	/// <summary>
	/// The roman numeral that ends the base's name, e.g. "IV" for "Sun Mana IV"; "" when there is
	/// none.
	/// </summary>
	public string GetTier()
	{
		if (manaCoreBase == null || manaCoreBase.name == null)
		{
			return "";
		}

		Match match = Regex.Match(manaCoreBase.name, " ([IVXLCDM]+)$");
		return match.Success ? match.Groups[1].Value : "";
	}
}
