/// <summary>
/// Picks Final or Base stats; Final is 0, so an unset field means Final.
/// </summary>
public enum AxieDetailsStatMode
{
	Final,
	Base
}
