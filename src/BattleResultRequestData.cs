/*
 * The wallet, the stage the battle was fought at and the battle as exported at its end, with its
 * type and its winner.
 */
using System;

[Serializable]
public class BattleResultRequestData
{
	public string accountWalletId;
	public int stageNo;
	public BattleStateHeader battleState;

	public BattleResultRequestData()
	{
	}

	public BattleResultRequestData(string accountWalletId, int stageNo, BattleStateHeader battleState)
	{
		this.accountWalletId = accountWalletId;
		this.stageNo = stageNo;
		this.battleState = battleState;
	}
}
