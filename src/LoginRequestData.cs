/*
 * The name and password a player signs in with.
 */
using System;

[Serializable]
public class LoginRequestData
{
	public string username;
	public string password;

	public LoginRequestData()
	{
	}

	public LoginRequestData(string username, string password)
	{
		this.username = username;
		this.password = password;
	}
}
