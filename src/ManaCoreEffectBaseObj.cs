/*
 * One effect tier of a mana core: its type, by name, its amount, the charge that fires it (0 for
 * an effect at the start of battle) and the core grade from which it is active.
 */
using System;

[Serializable]
public class ManaCoreEffectBaseObj
{
	public string effectType;
	public float factor;
	public int threshold;
	public int requiredGrade;

	/// <summary>
	/// None when effectType names no effect.
	/// </summary>
	public ManaCoreEffectType GetEffectType()
	{
		ManaCoreEffectType manaCoreEffectType;
		return Enum.TryParse(effectType, out manaCoreEffectType) ? manaCoreEffectType : ManaCoreEffectType.None;
	}
}
