/*
 * The wallet and the team a call saves; a new team is sent without one.
 */
using System;

[Serializable]
public class TeamRequestData
{
	public string accountWalletId;
	public TeamObj team;

	public TeamRequestData()
	{
	}

	public TeamRequestData(string accountWalletId, TeamObj team)
	{
		this.accountWalletId = accountWalletId;
		this.team = team;
	}
}
