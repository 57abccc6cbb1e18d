/// <summary>
/// Three skill AI settings; Never is 0, so it is the default.
/// </summary>
public enum SkillAIType
{
	Never,
	Immediate,
	Random
}
