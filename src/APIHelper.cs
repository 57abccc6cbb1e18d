/*
 * Talks to the game server. Each static call sends one request and, when the reply arrives (or the
 * request fails), stores the reply in its field on the instance and then calls the caller back; a
 * failed or unreadable request leaves that field null. The instance is kept across scenes and is
 * created on first use when no scene holds one.
 *
 * Protocol:
 * - Base address: the GAME_API_URL setting, default http://127.0.0.1:5180/.
 * - Each call is an HTTP POST to base + endpoint, the endpoint being the call's name in kebab case
 *   (UseItem: use-item, GetAccountItems: get-account-items), for the boss raid calls of
 *   IBossRaidApi after "boss-raid-" (Open: boss-raid-open). The body is the request object as
 *   JSON ({} for calls without arguments), Content-Type application/json, with the headers
 *   "Authorization: Bearer <access token>" and "X-Session-Id: <session id>" when those are set.
 * - Every reply is JSON {"resultCode": "0" on success or non-zero, "resultMessage": "...",
 *   "data": ...}; a refusal is such a reply with a non-zero code. A reply body is read whatever
 *   the HTTP status.
 * - DownloadImage is a GET of base + "images/" + path, answered with a PNG.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class APIHelper : MonoBehaviour, IBossRaidApi
{
    private const string ApiUrlSetting = "GAME_API_URL";
    private const string DefaultApiUrl = "http://127.0.0.1:5180/";
    private const int RequestTimeoutSeconds = 30;

    public static APIHelper instance;

    [NonSerialized] public LoginResponse loginResponse;
    [NonSerialized] public GetAccountResponse getAccountResponse;
    [NonSerialized] public SessionCheckResponseObj sessionCheckResponse;
    [NonSerialized] public GetAccountItemsResponseWrapper getAccountItemsResponseWrapper;
    [NonSerialized] public GenericItemResponse useItemResponse;
    [NonSerialized] public GenericItemResponse upgradeItemResponse;
    [NonSerialized] public GenericItemResponse salvageItemResponse;
    [NonSerialized] public GenericItemResponse resetItemResponse;
    [NonSerialized] public GenericItemResponse enchantItemResponse;
    [NonSerialized] public GenericItemResponse disenchantItemResponse;
    [NonSerialized] public GenericItemResponse removeEquipResponse;
    [NonSerialized] public GenericItemResponse craftMetaResponse;
    [NonSerialized] public GenericItemResponse upgradeMetaResponse;
    [NonSerialized] public GenericItemResponse salvageMetaResponse;
    [NonSerialized] public MarketplaceItemResponse listItemResponse;
    [NonSerialized] public MarketplaceItemResponse relistItemResponse;
    [NonSerialized] public GenericItemResponse collectMarketplaceItemSalesResponse;
    [NonSerialized] public GenericItemResponse collectMarketplaceItemReturnResponse;
    [NonSerialized] public GetMarketplaceItemsResponse getMarketplaceItemsResponse;
    [NonSerialized] public GetMarketplaceItemBidsResponse getMarketplaceItemBidsResponse;
    [NonSerialized] public GetMarketplaceItemsResponse getOpenMarketplaceItemsResponse;
    [NonSerialized] public GetMarketplaceItemBidsResponse getBidsByAccountResponse;
    [NonSerialized] public MarketplaceItemResponse bidItemResponse;
    [NonSerialized] public GenericItemResponse collectBidResponse;
    [NonSerialized] public GenericItemResponse morphPartResponse;
    [NonSerialized] public GenericItemResponse refineSpiritResponse;
    [NonSerialized] public TransferExpResponse transferExpResponse;
    [NonSerialized] public GenericItemResponse updateProfileIconIdResponse;
    [NonSerialized] public TeamResponse updateTeamResponse;
    [NonSerialized] public TeamResponse createTeamResponse;
    [NonSerialized] public BattleResultResponse submitBattleResultResponse;

    public BossRaidBoardResponse BoardResponse { get; private set; }
    public BossRaidClaimRewardResponse ClaimResponse { get; private set; }
    public BossRaidDetailResponse DetailResponse { get; private set; }
    public BossRaidEndAttackResponse EndResponse { get; private set; }
    public BossRaidInitiateAttackResponse InitiateResponse { get; private set; }
    public BossRaidLobbyResponse LobbyResponse { get; private set; }
    public BossRaidMyRaidsResponse MyRaidsResponse { get; private set; }
    public BossRaidOpenResponse OpenResponse { get; private set; }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    //------------- Sign-in and account ------------------------
    /// <summary>
    /// On success the access token and session id of the reply become the session's.
    /// </summary>
    public static void Login(string username, string password, Action callback)
    {
        LoginRequest request = new LoginRequest();
        request.data = new LoginRequestData(username, password);
        SendLobbyRequestOnce<LoginResponse>("login", request, response =>
        {
            instance.loginResponse = response;
            if (response != null && response.resultCode == "0" && response.data != null)
            {
                AxieSessionHelper.SetAccessToken(response.data.accessToken);
                AxieSessionHelper.SetSessionId(response.data.sessionId);
            }
            CallBack(callback);
        });
    }

    /// <summary>
    /// Reads the signed-in account: its wallet with stats, items, creatures and teams.
    /// </summary>
    public static void GetAccount(Action callback)
    {
        Send<GetAccountResponse>("get-account", null, response => instance.getAccountResponse = response, callback);
    }

    public static void SessionCheck(Action callback)
    {
        Send<SessionCheckResponseObj>("session-check", null, response => instance.sessionCheckResponse = response, callback);
    }

    public static void UpdateProfileIconId(string accountWalletId, string profileIconId, Action callback)
    {
        UpdateProfileIconIdRequest request = new UpdateProfileIconIdRequest();
        request.data = new UpdateProfileIconIdRequestData(accountWalletId, profileIconId);
        Send<GenericItemResponse>("update-profile-icon-id", request, response => instance.updateProfileIconIdResponse = response, callback);
    }

    //------------- Items ------------------------
    /// <summary>
    /// The wrapper's own resultCode is "0" whenever the server's reply could be read; the reply's
    /// code is in wrapper.response.
    /// </summary>
    public static void GetAccountItems(string accountWalletId, Action callback)
    {
        Send<GetAccountItemsResponse>("get-account-items", ItemRequest(new GenericItemRequestData(accountWalletId, null)), response =>
        {
            GetAccountItemsResponseWrapper wrapper = null;
            if (response != null)
            {
                wrapper = new GetAccountItemsResponseWrapper();
                wrapper.resultCode = "0";
                wrapper.resultMessage = response.resultMessage;
                wrapper.response = response;
            }
            instance.getAccountItemsResponseWrapper = wrapper;
        }, callback);
    }

    public static void UseItem(string accountWalletId, string accountItemId, int quantity, Action callback)
    {
        Send<GenericItemResponse>("use-item", ItemRequest(new GenericItemRequestData(accountWalletId, accountItemId, quantity)), response => instance.useItemResponse = response, callback);
    }

    public static void UpgradeItem(string accountWalletId, string accountItemId, Action callback)
    {
        UpgradeItem(accountWalletId, accountItemId, 1, callback);
    }

    public static void UpgradeItem(string accountWalletId, string accountItemId, int quantity, Action callback)
    {
        Send<GenericItemResponse>("upgrade-item", ItemRequest(new GenericItemRequestData(accountWalletId, accountItemId, quantity)), response => instance.upgradeItemResponse = response, callback);
    }

    /// <summary>
    /// accountItemIds is one id or several joined by commas.
    /// </summary>
    public static void SalvageItem(string accountWalletId, string accountItemIds, Action callback)
    {
        Send<GenericItemResponse>("salvage-item", ItemRequest(new GenericItemRequestData(accountWalletId, accountItemIds)), response => instance.salvageItemResponse = response, callback);
    }

    public static void ResetItem(string accountWalletId, string accountItemId, Action callback)
    {
        Send<GenericItemResponse>("reset-item", ItemRequest(new GenericItemRequestData(accountWalletId, accountItemId)), response => instance.resetItemResponse = response, callback);
    }

    /// <summary>
    /// itemBaseId is the item base of the crystal spent on the enchant.
    /// </summary>
    public static void EnchantItem(string accountWalletId, string accountItemId, string itemBaseId, Action callback)
    {
        Send<GenericItemResponse>("enchant-item", ItemRequest(new GenericItemRequestData(accountWalletId, accountItemId, itemBaseId)), response => instance.enchantItemResponse = response, callback);
    }

    public static void DisenchantItem(GenericItemRequest request, Action callback)
    {
        Send<GenericItemResponse>("disenchant-item", request, response => instance.disenchantItemResponse = response, callback);
    }

    public static void RemoveEquip(GenericItemRequest request, Action callback)
    {
        Send<GenericItemResponse>("remove-equip", request, response => instance.removeEquipResponse = response, callback);
    }

    //------------- Meta crystals ------------------------
    public static void CraftMeta(GenericItemBaseRequest request, Action callback)
    {
        Send<GenericItemResponse>("craft-meta", request, response => instance.craftMetaResponse = response, callback);
    }

    public static void UpgradeMeta(GenericItemRequest request, Action callback)
    {
        Send<GenericItemResponse>("upgrade-meta", request, response => instance.upgradeMetaResponse = response, callback);
    }

    public static void SalvageMeta(GenericItemRequest request, Action callback)
    {
        Send<GenericItemResponse>("salvage-meta", request, response => instance.salvageMetaResponse = response, callback);
    }

    //------------- Marketplace ------------------------
    public static void ListItem(ListItemRequest request, Action callback)
    {
        Send<MarketplaceItemResponse>("list-item", request, response => instance.listItemResponse = response, callback);
    }

    public static void RelistItem(GenericMarketplaceItemRequest request, Action callback)
    {
        Send<MarketplaceItemResponse>("relist-item", request, response => instance.relistItemResponse = response, callback);
    }

    public static void CollectMarketplaceItemSales(GenericMarketplaceItemRequest request, Action callback)
    {
        Send<GenericItemResponse>("collect-marketplace-item-sales", request, response => instance.collectMarketplaceItemSalesResponse = response, callback);
    }

    public static void CollectMarketplaceItemReturn(GenericMarketplaceItemRequest request, Action callback)
    {
        Send<GenericItemResponse>("collect-marketplace-item-return", request, response => instance.collectMarketplaceItemReturnResponse = response, callback);
    }

    public static void GetItemsByAccount(Action callback, string accountWalletId)
    {
        Send<GetMarketplaceItemsResponse>("get-items-by-account", MarketplaceItemRequest(accountWalletId, null), response => instance.getMarketplaceItemsResponse = response, callback);
    }

    public static void GetBidsByItem(Action callback, string marketplaceItemId)
    {
        Send<GetMarketplaceItemBidsResponse>("get-bids-by-item", MarketplaceItemRequest(null, marketplaceItemId), response => instance.getMarketplaceItemBidsResponse = response, callback);
    }

    /// <summary>
    /// The auctions of the other sellers that have not ended.
    /// </summary>
    public static void GetOpenMarketplaceItems(Action callback)
    {
        Send<GetMarketplaceItemsResponse>("get-open-marketplace-items", null, response => instance.getOpenMarketplaceItemsResponse = response, callback);
    }

    public static void GetBidsByAccount(Action callback, string accountWalletId)
    {
        Send<GetMarketplaceItemBidsResponse>("get-bids-by-account", MarketplaceItemRequest(accountWalletId, null), response => instance.getBidsByAccountResponse = response, callback);
    }

    /// <summary>
    /// On success the bid's gems have left the wallet; the reply holds the listing with the bid.
    /// </summary>
    public static void BidItem(MarketplaceBidRequest request, Action callback)
    {
        Send<MarketplaceItemResponse>("bid-item", request, response => instance.bidItemResponse = response, callback);
    }

    /// <summary>
    /// A won bid obtains the listed item; a lost one gives its gems back.
    /// </summary>
    public static void CollectBid(MarketplaceBidRequest request, Action callback)
    {
        Send<GenericItemResponse>("collect-bid", request, response => instance.collectBidResponse = response, callback);
    }

    //------------- Creatures ------------------------
    public static void MorphPart(MorphPartRequest request, Action callback)
    {
        Send<GenericItemResponse>("morph-part", request, response => instance.morphPartResponse = response, callback);
    }

    public static void RefineSpirit(GenericAxieRequest request, Action callback)
    {
        Send<GenericItemResponse>("refine-spirit", request, response => instance.refineSpiritResponse = response, callback);
    }

    public static void TransferExp(TransferExpRequest request, Action callback)
    {
        Send<TransferExpResponse>("transfer-exp", request, response => instance.transferExpResponse = response, callback);
    }

    //------------- Teams ------------------------
    public static void UpdateTeam(TeamRequest request, Action callback)
    {
        Send<TeamResponse>("update-team", request, response => instance.updateTeamResponse = response, callback);
    }

    public static void CreateTeam(TeamRequest request, Action callback)
    {
        Send<TeamResponse>("create-team", request, response => instance.createTeamResponse = response, callback);
    }

    //------------- Battle ------------------------
    /// <summary>
    /// A won adventure battle at the next stage raises the latest stage cleared.
    /// </summary>
    public static void SubmitBattleResult(BattleResultRequest request, Action callback)
    {
        Send<BattleResultResponse>("submit-battle-result", request, response => instance.submitBattleResultResponse = response, callback);
    }

    //------------- Boss raids ------------------------
    /// <summary>
    /// The summary and the raids of the view, a BossRaidTab name; RefreshLobby asks for the active
    /// raids, RefreshMyRaids for the player's own.
    /// </summary>
    public void RefreshLobby(string accountWalletId, string view, UnityAction callback)
    {
        Send<BossRaidLobbyResponse>("boss-raid-refresh-lobby", RaidRequest(accountWalletId, null, view), response => LobbyResponse = response, Then(callback));
    }

    public void RefreshBoard(string accountWalletId, UnityAction callback)
    {
        Send<BossRaidBoardResponse>("boss-raid-refresh-board", RaidRequest(accountWalletId, null, null), response => BoardResponse = response, Then(callback));
    }

    public void RefreshDetail(string accountWalletId, string bossRaidId, UnityAction callback)
    {
        Send<BossRaidDetailResponse>("boss-raid-refresh-detail", RaidRequest(accountWalletId, bossRaidId, null), response => DetailResponse = response, Then(callback));
    }

    public void RefreshMyRaids(string accountWalletId, string view, UnityAction callback)
    {
        Send<BossRaidMyRaidsResponse>("boss-raid-refresh-my-raids", RaidRequest(accountWalletId, null, view), response => MyRaidsResponse = response, Then(callback));
    }

    /// <summary>
    /// Spends the boss's requirements and starts a raid owned by the player.
    /// </summary>
    public void Open(BossRaidOpenRequest request, UnityAction callback)
    {
        Send<BossRaidOpenResponse>("boss-raid-open", request, response => OpenResponse = response, Then(callback));
    }

    /// <summary>
    /// Spends a weekly attempt; refused when none is left or the raid has ended.
    /// </summary>
    public void Initiate(BossRaidAttackRequest request, UnityAction callback)
    {
        Send<BossRaidInitiateAttackResponse>("boss-raid-initiate", request, response => InitiateResponse = response, Then(callback));
    }

    public void End(BossRaidEndAttackRequest request, UnityAction callback)
    {
        Send<BossRaidEndAttackResponse>("boss-raid-end", request, response => EndResponse = response, Then(callback));
    }

    public void ClaimAll(Action<BossRaidClaimRewardResponse> callback)
    {
        Send<BossRaidClaimRewardResponse>("boss-raid-claim-all", null, response => ClaimResponse = response, () =>
        {
            if (callback != null)
            {
                callback(ClaimResponse);
            }
        });
    }

    public void Claim(BossRaidDetailRequest request, UnityAction callback)
    {
        Send<BossRaidClaimRewardResponse>("boss-raid-claim", request, response => ClaimResponse = response, Then(callback));
    }

    //------------- Sending ------------------------
    /// <summary>
    /// Posts the body to the endpoint and hands the reply to onResponse, which is called exactly
    /// once: with null when the request failed or its reply could not be read. The reply is not
    /// stored on the instance.
    /// </summary>
    public static void SendLobbyRequestOnce<T>(string endpoint, object body, Action<T> onResponse) where T : class
    {
        string json = body != null ? JsonUtility.ToJson(body) : "{}";
        UnityWebRequest request = UnityWebRequest.Post(GetBaseUrl() + endpoint, json, "application/json");
        GetInstance().StartCoroutine(GetInstance().SendRequest(request, finished =>
        {
            T response = ReadReply<T>(finished);
            if (onResponse != null)
            {
                onResponse(response);
            }
        }));
    }

    /// <summary>
    /// Downloads the image at base + "images/" + path and calls back with the path and a sprite
    /// of it, or with null when the download or decoding failed.
    /// </summary>
    public static void DownloadImage(string path, Action<string, Sprite> callback)
    {
        UnityWebRequest request = UnityWebRequest.Get(GetBaseUrl() + "images/" + path);
        GetInstance().StartCoroutine(GetInstance().SendRequest(request, finished =>
        {
            Sprite sprite = null;
            byte[] bytes = finished.result == UnityWebRequest.Result.Success ? finished.downloadHandler.data : null;
            if (bytes != null && bytes.Length > 0)
            {
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (ImageConversion.LoadImage(texture, bytes, false))
                {
                    texture.name = path;
                    sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
            }
            if (callback != null)
            {
                callback(path, sprite);
            }
        }));
    }

    /// <summary>
    /// Sends the request and, once it has finished, successfully or not, hands it to onFinished.
    /// </summary>
    private IEnumerator SendRequest(UnityWebRequest request, Action<UnityWebRequest> onFinished)
    {
        using (request)
        {
            request.timeout = RequestTimeoutSeconds;
            string accessToken = AxieSessionHelper.GetAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
            {
                request.SetRequestHeader("Authorization", "Bearer " + accessToken);
            }
            string sessionId = AxieSessionHelper.GetSessionId();
            if (!string.IsNullOrEmpty(sessionId))
            {
                request.SetRequestHeader("X-Session-Id", sessionId);
            }

            yield return request.SendWebRequest();

            onFinished(request);
        }
    }

    private static void Send<T>(string endpoint, object body, Action<T> store, Action callback) where T : class
    {
        SendLobbyRequestOnce<T>(endpoint, body, response =>
        {
            store(response);
            CallBack(callback);
        });
    }

    /// <summary>
    /// Any reply body is read, so a refusal sent with an error status still reaches the caller.
    /// A connection failure, an empty body or one that is not the expected JSON gives null.
    /// </summary>
    private static T ReadReply<T>(UnityWebRequest request) where T : class
    {
        if (request.result != UnityWebRequest.Result.Success && request.result != UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogWarning("[api] " + request.error);
            return null;
        }

        string text = request.downloadHandler.text;
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        try
        {
            return JsonUtility.FromJson<T>(text);
        }
        catch (Exception exception)
        {
            Debug.LogWarning("[api] unreadable reply: " + exception.Message);
            return null;
        }
    }

    private static void CallBack(Action callback)
    {
        if (callback != null)
        {
            callback();
        }
    }

    private static GenericItemRequest ItemRequest(GenericItemRequestData data)
    {
        GenericItemRequest request = new GenericItemRequest();
        request.data = data;
        return request;
    }

    private static BossRaidDetailRequest RaidRequest(string accountWalletId, string bossRaidId, string view)
    {
        BossRaidDetailRequest request = new BossRaidDetailRequest();
        request.data = new BossRaidRequestData(accountWalletId, bossRaidId);
        request.data.view = view;
        return request;
    }

    private static Action Then(UnityAction callback)
    {
        return () =>
        {
            if (callback != null)
            {
                callback();
            }
        };
    }

    private static GenericMarketplaceItemRequest MarketplaceItemRequest(string accountWalletId, string marketplaceItemId)
    {
        GenericMarketplaceItemRequest request = new GenericMarketplaceItemRequest();
        request.data = new GenericMarketplaceItemRequestData(accountWalletId, marketplaceItemId);
        return request;
    }

    private static string GetBaseUrl()
    {
        string url = Environment.GetEnvironmentVariable(ApiUrlSetting);
        if (string.IsNullOrEmpty(url))
        {
            url = DefaultApiUrl;
        }
        return url.EndsWith("/") ? url : url + "/";
    }

    public static APIHelper GetInstance()
    {
        if (instance == null)
        {
            new GameObject("APIHelper").AddComponent<APIHelper>();
        }
        return instance;
    }
}
