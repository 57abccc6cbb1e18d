/*
 * Request body for choosing the account's profile icon.
 */
using System;

[Serializable]
public class UpdateProfileIconIdRequest
{
	public UpdateProfileIconIdRequestData data;
}
