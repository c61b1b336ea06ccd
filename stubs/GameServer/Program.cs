// Stand-in for the game's server: the arguments, the HTTP listener on loopback, the status and news documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalvodor.Siege.GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            int relayPort = 0;
            string dataDir = null;
            string clientVersion = "1.10.30";

            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(value);
                        i++;
                        break;
                    case "--relay-port":
                        relayPort = int.Parse(value);
                        i++;
                        break;
                    case "--data":
                        dataDir = value;
                        i++;
                        break;
                    case "--client-version":
                        clientVersion = value;
                        i++;
                        break;
                    default:
                        Console.Error.WriteLine("usage: GameServer [--port N] [--relay-port N] [--data DIR] [--client-version V]");
                        return 2;
                }
            }

            if (dataDir == null)
            {
                dataDir = FindDataDir();
            }
            if (dataDir == null || !File.Exists(Path.Combine(dataDir, "meta.json")))
            {
                Console.Error.WriteLine("No data/ folder with the rules found; pass --data DIR.");
                return 1;
            }

            ServerState state = new ServerState(GameRules.Load(dataDir), clientVersion);
            BattleRelay relay = new BattleRelay(state, relayPort);
            state.relay = relay;
            relay.Start();
            ApiRouter router = new ApiRouter(state);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Game server stand-in on http://127.0.0.1:{0}/ (api/, status.json, news.json), relay on 127.0.0.1:{1}, rules from {2}, passcode {3}",
                port, relay.port, dataDir, state.passcode);

            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Serve(context, state, router));
            }
            return 0;
        }

        /// <summary>
        /// The folder holding data/, walking up from the executable's folder and then from the
        /// current directory.
        /// </summary>
        static string FindDataDir()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                DirectoryInfo dir = new DirectoryInfo(start);
                while (dir != null)
                {
                    string candidate = Path.Combine(dir.FullName, "data");
                    if (File.Exists(Path.Combine(candidate, "meta.json")))
                    {
                        return candidate;
                    }
                    dir = dir.Parent;
                }
            }
            return null;
        }

        static void Serve(HttpListenerContext context, ServerState state, ApiRouter router)
        {
            ApiResult result;
            string path = context.Request.Url.AbsolutePath;
            try
            {
                if (path.EndsWith("/status.json") && !path.StartsWith("/api/"))
                {
                    result = ApiResult.Json(new JObject { { "status", "up" }, { "key", state.passcode } });
                }
                else if (path.EndsWith("/news.json") && !path.StartsWith("/api/"))
                {
                    lock (state.sync)
                    {
                        result = ApiResult.Json(NewsDocument(state));
                    }
                }
                else if (path.StartsWith("/api/"))
                {
                    result = router.Handle(new ApiCall(context, path.Substring("/api/".Length)));
                }
                else
                {
                    result = ApiResult.Error(404, "Not found");
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, context.Request.Url, e);
                result = ApiResult.Error(500, e.Message);
            }

            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, path, result.status);
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(result.body ?? string.Empty);
                context.Response.StatusCode = result.status;
                context.Response.ContentType = result.contentType;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.OutputStream.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Response to {0} lost: {1}", path, e.Message);
            }
        }

        /// <summary>
        /// One news item for each challenge of the rules that has not ended, in every language the
        /// challenge has text for, and one for the season.
        /// </summary>
        static JObject NewsDocument(ServerState state)
        {
            JArray news = new JArray();
            var season = state.rules.meta.SeasonRule;
            if (season != null)
            {
                news.Add(new JObject
                {
                    { "date", state.startTime.ToString("o") },
                    { "languages", new JArray { new JObject { { "language", "en" }, { "headline", "Season " + season.SeasonId }, { "text", "Season " + season.SeasonId + " is under way." } } } }
                });
            }
            foreach (var challenge in state.rules.challenges.Challenges ?? new List<Dalvodor.Siege.SharedDataDefinitions.ChallengeRule>())
            {
                if (challenge.EndDate < DateTime.UtcNow)
                {
                    continue;
                }
                JArray languages = new JArray();
                foreach (var name in challenge.DisplayName)
                {
                    if (string.IsNullOrEmpty(name.Value))
                    {
                        continue;
                    }
                    string text;
                    challenge.Description.TryGetValue(name.Key, out text);
                    languages.Add(new JObject { { "language", name.Key }, { "headline", name.Value }, { "text", string.IsNullOrEmpty(text) ? challenge.GetDescription("en") : text } });
                }
                JObject item = new JObject
                {
                    { "date", (challenge.StartDate > state.startTime ? challenge.StartDate : state.startTime).ToString("o") },
                    { "languages", languages }
                };
                if (challenge.EndDate < DateTime.MaxValue.AddDays(-1))
                {
                    item["endDate"] = challenge.EndDate.ToString("o");
                }
                news.Add(item);
            }
            return new JObject { { "news", news } };
        }
    }
}
