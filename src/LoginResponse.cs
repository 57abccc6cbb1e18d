/*
 * The server's reply to signing in.
 */
using System;

[Serializable]
public class LoginResponse
{
	public string resultCode;
	public string resultMessage;
	public LoginResponseData data;
}
