/*
 * The definition of one meta crystal at one grade: its name, type and affinity, how many traits
 * and specials it rolls and their ranges, and what crafting, upgrading and salvaging it cost and
 * give. The "Essence" recipe is one of these too.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MetaBaseObj
{
	public string name;
	public string type;
	public string affinity;
	public int grade;
	public int traitsNo;
	public int specialsNo;
	public int essenceRequired;
	public int shardRequired;
	public int salvagable;
	public int salvageReturn;
	public int upgradable;
	public int upgradeEssenceRequired;
	public int upgradeShardRequired;
	public float upgradeRate;
	public List<MetaTraitBaseObj> traits;
	public List<MetaTraitBaseObj> specials;

	/// <summary>
	/// The range of that trait among the traits, then the specials; null when neither has it.
	/// </summary>
	public MetaTraitBaseObj FindMetaTraitBase(MetaTraitType metaTraitType)
	{
		MetaTraitBaseObj traitBase = FindIn(traits, metaTraitType);
		return traitBase != null ? traitBase : FindIn(specials, metaTraitType);
	}

	private static MetaTraitBaseObj FindIn(List<MetaTraitBaseObj> traitBases, MetaTraitType metaTraitType)
	{
		if (traitBases == null)
		{
			return null;
		}

		string typeName = metaTraitType.ToString();
		foreach (MetaTraitBaseObj traitBase in traitBases)
		{
			if (traitBase != null && typeName.Equals(traitBase.type))
			{
				return traitBase;
			}
		}

		return null;
	}
}
