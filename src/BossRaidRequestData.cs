/*
 * The body of a boss raid call: the wallet and the raid, and as the call needs them the tab asked
 * for, the boss to summon, the reward tier to claim (empty for every tier earned) or the damage an
 * attack dealt.
 */
using System;

[Serializable]
public class BossRaidRequestData
{
	public string accountWalletId;
	public string bossRaidId;
	public string bossRaidBaseId;
	public string view;
	public string tier;
	public int damage;

	public BossRaidRequestData()
	{
	}

	public BossRaidRequestData(string accountWalletId, string bossRaidId)
	{
		this.accountWalletId = accountWalletId;
		this.bossRaidId = bossRaidId;
	}
}
