/*
 * The access token and session id that the following requests carry.
 */
using System;

[Serializable]
public class LoginResponseData
{
	public string accessToken;
	public string sessionId;
}
