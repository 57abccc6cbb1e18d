/*
 * Tips in a scene that the host builds from a TipsController: shown on the first timesToShow
 * starts of the scene, hidden after, and hidden at once when tips are hidden globally.
 */
using System.IO;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TipsTests
    {
        [Fact]
        public void ShowsTipsOnTheFirstStartsOnly()
        {
            PlayerPrefs.SetInt("HIDE_TIPS", 0);
            PlayerPrefs.SetInt("tipsKey", 0);

            for (int start = 1; start <= 11; start++)
            {
                TipsController tips = StartScene();
                Assert.Equal(start <= tips.timesToShow, tips.tipsObjects[0].activeSelf);
            }
            PlayerPrefs.Save();

            Assert.Contains("\"tipsKey\": 10", File.ReadAllText(System.Environment.GetEnvironmentVariable("GAME_PREFS_PATH")));
        }

        [Fact]
        public void HidesTipsWhenHiddenGlobally()
        {
            PlayerPrefs.SetInt("tipsKey", 0);
            PlayerPrefs.SetInt("HIDE_TIPS", 1);

            TipsController tips = StartScene();

            Assert.False(tips.tipsObjects[0].activeSelf);
            Assert.Equal(0, PlayerPrefs.GetInt("tipsKey"));
        }

        private static TipsController StartScene()
        {
            Host host = new Host(TextWriter.Null);
            host.RegisterScene("Tips", "TipsController");
            host.Execute("scene Tips");
            return Object.FindObjectOfType<TipsController>();
        }
    }
}
