/*
 * The host's start: it plays Unity's part for the game. It starts the server stand-in at the
 * GAME_API_URL setting, registers the game's scenes, loads the first one (MainMenu, or the scene
 * named on the command line, or one built from the root controller named there), then reads
 * commands from standard input until quit or the end of input.
 */
using System;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host host = new Host(Console.Out);
            string firstScene = args.Length > 0 ? args[0] : "MainMenu";
            string url = Environment.GetEnvironmentVariable("GAME_API_URL");
            using (ServerProcess.StartAt(string.IsNullOrEmpty(url) ? "http://127.0.0.1:5180/" : url))
            {
                if (!SceneManager.HasScene(firstScene))
                    host.RegisterScene(firstScene, firstScene);
                host.Execute("scene " + firstScene);
                string line;
                while ((line = Console.ReadLine()) != null && host.Execute(line))
                {
                }
            }
            return 0;
        }
    }
}
