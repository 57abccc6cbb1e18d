/*
 * Request body for the call that sends a finished battle's result.
 */
using System;

[Serializable]
public class BattleResultRequest
{
	public BattleResultRequestData data;
}
