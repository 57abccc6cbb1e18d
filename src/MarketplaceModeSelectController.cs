/*
 * Shows the buy/sell choice popup and hands off to the buy or sell controller once a mode is
 * picked. Both mode handlers hide the popup first, without a click sound, and the sell path opens
 * the sell main panel before initializing it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;


public class MarketplaceModeSelectController : MonoBehaviour
{
    public GameObject marketplaceModeSelectPopupPanel;
    public MarketplaceSellController marketplaceSellController;
    public MarketplaceBuyController marketplaceBuyController;


    public void DisplayMarketplaceBuy()
    {
        HideMarketplaceModeSelect();

        marketplaceBuyController.InitializeMarketplaceBuy();
    }


    public void DisplayMarketplaceSell()
    {
        HideMarketplaceModeSelect();

        marketplaceSellController.DisplayMarketplaceSellMainPanel();

        marketplaceSellController.InitializeMarketplaceSell();
    }


    public void DisplayMarketplaceModeSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        LobbyUiTransitionUtility.Show(marketplaceModeSelectPopupPanel);
    }


    public void CloseMarketplaceModeSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HideMarketplaceModeSelect();
    }


    /// <summary>
    /// Shared by the mode handlers and the close button; it plays no sound, so callers that want a
    /// click play it themselves.
    /// </summary>
    public void HideMarketplaceModeSelect()
    {
        LobbyUiTransitionUtility.Hide(marketplaceModeSelectPopupPanel);
    }

}
