/*
 * Stands in for the game's server and its sign-in service: an HTTP server on the address of the
 * GAME_API_URL setting. Each POST to an endpoint carries a JSON request and gets the JSON reply
 * {resultCode, resultMessage, data}; GET images/<path> answers the blank placeholder PNG beside it. The one
 * account it serves lives in Account.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = Setting("GAME_API_URL", "http://127.0.0.1:5180/");
            if (!url.EndsWith("/"))
                url += "/";
            Account account = new Account(
                Setting("GAME_SERVER_SEED", Path.Combine(AppContext.BaseDirectory, "seed.json")),
                Path.Combine(ResourcesFolder(), "GameData.json"),
                int.Parse(Setting("GAME_SERVER_RANDOM_SEED", "1")));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                listener.Stop();
            };
            Console.WriteLine("listening on " + url);
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    break;
                }
                try
                {
                    Serve(account, context);
                }
                catch (Exception exception) when (exception is HttpListenerException || exception is ObjectDisposedException || exception is IOException)
                {
                    Console.Error.WriteLine("request dropped: " + exception.Message);
                }
            }
            return 0;
        }

        private static void Serve(Account account, HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.Trim('/');
            byte[] body;
            string contentType = "application/json";
            if (request.HttpMethod == "GET" && path.StartsWith("images/"))
            {
                body = PlaceholderPng;
                contentType = "image/png";
            }
            else
            {
                string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject reply;
                try
                {
                    JObject json = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                    reply = account.Handle(path, json, Bearer(request.Headers["Authorization"]), request.Headers["X-Session-Id"]);
                }
                catch (JsonException e)
                {
                    reply = Account.Reply("400", "Malformed request: " + e.Message, null);
                }
                body = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            }
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Bearer(string header) =>
            header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : header;

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        private static string ResourcesFolder()
        {
            string folder = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
            if (!string.IsNullOrEmpty(folder))
                return folder;
            for (DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory); directory != null; directory = directory.Parent)
            {
                if (File.Exists(Path.Combine(directory.FullName, "Game.sln")))
                    return Path.Combine(directory.FullName, "Resources");
            }
            return "Resources";
        }

        private static readonly byte[] PlaceholderPng = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "placeholder.png"));
    }
}
