/*
 * The host's start: it plays Unity's part for the game. It starts the server stand-in at the
 * GAME_API_URL setting, registers the game's scenes, loads the first one (the scene of the root
 * controller named on the command line), then reads commands from standard input until quit or
 * the end of input.
 */
using System;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host host = new Host(Console.Out);
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Player ROOT_CONTROLLER_TYPE");
                return 2;
            }
            string url = Environment.GetEnvironmentVariable("GAME_API_URL");
            using (ServerProcess.StartAt(string.IsNullOrEmpty(url) ? "http://127.0.0.1:5180/" : url))
            {
                host.RegisterScene(args[0], args[0]);
                host.Execute("scene " + args[0]);
                string line;
                while ((line = Console.ReadLine()) != null && host.Execute(line))
                {
                }
            }
            return 0;
        }
    }
}
