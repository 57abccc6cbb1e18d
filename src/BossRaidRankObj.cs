/*
 * One hunter in a raid's ranking: the place, the hunter and the damage dealt over all attacks.
 */
using System;

[Serializable]
public class BossRaidRankObj
{
	public int rank;
	public string accountWalletId;
	public string nickname;
	public int damage;
}
