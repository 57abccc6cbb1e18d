/*
 * The wallet, the creature to morph and the account item of the scroll used.
 */
using System;

[Serializable]
public class MorphPartRequestData
{
	public string accountWalletId;
	public string axieId;
	public string accountItemId;
}
