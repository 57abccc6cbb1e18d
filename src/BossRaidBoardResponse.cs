/*
 * Reply to the summon board: the bosses that can be summoned.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BossRaidBoardResponse
{
	public string resultCode;
	public string resultMessage;
	public List<BossRaidBaseObj> data;
}
