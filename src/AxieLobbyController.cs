/*
 * Runs the lobby scene. On Start it loads the signed-in account into AxieSessionHelper and redraws
 * every panel. Screens go through it for their requests: one request a key at a time, shown as a
 * busy button (inline and panel refresh requests) or as the loading blocker (blocking requests).
 * It keeps the parts of the lobby that are out of date as dirty scopes and redraws them on
 * RefreshUi, shows the error and message panels, and sends the player back to login.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AxieLobbyController : MonoBehaviour
{
    private const string AccountRequestKey = "lobby.account";

    public InfoPanelController infoPanelController;
    public LandExploreController landExploreController;
    public PartSelectController partSelectController;
    public ProfileController profileController;
    public TeamSelectController teamSelectController;
    public ManaForgeController manaForgeController;
    public ForgeController forgeController;
    public PrimalForgeController primalForgeController;
    public SpiritMorphController spiritMorphController;
    public InventoryController inventoryController;
    public MarketplaceSellController marketplaceSellController;

    [Header("Header")]
    public TMP_Text nicknameText;
    public TMP_Text gemText;
    public TMP_Text shardText;
    public Image profileIconImage;

    [Header("Panels")]
    public GameObject loadingPanel;
    public GameObject errorPanel;
    public TMP_Text errorText;
    public GameObject messagePanel;
    public TMP_Text messageTitleText;
    public TMP_Text messageText;

    private readonly Dictionary<string, InlineBusyTarget> activeRequests = new Dictionary<string, InlineBusyTarget>();
    private readonly Dictionary<string, LobbyRequestVisualMode> activeRequestModes = new Dictionary<string, LobbyRequestVisualMode>();
    private LobbyUiScope dirtyScopes = LobbyUiScope.None;

    private void Start()
    {
        RefreshAccountAndSyncLobby();
    }

    //------------- Account ------------------------
    public void RefreshAccountAndSyncLobby()
    {
        if (BeginBlockingRequest(AccountRequestKey))
        {
            APIHelper.GetAccount(() => FinishRefreshAccount(null));
        }
    }

    public void RefreshAccountAndSyncLobbySilently()
    {
        if (BeginPanelRefreshRequest(AccountRequestKey, null))
        {
            APIHelper.GetAccount(() => FinishRefreshAccount(null));
        }
    }

    public void RefreshAccountAfterMorphExtraction(Action onDone)
    {
        if (BeginPanelRefreshRequest(AccountRequestKey, null))
        {
            APIHelper.GetAccount(() => FinishRefreshAccount(onDone));
        }
    }

    public void RefreshAxieData()
    {
        RefreshAccountAndSyncLobbySilently();
    }

    /// <summary>
    /// A reply that says the session has ended goes back to login; any other failure keeps the
    /// account held and shows the server's message.
    /// </summary>
    private void FinishRefreshAccount(Action onDone)
    {
        GetAccountResponse response = APIHelper.instance.getAccountResponse;
        bool success = response != null && response.resultCode == "0" && response.data != null;
        EndRequest(AccountRequestKey, success);
        if (response != null && response.resultCode == "401")
        {
            BackToLogin();
            return;
        }

        if (!success)
        {
            DisplayErrorPanel(response != null ? response.resultMessage : "Unable to load the account.");
            return;
        }

        AxieSessionHelper.SetAccountWallet(response.data.accountWallet);
        AxieSessionHelper.SetAccountItemsList(response.data.listAccountItems != null ? response.data.listAccountItems.items : null);
        AxieSessionHelper.SetAxieList(response.data.axies);
        AxieSessionHelper.SetTeamList(response.data.teams);
        AxieSessionHelper.SetLoggedIn(true);
        SyncLobbyUI();
        if (onDone != null)
        {
            onDone();
        }
    }

    public void SyncLobbyUI()
    {
        RefreshUi(LobbyUiScope.All, true);
    }

    public void BackToLogin()
    {
        AxieSessionHelper.SetLoggedIn(false);
        TransitionHelper.LoadScene("MainMenu");
    }

    //------------- Dirty scopes ------------------------
    public void MarkDirty(LobbyUiScope scope)
    {
        dirtyScopes |= scope;
    }

    public bool HasDirtyScope(LobbyUiScope scope)
    {
        return (dirtyScopes & scope) != LobbyUiScope.None;
    }

    /// <summary>
    /// Redraws the panels of the given scopes and clears them from the dirty scopes. A panel that
    /// is not open is only marked dirty, unless force is set, and is redrawn when it next opens.
    /// </summary>
    public void RefreshUi(LobbyUiScope scope, bool force = false)
    {
        if ((scope & LobbyUiScope.Header) != LobbyUiScope.None)
        {
            RefreshHeader();
            dirtyScopes &= ~LobbyUiScope.Header;
        }

        if ((scope & LobbyUiScope.Team) != LobbyUiScope.None && teamSelectController != null)
        {
            teamSelectController.InitializeTeamSelection();
            dirtyScopes &= ~LobbyUiScope.Team;
        }

        if ((scope & LobbyUiScope.Profile) != LobbyUiScope.None && profileController != null)
        {
            if (force || profileController.profileSelectRoot.activeInHierarchy)
            {
                profileController.InitializeProfileSelection();
                dirtyScopes &= ~LobbyUiScope.Profile;
            }
            else
            {
                MarkDirty(LobbyUiScope.Profile);
            }
        }

        if ((scope & LobbyUiScope.Items) != LobbyUiScope.None && inventoryController != null)
        {
            if (force || inventoryController.inventoryPanel.activeInHierarchy)
            {
                inventoryController.InitializeInventory();
                dirtyScopes &= ~LobbyUiScope.Items;
            }
            else
            {
                MarkDirty(LobbyUiScope.Items);
            }
        }

        if ((scope & LobbyUiScope.Forge) != LobbyUiScope.None && manaForgeController != null
            && (force || manaForgeController.forgePanel.activeInHierarchy))
        {
            manaForgeController.RefreshManaList();
        }

        if ((scope & LobbyUiScope.Forge) != LobbyUiScope.None && forgeController != null)
        {
            if (force || forgeController.forgePanel.activeInHierarchy)
            {
                forgeController.InitializeForge();
                dirtyScopes &= ~LobbyUiScope.Forge;
            }
            else
            {
                MarkDirty(LobbyUiScope.Forge);
            }
        }

        // The sell tab is redrawn only while it shows, even on force, so a sync never opens it.
        if ((scope & LobbyUiScope.Marketplace) != LobbyUiScope.None && marketplaceSellController != null)
        {
            if (marketplaceSellController.marketplaceSellPanel.activeInHierarchy)
            {
                dirtyScopes &= ~LobbyUiScope.Marketplace;
                marketplaceSellController.InitializeSellInventory();
            }
            else
            {
                MarkDirty(LobbyUiScope.Marketplace);
            }
        }

        if ((scope & LobbyUiScope.Forge) != LobbyUiScope.None && primalForgeController != null
            && (force || primalForgeController.forgePanel.activeInHierarchy))
        {
            primalForgeController.InitializeForge();
        }
    }

    private void RefreshHeader()
    {
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        if (wallet == null)
        {
            return;
        }

        nicknameText.text = wallet.nickname;
        gemText.text = wallet.gemAmount.ToString();
        shardText.text = wallet.shardAmount.ToString();
        profileIconImage.sprite = ResourceHelper.LoadProfileIconSprite(AxieSessionHelper.GetProfileIconId());
    }

    //------------- Requests ------------------------
    /// <summary>
    /// False while a request with the same key runs; otherwise the request starts and its target,
    /// when there is one, shows as busy until EndInlineRequest.
    /// </summary>
    public bool TryBeginInlineRequest(string key, InlineBusyTarget busyTarget)
    {
        return BeginRequest(key, busyTarget, LobbyRequestVisualMode.InlineMutation);
    }

    public bool BeginPanelRefreshRequest(string key, InlineBusyTarget busyTarget)
    {
        return BeginRequest(key, busyTarget, LobbyRequestVisualMode.PanelRefresh);
    }

    /// <summary>
    /// Like an inline request, but the loading blocker covers the lobby while it runs when
    /// showBlocker is set.
    /// </summary>
    public bool BeginBlockingRequest(string key, InlineBusyTarget busyTarget = null, bool showBlocker = true, bool showBusyTarget = true)
    {
        if (!BeginRequest(key, showBusyTarget ? busyTarget : null, LobbyRequestVisualMode.BlockingOperation))
        {
            return false;
        }

        if (showBlocker)
        {
            loadingPanel.SetActive(true);
        }
        return true;
    }

    public void EndInlineRequest(string key, InlineBusyTarget busyTarget = null)
    {
        InlineBusyTarget begunTarget;
        if (activeRequests.TryGetValue(key, out begunTarget))
        {
            ReleaseRequest(key, busyTarget ?? begunTarget);
        }
    }

    /// <summary>
    /// Ends a request of any kind; the caller reports whether it succeeded, and shows its own
    /// message when it did not.
    /// </summary>
    public void EndRequest(string key, bool success)
    {
        EndInlineRequest(key);
    }

    private bool BeginRequest(string key, InlineBusyTarget busyTarget, LobbyRequestVisualMode mode)
    {
        if (activeRequests.ContainsKey(key))
        {
            return false;
        }

        activeRequests[key] = busyTarget;
        activeRequestModes[key] = mode;
        if (busyTarget != null)
        {
            busyTarget.SetBusy(true);
        }
        return true;
    }

    private void ReleaseRequest(string key, InlineBusyTarget busyTarget)
    {
        activeRequests.Remove(key);
        activeRequestModes.Remove(key);
        if (busyTarget != null)
        {
            busyTarget.SetBusy(false);
        }

        bool blocking = false;
        foreach (LobbyRequestVisualMode mode in activeRequestModes.Values)
        {
            blocking |= mode == LobbyRequestVisualMode.BlockingOperation;
        }
        loadingPanel.SetActive(blocking);
    }

    //------------- Panels ------------------------
    public void DisplayErrorPanel(string message, bool backToLogin = false)
    {
        errorText.text = message;
        LobbyUiTransitionUtility.Show(errorPanel);
        if (backToLogin)
        {
            BackToLogin();
        }
    }

    public void CloseErrorPanel()
    {
        LobbyUiTransitionUtility.Hide(errorPanel);
    }

    public void DisplayMessagePanel(string title, string message)
    {
        messageTitleText.text = title;
        messageText.text = message;
        LobbyUiTransitionUtility.Show(messagePanel);
    }

    public void CloseMessagePanel()
    {
        LobbyUiTransitionUtility.Hide(messagePanel);
    }
}
