/*
 * Reply to one raid's detail.
 */
using System;

[Serializable]
public class BossRaidDetailResponse
{
	public string resultCode;
	public string resultMessage;
	public BossRaidDetailData data;
}
