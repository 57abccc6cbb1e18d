/*
 * The definition of one mana core: its id, name and mana colour, what salvaging it gives, and its
 * effect tiers, each active from its own grade on.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ManaCoreBaseObj
{
	public string id;
	public string name;
	public string manaColor;
	public int salvageDustQuantity;
	public string salvageItemName;
	public int salvageItemQuantity;
	public List<ManaCoreEffectBaseObj> manaCoreEffectBases;

	/// <summary>
	/// The tiers active at that grade, in order: those whose requiredGrade is at most the grade.
	/// Never null.
	/// </summary>
	public List<ManaCoreEffectBaseObj> RetrieveManaEffectByGrade(int grade)
	{
		List<ManaCoreEffectBaseObj> effects = new List<ManaCoreEffectBaseObj>();
		if (manaCoreEffectBases == null)
		{
			return effects;
		}

		foreach (ManaCoreEffectBaseObj effect in manaCoreEffectBases)
		{
			if (effect != null && effect.requiredGrade <= grade)
			{
				effects.Add(effect);
			}
		}

		return effects;
	}
}
