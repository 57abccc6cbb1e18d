/// <summary>
/// Skill effect categories with None at 0, then Active, Passive and Trigger.
/// </summary>
public enum SkillEffectType
{
	None,
	Active,
	Passive,
	Trigger
}
