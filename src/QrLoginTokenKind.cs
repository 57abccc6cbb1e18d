/// <summary>
/// Kinds of login code payload; None is 0, the value when unset.
/// </summary>
public enum QrLoginTokenKind
{
	None,
	AccountToken,
	HandoffCode,
	SkyMavisAccessToken
}
