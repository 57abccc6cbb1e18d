/*
 * Request body for reading one raid, or for claiming its rewards.
 */
using System;

[Serializable]
public class BossRaidDetailRequest
{
	public BossRaidRequestData data;
}
