// Stand-in for the game's server: one API request (path and fields), its answer, and the table of /api/ paths.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.GameServer
{
    public class ApiResult
    {
        public int status = 200;
        public string body;
        public string contentType = "application/json";

        public static ApiResult Json(object payload)
        {
            return new ApiResult { body = payload is string ? (string)payload : JsonConvert.SerializeObject(payload) };
        }

        public static ApiResult Text(string text)
        {
            return new ApiResult { body = text, contentType = "text/plain" };
        }

        public static ApiResult Error(int status, string message)
        {
            return new ApiResult { status = status, body = message, contentType = "text/plain" };
        }
    }

    /// <summary>
    /// The path after /api/ and the fields, from the query string (the client's GETs carry their
    /// fields there) and from a form body (its POSTs).
    /// </summary>
    public class ApiCall
    {
        public readonly string method;
        public readonly string[] segments;
        public readonly NameValueCollection fields = new NameValueCollection();
        public Dictionary<string, string> args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public PlayerRecord record;

        public ApiCall(HttpListenerContext context, string apiPath)
        {
            method = context.Request.HttpMethod;
            segments = apiPath.TrimEnd('/').Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = Uri.UnescapeDataString(segments[i]);
            }
            fields.Add(context.Request.QueryString);
            if (context.Request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                {
                    fields.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }
        }

        public string Arg(string name)
        {
            string value;
            return args.TryGetValue(name, out value) ? value : null;
        }

        public int IntArg(string name)
        {
            int value;
            return int.TryParse(Arg(name), out value) ? value : -1;
        }

        /// <summary>
        /// The client writes bools into paths as True / False.
        /// </summary>
        public bool BoolArg(string name)
        {
            return string.Equals(Arg(name), "true", StringComparison.OrdinalIgnoreCase);
        }

        public string Field(string name)
        {
            return fields[name];
        }

        public Player player
        {
            get { return record.player; }
        }
    }

    public class ApiRouter
    {
        private class Route
        {
            public string[] pattern;
            public Func<ApiCall, ApiResult> handler;
        }

        private readonly ServerState state;
        private readonly List<Route> routes = new List<Route>();

        public ApiRouter(ServerState state)
        {
            this.state = state;
            AccountApi.Register(this, state);
            PlayerApi.Register(this, state);
            ChestApi.Register(this, state);
            StoreApi.Register(this, state);
            ClanApi.Register(this, state);
            BattleApi.Register(this, state);
        }

        /// <summary>
        /// A pattern such as "player/{token}/switchdeck/{index}"; a segment in braces takes any
        /// value. A route with a {token} segment needs a live session.
        /// </summary>
        public void Add(string pattern, Func<ApiCall, ApiResult> handler)
        {
            routes.Add(new Route { pattern = pattern.Split('/'), handler = handler });
        }

        public ApiResult Handle(ApiCall call)
        {
            foreach (Route route in routes)
            {
                if (!Matches(route.pattern, call))
                {
                    continue;
                }

                string token = call.Arg("token");
                if (token != null)
                {
                    lock (state.sync)
                    {
                        call.record = state.PlayerBySession(token);
                    }
                    if (call.record == null)
                    {
                        return ApiResult.Error(401, "OtherPlayerLoggedIn");
                    }
                }
                return route.handler(call);
            }
            return ApiResult.Error(404, "No endpoint " + string.Join("/", call.segments));
        }

        private static bool Matches(string[] pattern, ApiCall call)
        {
            if (pattern.Length != call.segments.Length)
            {
                return false;
            }
            call.args.Clear();
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i].StartsWith("{"))
                {
                    call.args[pattern[i].Trim('{', '}')] = call.segments[i];
                }
                else if (!string.Equals(pattern[i], call.segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
