/*
 * Request body for signing in.
 */
using System;

[Serializable]
public class LoginRequest
{
	public LoginRequestData data;
}
