/*
 * Starts the server stand-in (stubs/Server) as a child process listening at the given address (or
 * on a free port of 127.0.0.1), points the game's GAME_API_URL setting at it, and stops it when
 * disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Player
{
    public sealed class ServerProcess : IDisposable
    {
        private readonly Process process;

        public ServerProcess() : this("http://127.0.0.1:" + FreePort() + "/")
        {
        }

        private ServerProcess(string url)
        {
            Url = url;
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Server.dll"))
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["GAME_API_URL"] = url;
            process = Process.Start(start);
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening on"))
                throw new InvalidOperationException("the server stand-in did not start at " + url);
            Environment.SetEnvironmentVariable("GAME_API_URL", url);
        }

        public string Url { get; }

        /// <summary>Starts the server stand-in listening at that address.</summary>
        public static ServerProcess StartAt(string url)
        {
            return new ServerProcess(url);
        }

        /// <summary>A port of 127.0.0.1 that nothing listens on.</summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
