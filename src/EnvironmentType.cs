/// <summary>
/// Two environments; Dev is 0, so an unset value means Dev.
/// </summary>
public enum EnvironmentType
{
	Dev,
	Prod
}
