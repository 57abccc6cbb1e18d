/*
 * Reply to a battle result: the account's stats as the server now holds them, the latest stage
 * cleared among them.
 */
using System;

[Serializable]
public class BattleResultResponse
{
	public string resultCode;
	public string resultMessage;
	public AccountStatObj data;
}
