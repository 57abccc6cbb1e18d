/*
 * Runs the MainMenu scene, where the game starts. A stored access token whose session is still
 * active goes straight to the lobby; otherwise the player signs in, or logs in with a screenshot
 * of the Login QR that the lobby's settings show on another device. The QR image is read with
 * QrLoginImageFile and QrImageDecoder, and its text must be a token (a JWT) for QrLoginPayload.
 * Every failure is shown in messageText.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using ZXing;

/// <summary>
/// Sign-in by password, by stored token and by QR image all end in EnterLobby. Start and the QR
/// path both pass EnterLobbyIfSessionActive as the session check callback, and it reopens
/// loginPanel when the session is missing or not active. Each callback reads its reply from a field
/// of APIHelper.instance, not from an argument.
/// </summary>
public class LoginController : MonoBehaviour
{
    /// <summary>
    /// Three dot-separated segments of letters, digits, '_' or '-': "aa.bb.cc" matches, while
    /// "aa.bb" and "aa.b=.cc" do not.
    /// </summary>
    private static readonly Regex JwtPattern = new Regex("^[A-Za-z0-9_-]+\\.[A-Za-z0-9_-]+\\.[A-Za-z0-9_-]+$");

    public GameObject loginPanel;
    public TMP_Text messageText;

    private void Start()
    {
        // Hidden first, so the panel shows only when no token is stored; with a token, the session
        // check decides.
        loginPanel.SetActive(false);
        if (string.IsNullOrEmpty(AxieSessionHelper.GetAccessToken()))
        {
            loginPanel.SetActive(true);
            return;
        }

        APIHelper.SessionCheck(EnterLobbyIfSessionActive);
    }

    public void SignIn(string username, string password)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        APIHelper.Login(username, password, () =>
        {
            LoginResponse response = APIHelper.instance.loginResponse;
            // A null reply shows a fixed message; any result code other than "0" shows the
            // server's own message.
            if (response == null || response.resultCode != "0")
            {
                ShowMessage(response != null ? response.resultMessage : "Unable to reach the server.");
                return;
            }

            EnterLobby();
        });
    }

    public void ImportQrImage()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Only PlatformNotSupportedException is caught here, so any other exception from the
        // picker or the login leaves this method.
        try
        {
            string path = WindowsQrFilePicker.Open();
            if (!string.IsNullOrEmpty(path))
            {
                LoginWithQrImage(path);
            }
        }
        catch (PlatformNotSupportedException exception)
        {
            ShowMessage(exception.Message);
        }
    }

    public void LoginWithQrImage(string path)
    {
        QrLoginPayload payload;
        // Only file, format and access errors are shown in messageText; any other exception
        // propagates to the caller.
        try
        {
            int width;
            int height;
            Color32[] pixels = QrLoginImageFile.LoadPixels(path, out width, out height);
            Result result = new QrImageDecoder().Decode(pixels, width, height, true);
            if (result == null)
            {
                ShowMessage("No Login QR was found in the image.");
                return;
            }

            payload = ReadPayload(result.Text);
        }
        catch (Exception exception) when (exception is IOException || exception is InvalidDataException || exception is UnauthorizedAccessException)
        {
            ShowMessage(exception.Message);
            return;
        }

        // JSON text gets its own payload type from ReadPayload but is still rejected here, since
        // only a JWT logs in.
        if (!payload.IsValid || payload.Type != QrLoginPayloadType.Jwt)
        {
            ShowMessage("This QR is not a Login QR.");
            return;
        }

        // The token is stored before the check, and the callback then either enters the lobby or
        // shows the login panel with a message.
        AxieSessionHelper.SetAccessToken(payload.Value);
        APIHelper.SessionCheck(EnterLobbyIfSessionActive);
    }

    private static QrLoginPayload ReadPayload(string text)
    {
        // Trimmed because the pattern is anchored at both ends, so surrounding whitespace would
        // make a JWT fail to match.
        string value = text.Trim();
        if (JwtPattern.IsMatch(value))
        {
            return new QrLoginPayload(QrLoginPayloadType.Jwt, value);
        }

        return new QrLoginPayload(value.StartsWith("{") ? QrLoginPayloadType.Json : QrLoginPayloadType.Invalid, value);
    }

    private void EnterLobbyIfSessionActive()
    {
        SessionCheckResponseObj response = APIHelper.instance.sessionCheckResponse;
        if (response != null && response.IsActive())
        {
            EnterLobby();
            return;
        }

        loginPanel.SetActive(true);
        ShowMessage("Your session has ended. Please sign in again.");
    }

    private void EnterLobby()
    {
        AxieSessionHelper.SetLoggedIn(true);
        TransitionHelper.LoadScene("Lobby");
    }

    private void ShowMessage(string message)
    {
        messageText.text = message;
    }
}
