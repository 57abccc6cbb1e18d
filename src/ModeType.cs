/// <summary>
/// Twenty modes numbered 0 to 19 with None placed last at 20, so default(ModeType) is Headstrong,
/// not None.
/// </summary>
public enum ModeType
{
	Headstrong,
	Weakstart,
	Nullshield,
	Bloodmoon,
	Bomber,
	Slasher,
	TriggerOverload,
	Overheal,
	Piercer,
	ShieldBash,
	MightSurge,
	HealSurge,
	ShieldSurge,
	Resourceful,
	Berserker,
	MetalArmor,
	CrossSlasher,
	Thunderstrike,
	ManaVoid,
	ManaSwap,
	None
}
