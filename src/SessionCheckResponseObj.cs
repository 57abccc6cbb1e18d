/*
 * The server's reply to a session check: a result code, a message and the state of the session
 * behind the access token.
 */
using System;

[Serializable]
public class SessionCheckResponseObj
{
	public string resultCode;
	public string resultMessage;
	public string authState;

	/// <summary>
	/// True only for a result code of "0" with the state "active" (in any letter case).
	/// </summary>
	public bool IsActive()
	{
		return resultCode == "0" && string.Equals(authState, "active", StringComparison.OrdinalIgnoreCase);
	}
}
