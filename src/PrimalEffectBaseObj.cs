/*
 * One effect of a primal core: its type, by name, and its amount.
 */
using System;

[Serializable]
public class PrimalEffectBaseObj
{
	public string effectType;
	public float factor;

	/// <summary>
	/// None when effectType names no effect.
	/// </summary>
	public PrimalEffectType GetEffectType()
	{
		PrimalEffectType primalEffectType;
		return Enum.TryParse(effectType, out primalEffectType) ? primalEffectType : PrimalEffectType.None;
	}
}
