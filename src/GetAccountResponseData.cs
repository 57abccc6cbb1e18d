/*
 * The signed-in account as the lobby loads it: the wallet with its stats, the items, the creatures
 * and the teams.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GetAccountResponseData
{
	public AccountWalletObj accountWallet;
	public AccountItemObjList listAccountItems;
	public List<Axie> axies;
	public List<TeamObj> teams;
}
