/*
 * The wallet, the creature giving and the creature receiving, the item base of the crystal used,
 * and, for a confirmed extreme transfusion, the token its preview returned.
 */
using System;

[Serializable]
public class TransferExpRequestData
{
	public string accountWalletId;
	public string fromAxieId;
	public string toAxieId;
	public string itemBaseId;
	public string extremePreviewToken;
}
