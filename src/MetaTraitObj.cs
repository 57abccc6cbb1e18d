/*
 * One trait or special rolled on a meta crystal: its type, by name, and its amount.
 */
using System;

[Serializable]
public class MetaTraitObj
{
	public string type;
	public float factor;

	/// <summary>
	/// None when type names no trait.
	/// </summary>
	public MetaTraitType GetMetaTraitType()
	{
		MetaTraitType metaTraitType;
		return Enum.TryParse(type, out metaTraitType) ? metaTraitType : MetaTraitType.None;
	}
}
