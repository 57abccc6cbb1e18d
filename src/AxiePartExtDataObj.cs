/*
 * The progress of one creature part as the server keeps it: its part and morph ids, level and exp,
 * with the ids of its wallet and of the creature record it belongs to.
 */
using System;

[Serializable]
public class AxiePartExtDataObj
{
	public string id;
	public string axieId;
	public string partId;
	public string morphPartId;
	public int level;
	public int exp;
	public string axiePartExtDataAccountWalletId;
	public string axieextdataID;
}
