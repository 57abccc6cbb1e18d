/*
 * An owned primal core: its account item, its base, its grade (the item's Grade metadata), the
 * effects it has at that grade and the enchant on it, if any.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[Serializable]
public class PrimalCoreObj
{
	public AccountItemObj accountItemObj;
	public PrimalCoreBaseObj primalCoreBase;
	public int grade;
	public List<PrimalEffectBaseObj> primalEffectBases;
	public PrimalEnchantBaseObj primalEnchantBase;

	/// <summary>
	/// Fills the core from an item: the base named as the item's base, the grade from the Grade
	/// metadata's factor, the effects at that grade and the enchant from the Enchant metadata.
	/// </summary>
	public void ConvertFromAccountItem(AccountItemObj accountItem)
	{
		accountItemObj = accountItem;
		ItemBaseObj itemBase = accountItem.ItemBase != null
			? accountItem.ItemBase
			: AxieDatabaseHelper.GetItemBaseById(accountItem.GetItemBaseId());
		primalCoreBase = itemBase != null ? AxieDatabaseHelper.GetPrimalCoreBaseByName(itemBase.name) : null;

		AccountItemMetadataObj gradeMetadata = GetMetadata(accountItem, ItemMetadataName.Grade);
		grade = gradeMetadata != null ? (int)gradeMetadata.factor : 0;

		primalEffectBases = primalCoreBase != null
			? AxieDatabaseHelper.GetPrimalEffectBases(primalCoreBase.name, grade)
			: new List<PrimalEffectBaseObj>();
		primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBaseByEnchantMetadata(GetMetadata(accountItem, ItemMetadataName.Enchant));
	}

	public List<PrimalEffectBaseObj> GetPrimalEffectBases()
	{
		return primalEffectBases != null ? primalEffectBases : new List<PrimalEffectBaseObj>();
	}

	/// <summary>
	/// The roman numeral that ends the base's name, e.g. "II" for "Fire Core II"; "" when there is
	/// none.
	/// </summary>
	public string GetTier()
	{
		if (primalCoreBase == null || primalCoreBase.name == null)
		{
			return "";
		}

		Match match = Regex.Match(primalCoreBase.name, " ([IVXLCDM]+)$");
		return match.Success ? match.Groups[1].Value : "";
	}

	private static AccountItemMetadataObj GetMetadata(AccountItemObj accountItem, ItemMetadataName metadataName)
	{
		if (accountItem.ItemMetadatas == null || accountItem.ItemMetadatas.items == null)
		{
			return null;
		}

		return accountItem.ItemMetadatas.GetMetadataByName(metadataName.ToString());
	}
}
