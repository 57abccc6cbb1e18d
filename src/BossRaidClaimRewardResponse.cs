/*
 * Reply to a claim: the rewards obtained.
 */
using System;

[Serializable]
public class BossRaidClaimRewardResponse
{
	public string resultCode;
	public string resultMessage;
	public GenericItemResponseData data;
}
