/*
 * The start and the lobby, played through the host's scenes against the server stand-in: signing
 * in, the Login QR, the profile icon, the settings popup and the obtained panel.
 */
using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests : IClassFixture<ServerProcess>
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Host host;

        public LobbyTests(ServerProcess server)
        {
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            host = new Host(output);
        }

        [Fact]
        public void SigningInLoadsTheLobbyWithTheWalletInTheHeader()
        {
            Start.SignIn(host);
            host.Execute("text AxieLobbyController");

            Assert.Contains("AxieLobbyController/nicknameText: Tester", output.ToString());
            Assert.Contains("AxieLobbyController/gemText: 1200", output.ToString());
            Assert.Contains("AxieLobbyController/shardText: 25000", output.ToString());
        }

        [Fact]
        public void AStoredTokenSkipsTheSignInWhileItsSessionIsActive()
        {
            Start.SignIn(host);
            host.Execute("scene MainMenu");
            Assert.NotNull(Object.FindObjectOfType<AxieLobbyController>());

            AxieSessionHelper.SetAccessToken("eyJhbGciOiJIUzI1NiJ9.eyJzdWIiOiJvbGQifQ.ZXhwaXJlZA");
            host.Execute("scene MainMenu");
            Assert.Null(Object.FindObjectOfType<AxieLobbyController>());
            Assert.Equal("Your session has ended. Please sign in again.", Object.FindObjectOfType<LoginController>().messageText.text);
        }

        [Fact]
        public void TheLoginQrOfTheSettingsLogsInFromAnImage()
        {
            Start.SignIn(host);
            host.Execute("click AxieSettingController.ShowLoginQr");
            Texture2D qr = Object.FindObjectOfType<AxieSettingController>().qrCodeImage.sprite.texture;
            string token = AxieSessionHelper.GetAccessToken();
            Assert.Equal(token, new QrImageDecoder().Decode(qr.GetPixels32(), qr.width, qr.height, true).Text);

            AxieSessionHelper.RemoveAccessToken();
            AxieSessionHelper.SetSessionId("");
            host.Execute("scene MainMenu");
            host.Execute("click LoginController.LoginWithQrImage " + PngFile.Save("blank.png", PngFile.Encode(Enumerable.Repeat((byte)255, 64 * 64 * 4).ToArray(), 64, 64)));
            Assert.Equal("No Login QR was found in the image.", Object.FindObjectOfType<LoginController>().messageText.text);
            host.Execute("click LoginController.ImportQrImage");
            Assert.Equal("QR image import is available in the Windows game.", Object.FindObjectOfType<LoginController>().messageText.text);

            host.Execute("click LoginController.LoginWithQrImage " + PngFile.Save("token.png", PngFile.QrCode(token)));
            Assert.NotNull(Object.FindObjectOfType<AxieLobbyController>());
            Assert.Equal(token, AxieSessionHelper.GetAccessToken());
        }

        [Fact]
        public void SavingAProfileIconChangesItOnTheServerAndInTheHeaderOnce()
        {
            Start.SignIn(host);
            ProfileController profile = Object.FindObjectOfType<ProfileController>();
            AxieLobbyController lobby = Object.FindObjectOfType<AxieLobbyController>();
            host.Execute("click ProfileController.DisplayProfileSelect");
            int sprout = profile.profileIconList.FindIndex(icon => icon.profileIconId == "icon-sprout");

            host.Execute("click ProfileController.SelectProfileIndex " + sprout);
            profile.SaveProfileIcon();
            Assert.False(lobby.TryBeginInlineRequest("profile.save-icon", null));
            host.Settle();

            Assert.Equal("icon-sprout", lobby.profileIconImage.sprite.name);
            Assert.True(lobby.TryBeginInlineRequest("profile.save-icon", null));
            lobby.EndInlineRequest("profile.save-icon");
            bool answered = false;
            APIHelper.GetAccount(() => answered = true);
            host.Settle();
            Assert.True(answered);
            Assert.Equal("icon-sprout", APIHelper.instance.getAccountResponse.data.accountWallet.profileIconId);
        }

        [Fact]
        public void TwoHelpImagesAskedForAtOnceEachReachTheirOwnCaller()
        {
            Start.SignIn(host);
            Sprite mana = null, meta = null;

            ResourceHelper.LoadResourceSprite("ManaCores.png", sprite => mana = sprite);
            ResourceHelper.LoadResourceSprite("MetaCrystals.png", sprite => meta = sprite);
            host.Settle();

            Assert.Equal("ManaCores.png", mana?.texture.name);
            Assert.Equal("MetaCrystals.png", meta?.texture.name);
        }

        [Fact]
        public void SettingsTogglesDriveFastModeStarterCreaturesAndTips()
        {
            PlayerPrefs.SetInt("FASTMODE", 0);
            PlayerPrefs.SetInt("STARTERAXIE", 1);
            PlayerPrefs.SetInt("HIDE_TIPS", 0);
            Start.SignIn(host);
            host.Execute("click AxieSettingController.OpenSettingsPopup");
            float normal = TimerConstants.SHORT_BATTLE_EVENT_DURATION;

            host.Execute("click AxieSettingButtonController[0].ToggleValue");
            Assert.True(AxieSessionHelper.GetFastMode());
            Assert.Equal(normal / 2, TimerConstants.SHORT_BATTLE_EVENT_DURATION);

            AxieSessionHelper.GetAccountWallet().gemAmount = 7;
            host.Execute("click AxieSettingButtonController[1].ToggleValue");
            Assert.False(AxieSessionHelper.GetShowStarterAxies());
            Assert.Equal("7", Object.FindObjectOfType<AxieLobbyController>().gemText.text);

            TipsController tips = Object.FindObjectOfType<TipsController>();
            tips.ShowTips();
            host.Execute("click AxieSettingButtonController[2].ToggleValue");
            Assert.False(tips.tipsObjects[0].activeSelf);
            Assert.Contains("\"HIDE_TIPS\": 1", File.ReadAllText(Environment.GetEnvironmentVariable("GAME_PREFS_PATH")));
            host.Execute("click AxieSettingButtonController[0].ToggleValue");
            Assert.Equal(normal, TimerConstants.SHORT_BATTLE_EVENT_DURATION);

            host.Execute("click AxieSettingController.CloseLoginQr");
            Assert.NotNull(Object.FindObjectOfType<AxieLobbyController>());
            host.Execute("click AxieSettingController.Logout");
            Assert.Equal("", AxieSessionHelper.GetAccessToken());
            Assert.NotNull(Object.FindObjectOfType<LoginController>());
        }

        [Fact]
        public void TheObtainedPanelListsEachItemAndCurrencyOfAReply()
        {
            Start.SignIn(host);
            GenericItemResponseData reply = new GenericItemResponseData
            {
                gemObtained = 50,
                shardObtained = 300,
                obtainedItems = new System.Collections.Generic.List<AccountItemObj>
                {
                    new AccountItemObj { id = "new-1", quantity = 2, itemBaseID = "primal-dust", ItemBase = AxieDatabaseHelper.GetItemBaseById("primal-dust") }
                }
            };
            ObtainedController obtained = Object.FindObjectOfType<ObtainedController>();

            obtained.SetObtainedList(reply);
            obtained.DisplayObtainedPanel();

            Assert.True(obtained.obtainedPanel.activeSelf);
            Assert.Equal(3, obtained.obtainedNodeControllers.Count);
        }
    }
}
