/*
 * The wallet and the id of the profile icon it takes.
 */
using System;

[Serializable]
public class UpdateProfileIconIdRequestData
{
	public string accountWalletId;
	public string profileIconId;

	public UpdateProfileIconIdRequestData()
	{
	}

	public UpdateProfileIconIdRequestData(string accountWalletId, string profileIconId)
	{
		this.accountWalletId = accountWalletId;
		this.profileIconId = profileIconId;
	}
}
