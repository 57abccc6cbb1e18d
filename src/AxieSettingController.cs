/*
 * Drives the lobby settings popup and a login QR panel. Opening the popup first decides whether
 * the starter-team toggle group can be used. Showing the QR hides the popup, encodes the trimmed
 * access token as a 768-pixel QR texture wrapped in a sprite, and opens the QR panel even when
 * that fails. Closing the panel starts a session check and sends the player back to login when the
 * session is missing or inactive, and a flag keeps only one check in flight. The generated texture
 * and sprite belong to this component and are destroyed before each new QR and on destroy.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

public class AxieSettingController : MonoBehaviour
{
    /// <summary>
    /// Width and height requested from the QR writer. The sprite's pixels-per-unit is set to the
    /// resulting width, so the sprite spans one world unit.
    /// </summary>
    private const int LoginQrTextureSize = 768;

    public AxieLobbyController axieLobbyController;
    public GameObject settingRootObject;
    public CanvasGroup starterAxieToggleGroup;

    public List<AxieSettingButtonController> settingButtonControllers;
    public TransitionHelper axieTransitionController;
    public GameObject qrCodePanel;
    public Image qrCodeImage;
    /// <summary>
    /// Created by CreateQrSprite and released only through ClearGeneratedQrCode, together with
    /// generatedQrSprite.
    /// </summary>
    private Texture2D generatedQrTexture;
    private Sprite generatedQrSprite;
    /// <summary>
    /// Set when a session check request goes out and cleared in its callback, so closing the QR
    /// panel again does not start an overlapping check.
    /// </summary>
    private bool loginQrSessionCheckInProgress;

    public void OpenSettingsPopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        RefreshSetting();
        settingRootObject.SetActive(true);
    }

    public void CloseSettingsPopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        settingRootObject.SetActive(false);
    }
    
    public void ReloadToggleValues()
    {
        foreach (AxieSettingButtonController settingButtonController in settingButtonControllers)
        {
            // Null entries in the list are skipped.
            settingButtonController?.RefreshToggle();
        }
    }

    public void RefreshSetting()
    {
        if (starterAxieToggleGroup != null)
        {
            // Locks the group when fewer than 3 non-starter axies are owned, or while the
            // land-explore or part-select panel is open. With 2 such axies it stays
            // non-interactable whatever the panels show. axieLobbyController must be assigned
            // whenever starterAxieToggleGroup is.
            if (AxieSessionHelper.GetAxieListWithoutStarterAxies().Count < 3 ||
                axieLobbyController.landExploreController.landExplorePanel.activeSelf ||
                axieLobbyController.partSelectController.partSelectPanel.activeSelf)
            {
                starterAxieToggleGroup.interactable = false;
            }
            else
            {
                starterAxieToggleGroup.interactable = true;
            }
        }
    }

    public void ShowLoginQr()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Frees the previous texture and sprite first, so each call leaves at most one generated
        // pair alive.
        ClearGeneratedQrCode();

        if (settingRootObject != null)
        {
            settingRootObject.SetActive(false);
        }

        string accessToken = AxieSessionHelper.GetAccessToken();
        // With no token the panel still opens with the image hidden, rather than nothing opening
        // at all.
        if (string.IsNullOrEmpty(accessToken))
        {
            Debug.LogWarning("Unable to create Login QR because access token is missing.");
            SetQrImageVisible(false);
            OpenQrCodePanel();
            return;
        }

        // Any exception from encoding or texture creation is only logged and hides the image; the
        // panel opens either way.
        try
        {
            string qrPayload = BuildLoginQrPayload(accessToken);
            generatedQrSprite = CreateQrSprite(qrPayload);
            if (qrCodeImage != null)
            {
                qrCodeImage.sprite = generatedQrSprite;
                qrCodeImage.preserveAspect = true;
            }
            SetQrImageVisible(generatedQrSprite != null);
        }
        catch (Exception exception)
        {
            Debug.LogWarning($"Failed to generate Login QR: {exception.Message}");
            SetQrImageVisible(false);
        }

        OpenQrCodePanel();
    }

    public void CloseLoginQr()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (qrCodePanel != null)
        {
            LobbyUiTransitionUtility.Hide(qrCodePanel);
        }

        // Runs on every close, including when no QR was generated.
        CheckSessionAfterLoginQrClosed();
    }

    private void CheckSessionAfterLoginQrClosed()
    {
        if (loginQrSessionCheckInProgress)
        {
            return;
        }

        // A missing stored session id or token goes back without any network call.
        if (string.IsNullOrEmpty(AxieSessionHelper.GetSessionId()) ||
            string.IsNullOrEmpty(AxieSessionHelper.GetAccessToken()))
        {
            BackToMainMenuAfterLoginQrSessionInvalid("missing session or access token");
            return;
        }

        loginQrSessionCheckInProgress = true;
        // The flag stays set until APIHelper invokes the callback below.
        APIHelper.SessionCheck(CheckLoginQrSessionCheckResult);
    }

    /// <summary>
    /// Reads the response from APIHelper.instance rather than from a parameter; a null response
    /// counts the same as an inactive session.
    /// </summary>
    public void CheckLoginQrSessionCheckResult()
    {
        loginQrSessionCheckInProgress = false;

        SessionCheckResponseObj result = APIHelper.instance.sessionCheckResponse;
        Debug.Log(
            $"[login-qr] SessionCheck after closing QR hasResponse={(result != null)} " +
            $"resultCode={(result != null ? result.resultCode : "")} " +
            $"resultMessage={(result != null ? result.resultMessage : "")} " +
            $"authState={(result != null ? result.authState : "")} " +
            $"isActive={(result != null && result.IsActive())}");

        if (result == null || !result.IsActive())
        {
            BackToMainMenuAfterLoginQrSessionInvalid("session inactive");
        }
    }

    private void BackToMainMenuAfterLoginQrSessionInvalid(string reason)
    {
        Debug.Log($"[login-qr] Returning to MainMenu after QR close: {reason}");

        // BackToLogin is preferred; the MainMenu scene load is only the fallback when no lobby
        // controller is assigned.
        if (axieLobbyController != null)
        {
            axieLobbyController.BackToLogin();
            return;
        }

        if (axieTransitionController != null)
        {
            TransitionHelper.LoadScene("MainMenu");
        }
    }

    private void OpenQrCodePanel()
    {
        if (qrCodePanel != null)
        {
            LobbyUiTransitionUtility.Show(qrCodePanel);
        }
    }

    private string BuildLoginQrPayload(string accessToken)
    {
        // The QR holds exactly the token with surrounding whitespace removed.
        return accessToken.Trim();
    }

    private Sprite CreateQrSprite(string payload)
    {
        // Margin 2 is the quiet-zone border passed to the encoder, inside the 768-pixel size.
        BarcodeWriterPixelData writer = new BarcodeWriterPixelData
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new EncodingOptions
            {
                Width = LoginQrTextureSize,
                Height = LoginQrTextureSize,
                Margin = 2
            }
        };

        PixelData pixelData = writer.Write(payload);
        // Point filtering keeps the QR modules hard-edged when the image is scaled up or down.
        generatedQrTexture = new Texture2D(pixelData.Width, pixelData.Height, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };
        generatedQrTexture.LoadRawTextureData(pixelData.Pixels);
        // Apply uploads the loaded bytes to the GPU; without it the sprite would not show the new
        // pixels.
        generatedQrTexture.Apply();

        return Sprite.Create(
            generatedQrTexture,
            new Rect(0f, 0f, pixelData.Width, pixelData.Height),
            new Vector2(0.5f, 0.5f),
            pixelData.Width);
    }

    private void SetQrImageVisible(bool visible)
    {
        if (qrCodeImage != null)
        {
            qrCodeImage.enabled = visible;
        }
    }

    private void ClearGeneratedQrCode()
    {
        if (qrCodeImage != null)
        {
            qrCodeImage.sprite = null;
        }

        if (generatedQrSprite != null)
        {
            // The sprite is destroyed before the texture it references.
            Destroy(generatedQrSprite);
            generatedQrSprite = null;
        }

        if (generatedQrTexture != null)
        {
            Destroy(generatedQrTexture);
            generatedQrTexture = null;
        }
    }

    private void OnDestroy()
    {
        // Textures and sprites created at runtime are not freed by garbage collection, so they are
        // destroyed here.
        ClearGeneratedQrCode();
    }

    public void Logout()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The token and logged-in flag are cleared before the scene change. Unlike the QR fallback
        // path, axieTransitionController must be assigned here.
        AxieSessionHelper.RemoveAccessToken();
        AxieSessionHelper.SetLoggedIn(false);
        TransitionHelper.LoadScene("MainMenu");
    }
}
