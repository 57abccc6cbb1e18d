/*
 * The wallet and the creature a call acts on.
 */
using System;

[Serializable]
public class GenericAxieRequestData
{
	public string accountWalletId;
	public string axieId;

	public GenericAxieRequestData()
	{
	}

	public GenericAxieRequestData(string accountWalletId, string axieId)
	{
		this.accountWalletId = accountWalletId;
		this.axieId = axieId;
	}
}
