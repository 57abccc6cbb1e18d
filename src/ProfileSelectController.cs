/*
 * One icon cell in the profile picker. SetProfileIcon stores the owner and the cell's position and
 * loads the sprite by icon id. SelectProfile reports that position back, and the owner moves the
 * highlight through SetSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using DarkTonic.MasterAudio;

public class ProfileSelectController : MonoBehaviour
{
    public Image profileImage;
    public GameObject selectedFrame;
    public int index;
    public bool isSelected;
    public ProfileController profileController;

    public void SetProfileIcon(ProfileController profileController, ProfileIconBaseObj profileIcon, int iconIndex)
    {
        this.profileController = profileController;
        profileImage.sprite = ResourceHelper.LoadProfileIconSprite(profileIcon.profileIconId);
        index = iconIndex;
    }

    public void SetSelected(bool isSelected)
    {
        this.isSelected = isSelected;
        selectedFrame.SetActive(isSelected);
    }

    public void SelectProfile()
    {
        profileController.SelectProfileIndex(index);
    }
}
