/*
 * Runs the boss raids of the lobby through their views and the IBossRaidApi. The lobby view lists
 * the raids of a tab (Active: every raid still running; My raids: the running raids the player
 * owns or has attacked; Completed: the ended raids the player took part in) with the weekly
 * attempts, the count-down to their reset and the hunter points, and claims every reward earned.
 * A row opens the detail view: the boss, its health, the owner and the ranking, the rewards of the
 * owner, the contributors and the MVP with a claim button for each tier earned, and the battle
 * button, off with its reason when no weekly attempt is left. The summon view lists the bosses
 * with their rewards and requirements and summons the selected one. A boss's art comes from the
 * visual mapping of its id. A battle keeps the raid in the session for the Battle scene, whose
 * boss starts at the raid's remaining HP.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the raid lobby, detail and summon views from responses of the IBossRaidApi fetched in
/// Start. Picking a tab fetches the list and pours it into pooled rows, a row opens the detail, and
/// the summon view fills a pooled strip of bosses from the board. Each claim, whether one raid, one
/// tier or all, ends in FinishClaim, which reapplies items and reloads what is on screen. The
/// loaded lobby list, the shown detail, the boss list and the selected boss index are shared state.
/// Update rewrites every timer label each frame from that state, and a null lobby list or detail
/// stops it.
/// </summary>
public class BossRaidController : MonoBehaviour
{
    /// <summary>
    /// These exact strings go out as the claim tier and are matched against the detail's eligible
    /// and claimed tier lists.
    /// </summary>
    private const string OWNER_TIER = "Owner";
    private const string CONTRIBUTOR_TIER = "Contributor";
    private const string MVP_TIER = "Mvp";

    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public BossRaidLobbyView lobbyView;
    public BossRaidDetailView detailView;
    public BossRaidSummonView summonView;
    /// <summary>
    /// Searched by boss base id; a boss with no entry gets its images hidden.
    /// </summary>
    public List<BossRaidVisualMapping> visualMappings;

    public BossRaidTab currentTab;
    /// <summary>
    /// Kept between openings of the summon view and clamped to the new boss count there.
    /// </summary>
    public int selectedBossIndex;
    /// <summary>
    /// Null while nothing is loaded or after a failed load; Update and the timers rely on that.
    /// </summary>
    [NonSerialized] public BossRaidListData lobbyData;
    /// <summary>
    /// Null while the detail view is closed, so Battle, ClaimTier and the post-claim reload do
    /// nothing.
    /// </summary>
    [NonSerialized] public BossRaidDetailData detailData;
    [NonSerialized] public List<BossRaidBaseObj> bossRaidBases = new List<BossRaidBaseObj>();

    private IBossRaidApi bossRaidApi;
    /// <summary>
    /// Pools that only grow; surplus entries are cleared or hidden rather than destroyed.
    /// </summary>
    private readonly List<BossRaidNodeView> rows = new List<BossRaidNodeView>();
    private readonly List<BossRaidChoiceView> choices = new List<BossRaidChoiceView>();
    private readonly List<RaidRankNodeView> rankRows = new List<RaidRankNodeView>();

    private void Awake()
    {
        lobbyView.backButton.onClick.AddListener(CloseBossRaid);
        // The enum is cast to int because SelectTab takes an int and casts it back.
        lobbyView.activeButton.onClick.AddListener(() => SelectTab((int)BossRaidTab.Active));
        lobbyView.myRaidsButton.onClick.AddListener(() => SelectTab((int)BossRaidTab.MyRaids));
        lobbyView.completedButton.onClick.AddListener(() => SelectTab((int)BossRaidTab.Completed));
        lobbyView.claimAllButton.onClick.AddListener(ClaimAll);
        lobbyView.summonButton.onClick.AddListener(DisplaySummon);
        detailView.closeButton.onClick.AddListener(CloseDetail);
        detailView.battleButton.onClick.AddListener(Battle);
        detailView.ownerClaimButton.onClick.AddListener(() => ClaimTier(OWNER_TIER));
        detailView.contributorClaimButton.onClick.AddListener(() => ClaimTier(CONTRIBUTOR_TIER));
        detailView.mvpClaimButton.onClick.AddListener(() => ClaimTier(MVP_TIER));
        summonView.closeButton.onClick.AddListener(CloseSummon);
        summonView.summonButton.onClick.AddListener(Summon);
    }

    /// <summary>
    /// The views stay closed until the raids are opened.
    /// </summary>
    private void Start()
    {
        // The API is only assigned here, so no request can be made before Start has run.
        bossRaidApi = APIHelper.GetInstance();
        lobbyView.gameObject.SetActive(false);
        detailView.gameObject.SetActive(false);
        summonView.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ticks the weekly reset count-down and the raids' timers.
    /// </summary>
    private void Update()
    {
        if (lobbyData != null && lobbyView.GetWeeklyResetTimerText() != null)
        {
            lobbyView.GetWeeklyResetTimerText().text = "Resets in " + TimeLeft(lobbyData.weeklyResetAt);
        }
        // Row i shows raid i because ShowRows binds them in the same order; the bound on both
        // counts covers pooled rows beyond the list.
        for (int i = 0; lobbyData != null && i < lobbyData.raids.Count && i < rows.Count; i++)
        {
            rows[i].timerText.text = TimerText(lobbyData.raids[i]);
        }
        if (detailData != null)
        {
            detailView.timerText.text = TimerText(detailData.BossRaid);
        }
    }

    //------------- Lobby ------------------------
    public void DisplayBossRaid()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(lobbyView.gameObject);
        // Each opening starts on the Active tab and refetches it.
        SelectTab((int)BossRaidTab.Active);
    }

    public void CloseBossRaid()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Hide(summonView.gameObject);
        LobbyUiTransitionUtility.Hide(detailView.gameObject);
        LobbyUiTransitionUtility.Hide(lobbyView.gameObject);
    }

    /// <summary>
    /// Shows the tab (a BossRaidTab value) and fetches its raids: the active ones through
    /// RefreshLobby, the player's own through RefreshMyRaids.
    /// </summary>
    public void SelectTab(int tab)
    {
        currentTab = (BossRaidTab)tab;
        lobbyView.SetTab(currentTab);
        // The first flag is the loading state, turned off again by ShowLobby.
        lobbyView.SetState(true, false, null);
        string walletId = WalletId();
        if (currentTab == BossRaidTab.Active)
        {
            // The tab's enum name is sent as a string; the reply is read from the API once the
            // callback runs.
            bossRaidApi.RefreshLobby(walletId, currentTab.ToString(), () =>
            {
                BossRaidLobbyResponse response = bossRaidApi.LobbyResponse;
                // A missing response becomes a null result code, which ShowLobby counts as a
                // failure.
                ShowLobby(response != null ? response.resultCode : null, response != null ? response.resultMessage : null, response != null ? response.data : null);
            });
        }
        else
        {
            bossRaidApi.RefreshMyRaids(walletId, currentTab.ToString(), () =>
            {
                BossRaidMyRaidsResponse response = bossRaidApi.MyRaidsResponse;
                ShowLobby(response != null ? response.resultCode : null, response != null ? response.resultMessage : null, response != null ? response.data : null);
            });
        }
    }

    public void ClaimAll()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Shares FinishClaim with the single claims, so the same reload follows.
        bossRaidApi.ClaimAll(FinishClaim);
    }

    /// <summary>
    /// Claims every reward tier the player has earned in that raid.
    /// </summary>
    public void ClaimRaid(string bossRaidId)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        BossRaidDetailRequest request = new BossRaidDetailRequest();
        // No tier is set, unlike ClaimTier.
        request.data = new BossRaidRequestData(WalletId(), bossRaidId);
        bossRaidApi.Claim(request, () => FinishClaim(bossRaidApi.ClaimResponse));
    }

    private void ShowLobby(string resultCode, string resultMessage, BossRaidListData data)
    {
        // Only result code "0" with data counts as success; otherwise the list is cleared so
        // Update stops writing row timers.
        if (resultCode != "0" || data == null)
        {
            lobbyData = null;
            // An empty list makes ShowRows clear every pooled row.
            ShowRows(new List<BossRaidData>());
            lobbyView.SetState(false, true, resultMessage ?? "The raids could not be loaded.");
            return;
        }

        lobbyData = data;
        lobbyView.weeklyAttemptsText.text = "Weekly attempts " + data.weeklyAttemptsLeft + "/" + data.weeklyAttemptsMax;
        if (lobbyView.GetHunterPointText() != null)
        {
            lobbyView.GetHunterPointText().text = "Hunter points " + data.hunterPoints;
        }
        lobbyView.SetClaimAllInteractable(data.claimableCount > 0);
        // For example 3 claimable gives "CLAIM ALL (3)"; 0 gives the plain label with the button
        // off.
        lobbyView.claimAllLabel.text = data.claimableCount > 0 ? "CLAIM ALL (" + data.claimableCount + ")" : "CLAIM ALL";
        lobbyView.emptyText.text = "No raids here yet.";
        ShowRows(data.raids);
        lobbyView.SetState(false, data.raids.Count == 0, null);
        // Writes the timers at once instead of waiting for the next frame.
        Update();
    }

    private void ShowRows(List<BossRaidData> raids)
    {
        // Runs over the larger count: with 5 pooled rows and 2 raids, rows 0 and 1 are bound and 2
        // to 4 only cleared; with 3 rows and 5 raids, two rows are instantiated.
        for (int i = 0; i < Mathf.Max(raids.Count, rows.Count); i++)
        {
            if (i == rows.Count)
            {
                rows.Add(Instantiate(lobbyView.rowPrefab, lobbyView.contentRoot));
            }
            // Cleared before any rebind because BindRow adds its click listeners again every time
            // a row is bound.
            rows[i].Clear();
            if (i < raids.Count)
            {
                BindRow(rows[i], raids[i]);
            }
        }
    }

    private void BindRow(BossRaidNodeView row, BossRaidData raid)
    {
        // The id is copied so each listener keeps the id of this raid.
        string bossRaidId = raid.id;
        row.gameObject.SetActive(true);
        SetImage(row.bossImage, GetVisualMapping(raid.bossRaidBaseId) != null ? GetVisualMapping(raid.bossRaidBaseId).lobbyIcon : null);
        SetImage(row.ownerProfileImage, string.IsNullOrEmpty(raid.ownerProfileIconId) ? null : ResourceHelper.LoadProfileIconSprite(raid.ownerProfileIconId));
        row.bossNameText.text = raid.bossName;
        row.hpFillImage.fillAmount = HpFill(raid);
        row.hpText.text = HpText(raid);
        row.ownerNameText.text = raid.ownerName;
        row.timerText.text = TimerText(raid);
        // 1 gives "1 hunter", any other count such as 0 gives "hunters".
        row.participantCountText.text = raid.participantCount + (raid.participantCount == 1 ? " hunter" : " hunters");
        row.rootButton.onClick.AddListener(() => ShowDetail(bossRaidId));
        // When both fields point at one button, a second listener would open the detail twice per
        // click.
        if (row.viewButton != row.rootButton)
        {
            row.viewButton.onClick.AddListener(() => ShowDetail(bossRaidId));
        }
        // The claim listener is added either way, but the button only shows when the raid is
        // claimable.
        row.claimButton.gameObject.SetActive(raid.claimable);
        row.claimButton.onClick.AddListener(() => ClaimRaid(bossRaidId));
    }

    //------------- Detail ------------------------
    public void ShowDetail(string bossRaidId)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(detailView.gameObject);
        detailView.SetRequestState(true, null);
        bossRaidApi.RefreshDetail(WalletId(), bossRaidId, () =>
        {
            BossRaidDetailResponse response = bossRaidApi.DetailResponse;
            if (response == null || response.resultCode != "0" || response.data == null)
            {
                detailView.SetRequestState(false, response != null ? response.resultMessage : "The raid could not be loaded.");
                return;
            }
            // Stored before binding so Update starts ticking this raid's timer.
            detailData = response.data;
            BindDetail(detailData);
            detailView.SetRequestState(false, null);
        });
    }

    public void CloseDetail()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Clearing it stops the detail timer in Update and blocks Battle, ClaimTier and the reload
        // in FinishClaim.
        detailData = null;
        LobbyUiTransitionUtility.Hide(detailView.gameObject);
    }

    /// <summary>
    /// Spends a weekly attempt on the raid shown and fights its boss in the Battle scene.
    /// </summary>
    public void Battle()
    {
        if (detailData == null)
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        detailView.SetRequestState(true, null);
        BossRaidAttackRequest request = new BossRaidAttackRequest();
        request.data = new BossRaidRequestData(WalletId(), detailData.BossRaid.id);
        bossRaidApi.Initiate(request, () =>
        {
            BossRaidInitiateAttackResponse response = bossRaidApi.InitiateResponse;
            if (response == null || response.resultCode != "0" || response.data == null)
            {
                detailView.SetRequestState(false, response != null ? response.resultMessage : "The battle could not be started.");
                return;
            }
            detailView.SetRequestState(false, null);
            // The battle type and raid context are put in the session before the scene loads so
            // the Battle scene can read them.
            AxieSessionHelper.SetBattleType(BattleType.BossRaid);
            AxieSessionHelper.SetBossRaidContext(response.data);
            TransitionHelper.LoadScene("Battle");
        });
    }

    /// <summary>
    /// Claims one reward tier (Owner, Contributor or Mvp) of the raid shown.
    /// </summary>
    public void ClaimTier(string tier)
    {
        if (detailData == null)
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        BossRaidDetailRequest request = new BossRaidDetailRequest();
        request.data = new BossRaidRequestData(WalletId(), detailData.BossRaid.id);
        // One of the three tier constants, matched by the server.
        request.data.tier = tier;
        bossRaidApi.Claim(request, () => FinishClaim(bossRaidApi.ClaimResponse));
    }

    private void BindDetail(BossRaidDetailData data)
    {
        BossRaidData raid = data.BossRaid;
        BossRaidBaseObj bossRaidBase = data.BossRaidBase;
        // Ended means no HP left or the end time reached.
        bool ended = IsEnded(raid);
        SetImage(detailView.artworkImage, GetVisualMapping(raid.bossRaidBaseId) != null ? GetVisualMapping(raid.bossRaidBaseId).detailArtwork : null);
        SetImage(detailView.ownerProfileImage, string.IsNullOrEmpty(raid.ownerProfileIconId) ? null : ResourceHelper.LoadProfileIconSprite(raid.ownerProfileIconId));
        detailView.bossNameText.text = raid.bossName;
        detailView.timerText.text = TimerText(raid);
        detailView.hpFillImage.fillAmount = HpFill(raid);
        detailView.hpText.text = HpText(raid);
        detailView.ownerNameText.text = raid.ownerName;
        detailView.minDamageText.text = "Minimum damage " + raid.minDamage;
        detailView.participantCountText.text = raid.participantCount + (raid.participantCount == 1 ? " hunter" : " hunters");
        detailView.weeklyAttemptsText.text = "Weekly attempts left " + data.weeklyAttemptsLeft;

        // An ended raid hides the battle button; with no attempts left it shows but cannot be
        // pressed.
        detailView.battleButton.gameObject.SetActive(!ended);
        detailView.battleButton.interactable = data.weeklyAttemptsLeft > 0;
        detailView.battleButtonText.text = "BATTLE";
        detailView.endedButton.gameObject.SetActive(ended);
        // Zero HP reads DEFEATED; a raid that ran out of time with HP left reads ENDED.
        detailView.endedButtonText.text = raid.GetRemainingHp() <= 0 ? "DEFEATED" : "ENDED";
        // The ended message wins over the attempts message.
        detailView.actionMessageText.text = ended ? "This raid has ended." : data.weeklyAttemptsLeft > 0 ? "" : "No weekly attempts left.";

        SetRewardSlots(detailView.ownerRewardSlots, bossRaidBase.ownerRewards);
        SetRewardSlots(detailView.contributorRewardSlots, bossRaidBase.contributorRewards);
        SetRewardSlots(detailView.mvpRewardSlots, bossRaidBase.mvpRewards);
        // The MVP section shows only when the boss has MVP rewards.
        detailView.mvpRewardRoot.SetActive(bossRaidBase.mvpRewards != null && bossRaidBase.mvpRewards.Count > 0);
        SetClaimTier(data, OWNER_TIER, detailView.ownerEligibleFrame, detailView.ownerClaimButton, detailView.ownerClaimButtonText);
        SetClaimTier(data, CONTRIBUTOR_TIER, detailView.contributorEligibleFrame, detailView.contributorClaimButton, detailView.contributorClaimButtonText);
        SetClaimTier(data, MVP_TIER, detailView.mvpEligibleFrame, detailView.mvpClaimButton, detailView.mvpClaimButtonText);

        // A null ranking is treated as empty, which shows the no-battles state.
        List<BossRaidRankObj> ranking = data.ranking ?? new List<BossRaidRankObj>();
        for (int i = 0; i < Mathf.Max(ranking.Count, rankRows.Count); i++)
        {
            if (i == rankRows.Count)
            {
                rankRows.Add(Instantiate(detailView.rankingRowPrefab, detailView.rankingContentRoot));
            }
            // Surplus pooled rank rows are hidden rather than destroyed.
            rankRows[i].gameObject.SetActive(i < ranking.Count);
            if (i < ranking.Count)
            {
                rankRows[i].rankText.text = "#" + ranking[i].rank;
                rankRows[i].playerNameText.text = ranking[i].nickname;
                rankRows[i].damageText.text = ranking[i].damage.ToString();
            }
        }
        detailView.noBattlesState.SetActive(ranking.Count == 0);
    }

    /// <summary>
    /// An earned tier shows its frame and its claim button, which is off once claimed.
    /// </summary>
    private static void SetClaimTier(BossRaidDetailData data, string tier, GameObject eligibleFrame, Button claimButton, TMPro.TMP_Text claimButtonText)
    {
        // Not eligible hides the frame and button; eligible but claimed shows a disabled button
        // reading CLAIMED.
        bool eligible = data.eligibleTiers != null && data.eligibleTiers.Contains(tier);
        bool claimed = data.claimedTiers != null && data.claimedTiers.Contains(tier);
        eligibleFrame.SetActive(eligible);
        claimButton.gameObject.SetActive(eligible);
        claimButton.interactable = !claimed;
        claimButtonText.text = claimed ? "CLAIMED" : "CLAIM";
    }

    //------------- Summon ------------------------
    public void DisplaySummon()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(summonView.gameObject);
        summonView.SetRequestState(true, null);
        bossRaidApi.RefreshBoard(WalletId(), () =>
        {
            BossRaidBoardResponse response = bossRaidApi.BoardResponse;
            if (response == null || response.resultCode != "0" || response.data == null)
            {
                summonView.SetRequestState(false, response != null ? response.resultMessage : "The bosses could not be loaded.");
                return;
            }
            bossRaidBases = response.data;
            for (int i = 0; i < Mathf.Max(bossRaidBases.Count, choices.Count); i++)
            {
                if (i == choices.Count)
                {
                    // The index is copied because a lambda capturing the loop variable would see
                    // its final value.
                    int index = i;
                    choices.Add(Instantiate(summonView.bossChoiceTemplate, summonView.bossChoicesContent));
                    // The listener is added only when the choice is created, so a reused choice
                    // keeps exactly one.
                    choices[i].button.onClick.AddListener(() => SelectSummonBoss(index));
                }
                choices[i].gameObject.SetActive(i < bossRaidBases.Count);
                if (i < bossRaidBases.Count)
                {
                    SetImage(choices[i].bossImage, GetVisualMapping(bossRaidBases[i].id) != null ? GetVisualMapping(bossRaidBases[i].id).lobbyIcon : null);
                    choices[i].bossNameText.text = bossRaidBases[i].name;
                }
            }
            summonView.bossChoicesLabel.text = "Bosses " + bossRaidBases.Count;
            summonView.SetRequestState(false, null);
            if (bossRaidBases.Count > 0)
            {
                // Clamps a stale selection: index 4 with only 3 bosses now selects index 2.
                SelectSummonBoss(Mathf.Clamp(selectedBossIndex, 0, bossRaidBases.Count - 1));
            }
        });
    }

    public void CloseSummon()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Hide(summonView.gameObject);
    }

    /// <summary>
    /// Shows the boss at that index of the choice strip, with whether the items its summon spends
    /// are held; the summon button is off while they are not.
    /// </summary>
    public void SelectSummonBoss(int index)
    {
        if (index < 0 || index >= bossRaidBases.Count)
        {
            return;
        }

        selectedBossIndex = index;
        BossRaidBaseObj bossRaidBase = bossRaidBases[index];
        for (int i = 0; i < choices.Count; i++)
        {
            choices[i].selectedFrame.SetActive(i == index);
        }
        SetImage(summonView.artworkImage, GetVisualMapping(bossRaidBase.id) != null ? GetVisualMapping(bossRaidBase.id).detailArtwork : null);
        summonView.bossNameText.text = bossRaidBase.name;
        summonView.durationText.text = bossRaidBase.durationHours + "h";
        // A boss not yet summoned is shown at full HP, such as 5000/5000.
        summonView.hpFillImage.fillAmount = 1f;
        summonView.hpText.text = bossRaidBase.maxHp + "/" + bossRaidBase.maxHp;
        SetRewardSlots(summonView.ownerRewardSlots, bossRaidBase.ownerRewards);
        SetRewardSlots(summonView.contributorRewardSlots, bossRaidBase.contributorRewards);
        SetRewardSlots(summonView.mvpRewardSlots, bossRaidBase.mvpRewards);
        summonView.mvpRewardRoot.SetActive(bossRaidBase.mvpRewards != null && bossRaidBase.mvpRewards.Count > 0);

        List<BossRaidRewardObj> requirements = bossRaidBase.requirements ?? new List<BossRaidRewardObj>();
        SetRewardSlots(summonView.requirementSlots, requirements);
        string missing = null;
        for (int i = 0; i < requirements.Count; i++)
        {
            // Held count versus required, for example 2 held of 5 shows "2/5"; requirements beyond
            // the slot array get no quantity text.
            int held = AxieSessionHelper.GetAccountItemQuantityByItemBaseId(requirements[i].itemBaseId);
            if (i < summonView.requirementSlots.Length)
            {
                summonView.requirementSlots[i].quantityText.text = held + "/" + requirements[i].quantity;
            }
            // Only the first shortfall is named in the message.
            if (held < requirements[i].quantity && missing == null)
            {
                ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseById(requirements[i].itemBaseId);
                // Falls back to the raw item id when the item base is not found.
                missing = "Not enough " + (itemBase != null ? itemBase.name : requirements[i].itemBaseId) + ": " + held + " of " + requirements[i].quantity + ".";
            }
        }
        summonView.requirementsEligibleFrame.SetActive(missing == null);
        summonView.validationText.text = missing ?? "Ready to summon.";
        summonView.summonButton.interactable = missing == null;
        summonView.summonButtonText.text = "SUMMON";
        // DisplaySummon builds a choice for every boss before selecting, so this index exists in
        // the strip.
        summonView.RevealChoice(choices[index]);
    }

    /// <summary>
    /// Summons the selected boss; the new raid shows in the Active tab.
    /// </summary>
    public void Summon()
    {
        if (selectedBossIndex < 0 || selectedBossIndex >= bossRaidBases.Count)
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        summonView.SetRequestState(true, null);
        BossRaidOpenRequest request = new BossRaidOpenRequest();
        // A summon has no raid id yet; the boss base id is set instead.
        request.data = new BossRaidRequestData(WalletId(), null);
        request.data.bossRaidBaseId = bossRaidBases[selectedBossIndex].id;
        bossRaidApi.Open(request, () =>
        {
            BossRaidOpenResponse response = bossRaidApi.OpenResponse;
            // Only the result code is checked here; the reply's data is not read.
            if (response == null || response.resultCode != "0")
            {
                summonView.SetRequestState(false, response != null ? response.resultMessage : "The boss could not be summoned.");
                return;
            }
            summonView.SetRequestState(false, null);
            LobbyUiTransitionUtility.Hide(summonView.gameObject);
            // The account is refreshed silently because the summon spends the required items.
            lobbyController.RefreshAccountAndSyncLobbySilently();
            SelectTab((int)BossRaidTab.Active);
        });
    }

    //------------- Shared ------------------------
    /// <summary>
    /// Shows what a claim obtained, then refreshes the tab and the detail shown.
    /// </summary>
    private void FinishClaim(BossRaidClaimRewardResponse response)
    {
        if (response == null || response.resultCode != "0")
        {
            lobbyController.DisplayErrorPanel(response != null ? response.resultMessage : "The rewards could not be claimed.");
            return;
        }

        // Items are applied before the header and item UI refresh so they show the new counts.
        LobbyMutationHelper.ApplyGenericItemResponse(response.data);
        lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items, false);
        obtainedController.SetObtainedList(response.data);
        obtainedController.ShowObtainedPanel();
        // Refetches the current tab so claimable flags and counts update.
        SelectTab((int)currentTab);
        // The detail is reloaded only while it is open.
        if (detailData != null && detailView.gameObject.activeSelf)
        {
            ShowDetail(detailData.BossRaid.id);
        }
    }

    private void SetRewardSlots(BossRaidRewardSlotView[] slots, List<BossRaidRewardObj> rewards)
    {
        for (int i = 0; i < slots.Length; i++)
        {
            // Slots take rewards in order; spare slots are hidden and rewards past the slot count
            // are not shown.
            BossRaidRewardObj reward = rewards != null && i < rewards.Count ? rewards[i] : null;
            slots[i].SetVisible(reward != null);
            if (reward == null)
            {
                continue;
            }
            ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseById(reward.itemBaseId);
            slots[i].iconImage.sprite = ResourceHelper.LoadItemSprite(itemBase);
            // An unknown item base leaves the rank frame empty.
            slots[i].frameImage.sprite = itemBase != null ? AxieDatabaseHelper.GetItemRankSprite(itemBase.rank) : null;
            slots[i].quantityText.text = "x" + reward.quantity;
        }
    }

    private BossRaidVisualMapping GetVisualMapping(string bossRaidBaseId)
    {
        // Returns the first matching entry, or null when none matches; null entries are skipped.
        return visualMappings.Find(mapping => mapping != null && mapping.bossRaidBaseId == bossRaidBaseId);
    }

    private static void SetImage(Image image, Sprite sprite)
    {
        image.sprite = sprite;
        // A null sprite hides the image instead of drawing an empty one.
        image.gameObject.SetActive(sprite != null);
    }

    private static bool IsEnded(BossRaidData raid)
    {
        // endsAt is compared with the current Unix timestamp.
        return raid.GetRemainingHp() <= 0 || DateUtil.GetCurrentUnixTimestamp() >= raid.endsAt;
    }

    private static float HpFill(BossRaidData raid)
    {
        // 250 left of 1000 gives 0.25; a max of 0 gives 0 rather than dividing by zero, and the
        // clamp keeps the fill in 0 to 1.
        return raid.GetMaxHp() > 0 ? Mathf.Clamp01((float)raid.GetRemainingHp() / raid.GetMaxHp()) : 0f;
    }

    private static string HpText(BossRaidData raid)
    {
        // Negative HP shows as 0, so -30 of 1000 reads "0/1000".
        return Mathf.Max(0, raid.GetRemainingHp()) + "/" + raid.GetMaxHp();
    }

    private static string TimerText(BossRaidData raid)
    {
        // Checked first so a defeated raid never reads "Ended".
        if (raid.GetRemainingHp() <= 0)
        {
            return "Defeated";
        }
        return IsEnded(raid) ? "Ended" : TimeLeft(raid.endsAt);
    }

    private static string TimeLeft(long endsAt)
    {
        // The seconds until endsAt are turned into a span, for example 3600 seconds ahead gives a
        // one hour span, then formatted short.
        return TimeSpan.FromSeconds(endsAt - DateUtil.GetCurrentUnixTimestamp()).GetDurationShort();
    }

    private static string WalletId()
    {
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        // Without a wallet the requests carry a null wallet id.
        return wallet != null ? wallet.id : null;
    }
}
