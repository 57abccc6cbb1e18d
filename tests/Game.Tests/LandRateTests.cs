/*
 * The land scout-rate and drop-rate popups of the lobby, played through the host's scene: the
 * scoutable lands with their shares, and a land's drops reached through its row's Info button.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class LandRateTests : IClassFixture<ServerProcess>
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Host host;

        public LandRateTests(ServerProcess server)
        {
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            host = new Host(output);
        }

        [Fact]
        public void TheScoutRatesListTheScoutableLandsByRateWithSharesOfTheShownTotal()
        {
            Start.SignIn(host);
            host.Execute("click LandScoutIndexPopupController.DisplayScoutRates");
            string[] lines = Text("LandScoutIndexPopupController");

            Assert.Equal(new[] { "Forest", "Misty Marsh", "Sunken Ruins", "Dry Plains" }, Values(lines, "/LandName"));
            Assert.Equal(new[] { "6x6", "6x4", "8x8", "5x5" }, Values(lines, "/MapSizeStat/Count"));
            string[] shares = Values(lines, "/RateStat/Count");
            Assert.Equal(new[] { "40%", "20%", "20%", "20%" }, shares);
            Assert.Equal(100f, shares.Sum(s => float.Parse(s.TrimEnd('%'), CultureInfo.InvariantCulture)));
            string[] premium = lines.Select((l, i) => l.EndsWith("/PremiumStat/Premium: ") ? Values(lines.Take(i).ToArray(), "/LandName").Last() : null).Where(n => n != null).ToArray();
            Assert.Equal(new[] { "Sunken Ruins" }, premium);

            host.Execute("click LandScoutIndexPopupController.ClosePopup");
            Assert.False(Object.FindObjectOfType<LandScoutIndexPopupController>().popupRoot.activeSelf);
        }

        [Fact]
        public void ALandsInfoShowsItsDropsByPriorityWithRatesOfAllItsEntries()
        {
            Start.SignIn(host);
            host.Execute("click LandScoutIndexPopupController.DisplayScoutRates");
            host.Execute("click LandScoutIndexPopupController/Button[1].onClick");
            Assert.False(Object.FindObjectOfType<LandScoutIndexPopupController>().popupRoot.activeSelf);
            string[] lines = Text("LandDropIndexPopupController");

            Assert.Equal("Land Drop Rates [ Misty Marsh ]", Values(lines, "/Text_Title").Single());
            Assert.Equal(new[] { "Chimera", "Boss Thornberry", "Trap", "Shrine", "Gem", "Meta Fragment", "Magic scroll" }, Values(lines, "/DropName"));
            Assert.Equal(new[] { "20%", "5%", "10%", "10%", "10%", "10%", "10%" }, Values(lines, "/StatRate/Text_Value"));
            Assert.Equal(new[] { "-1", "-5", "-1", "+2" }, Values(lines, "/Stat/Text_Value"));
            Assert.Equal(new[] { "x2", "x3" }, Values(lines, "/Quantity"));

            host.Execute("click LandDropIndexPopupController.ClosePopup");
            host.Execute("click LandScoutIndexPopupController.DisplayScoutRates");
            host.Execute("click LandScoutIndexPopupController/Button[3].onClick");
            Assert.Equal(new[] { "No drop-rate data available for this land." }, Values(Text("LandDropIndexPopupController"), "/DropName"));

            LandDropIndexPopupController drops = Object.FindObjectOfType<LandDropIndexPopupController>();
            drops.DisplayDropRates(null);
            host.Settle();
            Assert.Equal(new[] { "Select a revealed land card to view its drop rates." }, Values(Text("LandDropIndexPopupController"), "/DropName"));
            host.Execute("click LandDropIndexPopupController.ClosePopup");
            Assert.False(drops.popupRoot.activeSelf);
        }

        private string[] Text(string target)
        {
            output.GetStringBuilder().Clear();
            host.Execute("text " + target);
            return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string[] Values(string[] lines, string pathEnd)
        {
            return lines.Where(l => l.Contains(pathEnd + ": ")).Select(l => l.Substring(l.IndexOf(pathEnd + ": ") + pathEnd.Length + 2)).ToArray();
        }
    }
}
