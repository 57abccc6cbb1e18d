/*
 * Boss raid service contract: each call takes a wallet id or request plus a callback, and since
 * most callbacks carry no data, results are exposed through the eight response properties.
 */
using System;
using UnityEngine.Events;

public interface IBossRaidApi
{
	BossRaidBoardResponse BoardResponse
	{
		get;
	}

	BossRaidClaimRewardResponse ClaimResponse
	{
		get;
	}

	BossRaidDetailResponse DetailResponse
	{
		get;
	}

	BossRaidEndAttackResponse EndResponse
	{
		get;
	}

	BossRaidInitiateAttackResponse InitiateResponse
	{
		get;
	}

	BossRaidLobbyResponse LobbyResponse
	{
		get;
	}

	BossRaidMyRaidsResponse MyRaidsResponse
	{
		get;
	}

	BossRaidOpenResponse OpenResponse
	{
		get;
	}

	/// <summary>
	/// Like RefreshMyRaids and unlike RefreshBoard, this also takes a view string.
	/// </summary>
	void RefreshLobby(string accountWalletId, string view, UnityAction callback);

	void RefreshBoard(string accountWalletId, UnityAction callback);

	void RefreshDetail(string accountWalletId, string bossRaidId, UnityAction callback);

	void RefreshMyRaids(string accountWalletId, string view, UnityAction callback);

	void Open(BossRaidOpenRequest request, UnityAction callback);

	void Initiate(BossRaidAttackRequest request, UnityAction callback);

	void End(BossRaidEndAttackRequest request, UnityAction callback);

	/// <summary>
	/// ClaimAll alone takes neither a request nor a wallet id, and its Action receives the
	/// BossRaidClaimRewardResponse directly.
	/// </summary>
	void ClaimAll(Action<BossRaidClaimRewardResponse> callback);

	void Claim(BossRaidDetailRequest request, UnityAction callback);
}
