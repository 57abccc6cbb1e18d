/*
 * Runs the profile icon picker. InitializeProfileSelection rebuilds one ProfileSelectController
 * per icon, sorted newest first, and highlights the account's current icon. A tap on a cell comes
 * back through SelectProfileIndex, which moves the highlight and records selectedIconId.
 * SaveProfileIcon sends that id as an inline request guarded by a fixed key. FinishSaveProfileIcon
 * applies the change and closes the panel on result code "0", or shows an error otherwise.
 * profileSelectControllers and profileIconList share positions, so they are rebuilt together and
 * indexed by the same number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using DarkTonic.MasterAudio;
using System.Globalization;

public class ProfileController : MonoBehaviour
{
    /// <summary>
    /// Lets the lobby controller track this save as one request in flight. While it is active,
    /// TryBeginInlineRequest refuses it, so repeated taps do nothing.
    /// </summary>
    private const string SaveProfileIconRequestKey = "profile.save-icon";

    public GameObject profileSelectRoot;
    public ScrollRect scrollRect;
    public GameObject profileContentRoot;
    public GameObject profileSelectPrefab;
    public List<ProfileSelectController> profileSelectControllers;
    public List<ProfileIconBaseObj> profileIconList;
    public AxieLobbyController axieLobbyController;
    public string selectedIconId;
    /// <summary>
    /// The icon id sent by the save in flight, applied when it succeeds.
    /// </summary>
    private string savingIconId;
    private GameObject saveButtonRoot;
    private TextMeshProUGUI saveButtonText;

    /// <summary>
    /// First looks for a direct child named "Button_Save", then searches the whole hierarchy,
    /// inactive objects included. Once the root is found, later calls return at once. If nothing
    /// matches, both fields stay null and the search runs again on the next save.
    /// </summary>
    private void CacheSaveButtonRefs()
    {
        if (profileSelectRoot == null || saveButtonRoot != null)
        {
            return;
        }

        Transform saveButtonTransform = profileSelectRoot.transform.Find("Button_Save");
        if (saveButtonTransform == null)
        {
            Transform[] allTransforms = profileSelectRoot.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < allTransforms.Length; i++)
            {
                Transform current = allTransforms[i];
                if (current != null && current.name.Equals("Button_Save"))
                {
                    saveButtonTransform = current;
                    break;
                }
            }
        }

        if (saveButtonTransform != null)
        {
            saveButtonRoot = saveButtonTransform.gameObject;
            saveButtonText = saveButtonTransform.GetComponentInChildren<TextMeshProUGUI>(true);
        }
    }

    public void InitializeProfileSelection()
    {
        RemoveAllNodes();
        profileIconList = AxieDatabaseHelper.GetGlobalAndAccountProfileIconList();
        profileIconList.Sort(CompareProfileIconsByCreatedAt);
        // The selection starts as the account's current icon, so saving without tapping anything
        // sends the current id back.
        selectedIconId = AxieSessionHelper.GetProfileIconId();

        for (int i = 0; i < profileIconList.Count; i++)
        {
            ProfileIconBaseObj profileIconBaseObj = profileIconList[i];
            bool isSelected = profileIconBaseObj.profileIconId.Equals(AxieSessionHelper.GetProfileIconId());
            ProfileSelectController newProfileSelect = Instantiate(profileSelectPrefab, profileContentRoot.transform.position, profileContentRoot.transform.rotation, profileContentRoot.transform).GetComponent<ProfileSelectController>();
            // Passing i lets the cell report the same position used in both lists.
            newProfileSelect.SetProfileIcon(this, profileIconBaseObj, i);
            newProfileSelect.SetSelected(isSelected);
            profileSelectControllers.Add(newProfileSelect);
        }

        ForceScrollRectMin();
    }

    /// <summary>
    /// Orders icons newest createdAt first and puts null entries last. Icons with a readable date
    /// come before icons without one. Equal dates, or two unreadable ones, fall back to an ordinal
    /// comparison of profileIconId, so the order is deterministic.
    /// </summary>
    private static int CompareProfileIconsByCreatedAt(ProfileIconBaseObj left, ProfileIconBaseObj right)
    {
        if (ReferenceEquals(left, right))
        {
            return 0;
        }

        if (left == null)
        {
            return 1;
        }

        if (right == null)
        {
            return -1;
        }

        long leftCreatedAt;
        long rightCreatedAt;
        bool hasLeftCreatedAt = TryGetCreatedAtTicks(left.createdAt, out leftCreatedAt);
        bool hasRightCreatedAt = TryGetCreatedAtTicks(right.createdAt, out rightCreatedAt);

        if (hasLeftCreatedAt && hasRightCreatedAt)
        {
            // Comparing right against left reverses the natural order, which gives descending
            // dates.
            int dateComparison = rightCreatedAt.CompareTo(leftCreatedAt);
            if (dateComparison != 0)
            {
                return dateComparison;
            }
        }
        else if (hasLeftCreatedAt != hasRightCreatedAt)
        {
            return hasLeftCreatedAt ? -1 : 1;
        }

        return string.Compare(left.profileIconId, right.profileIconId, StringComparison.Ordinal);
    }

    private static bool TryGetCreatedAtTicks(string value, out long ticks)
    {
        DateTimeOffset parsedDate;
        // A string with no offset is read as UTC, and every value is converted to UTC ticks. This
        // lets timestamps with different offsets compare on one scale.
        if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out parsedDate))
        {
            ticks = parsedDate.UtcDateTime.Ticks;
            return true;
        }

        ticks = 0;
        return false;
    }

    /// <summary>
    /// Forces the grid and size fitter to recalculate the content height in the same frame, so the
    /// scroll position is not set against a stale size. A normalized value of 0 is the bottom end
    /// of the scroll.
    /// </summary>
    public void ForceScrollRectMin()
    {
        Canvas.ForceUpdateCanvases();
        scrollRect.content.GetComponent<GridLayoutGroup>().CalculateLayoutInputVertical();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        scrollRect.verticalNormalizedPosition = 0;
    }

    public void RemoveAllSelected()
    {
        for (int i = 0; i < profileSelectControllers.Count; i++)
        {
            profileSelectControllers[i].SetSelected(false);
        }
    }

    /// <summary>
    /// DestroyImmediate removes old cells right away, so they are gone before new cells are added
    /// in the same call. The list is then replaced, not cleared.
    /// </summary>
    public void RemoveAllNodes()
    {
        if(profileSelectControllers != null)
        {
            foreach (ProfileSelectController item in profileSelectControllers)
            {
                DestroyImmediate(item.gameObject);
            }
        }
        profileSelectControllers = new List<ProfileSelectController>();
    }

    /// <summary>
    /// Assumes the index came from a cell built in the latest InitializeProfileSelection, so it is
    /// valid for both lists.
    /// </summary>
    public void SelectProfileIndex(int index)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        RemoveAllSelected();
        profileSelectControllers[index].SetSelected(true);
        selectedIconId = profileIconList[index].profileIconId;
    }

    public void DisplayProfileSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // A dirty profile scope is refreshed before the panel shows, so the picker does not open
        // on stale data.
        if (axieLobbyController.HasDirtyScope(LobbyUiScope.Profile))
        {
            axieLobbyController.RefreshUi(LobbyUiScope.Profile, true);
        }
        LobbyUiTransitionUtility.Show(profileSelectRoot);
    }

    public void CloseProfileSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideProfileSelect();
    }

    public void HideProfileSelect()
    {
        LobbyUiTransitionUtility.Hide(profileSelectRoot);
    }

    public void SaveProfileIcon()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        CacheSaveButtonRefs();
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(saveButtonRoot, "...", saveButtonText);
        if (!axieLobbyController.TryBeginInlineRequest(SaveProfileIconRequestKey, busyTarget))
        {
            return;
        }
        // The callback gets no arguments. It reads the result from APIHelper.instance.
        savingIconId = selectedIconId;
        APIHelper.UpdateProfileIconId(AxieSessionHelper.GetAccountWallet().id, savingIconId, FinishSaveProfileIcon);
    }

    public void FinishSaveProfileIcon()
    {
        // Success requires both a response and a resultCode of "0". A missing response counts as
        // failure.
        if (APIHelper.instance.updateProfileIconIdResponse != null && APIHelper.instance.updateProfileIconIdResponse.resultCode.Equals("0"))
        {
            // Applies the new icon locally, then redraws the header and profile scopes so they
            // show it without another fetch.
            LobbyMutationHelper.ApplyProfileIconChanged(savingIconId);
            axieLobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Profile, false);
            // EndInlineRequest runs in both branches, which releases the key so the player can try
            // again.
            axieLobbyController.EndInlineRequest(SaveProfileIconRequestKey, null);
            HideProfileSelect();
        }
        else
        {
            axieLobbyController.EndInlineRequest(SaveProfileIconRequestKey, null);
            // Shows the server's message when there is one, and a fixed fallback text when no
            // response arrived.
            string errorMessage = APIHelper.instance.updateProfileIconIdResponse != null ? APIHelper.instance.updateProfileIconIdResponse.resultMessage : "Failed to save profile icon.";
            axieLobbyController.DisplayErrorPanel(errorMessage, false);
        }
    }
}
