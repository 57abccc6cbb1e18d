/// <summary>
/// Two mixer kinds; Axie is 0 and so the default.
/// </summary>
public enum MixerType
{
	Axie,
	Chimera
}
