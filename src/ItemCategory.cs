/// <summary>
/// Six item categories, Consumable at 0 to Material at 5.
/// </summary>
public enum ItemCategory
{
	Consumable,
	Artifact,
	Chest,
	PrimalCore,
	MetaEssence,
	Material
}
