/// <summary>
/// Twenty metadata names, Feature at 0 to Icon at 19, in declaration order.
/// </summary>
public enum ItemMetadataName
{
	Feature,
	Battle,
	Experience,
	Duration,
	Enlist,
	Primal,
	Grade,
	Energy,
	Scout,
	AXP,
	Shard,
	Level,
	Parts,
	Part,
	Enchant,
	Mana,
	ManaColor,
	EffectType,
	Morphs,
	Icon
}
