/// <summary>
/// Two-value selector for a details view; PartsAndSkills is 0, so an unset field means
/// PartsAndSkills.
/// </summary>
public enum AxieDetailsContentMode
{
	PartsAndSkills,
	Equipment
}
