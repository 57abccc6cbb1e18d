/*
 * A player's account: its id, nickname and profile icon, gem and shard balances, how many
 * marketplace listings it may hold, and its running stats.
 */
using System;

[Serializable]
public class AccountWalletObj
{
	public string id;
	public string nickname;
	public string profileIconId;
	public int gemAmount;
	public int shardAmount;
	public int listLimit;
	public AccountStatObj AccountStat;
}
