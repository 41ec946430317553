// Stand-in for the game's online backend (the "federation": environment switcher, discovery,
// auth, storage, leaderboards, social/clans/walls, profanity filter, CRM, matchmaker).
// It is not the real service: a small HTTP server on 127.0.0.1, on the port given on its command
// line, that keeps everything in memory and computes each answer from the requests it was sent.
// The program and the tests reach it only through the environment-switcher url
// (http://127.0.0.1:<port>); every other url is handed out by it, built from the Host header.
//
//   dotnet OnlineServer.dll <port> [--datacenter <name>] [--game-server <host:port>] [--room-size <n>] [--crm <file.json>]
//
// Paths: /config/{clientId}/datacenters, /config/{clientId}/datacenters/{dc}/urls,
// /pandora/locate/{service}, then /{service}/... as written in IxtarexOnlinePlatform's *Api
// classes; tracking hits at /marketing_site/redir/... Chat, assets, ban tool, game portal and social
// events are not served (404).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OnlineServer
{
    /// <summary>
    /// An error answer: status code and message.
    /// </summary>
    class HttpError : Exception
    {
        public HttpError(HttpStatusCode status, string message) : base(message)
        {
            Status = status;
        }

        public HttpStatusCode Status { get; }
    }

    /// <summary>
    /// What a handler answers: a status, a body and headers.
    /// </summary>
    class Answer
    {
        public HttpStatusCode Status = HttpStatusCode.OK;
        public string Body = "";
        public string ContentType = "application/json";
        public string ETag;

        public static Answer Json(JToken token, HttpStatusCode status = HttpStatusCode.OK)
            => new Answer { Status = status, Body = token == null ? "null" : token.ToString(Formatting.None) };

        public static Answer Text(string text) => new Answer { Body = text, ContentType = "text/plain" };
    }

    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: OnlineServer <port> [--datacenter <name>] [--game-server <host:port>] [--room-size <n>] [--crm <file.json>]");
                return 2;
            }
            var backend = new Backend();
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--datacenter": backend.Datacenter = args[i + 1]; break;
                    case "--game-server": backend.GameServer = args[i + 1]; break;
                    case "--room-size": backend.RoomSize = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                    case "--crm": backend.CrmConfig = JObject.Parse(File.ReadAllText(args[i + 1])); break;
                    default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
                }
            }

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"OnlineServer listening on http://127.0.0.1:{port}/");
            Console.Out.Flush();

            // A "quit" line on stdin stops it, so a parent process can end it cleanly; a closed
            // stdin (started in the background) leaves it running.
            var quit = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    if (line.Trim() == "quit")
                    {
                        listener.Stop();
                        return;
                    }
                }
            }) { IsBackground = true };
            quit.Start();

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
                ThreadPool.QueueUserWorkItem(_ => Serve(backend, context));
            }
            return 0;
        }

        static void Serve(Backend backend, HttpListenerContext context)
        {
            Answer answer;
            try
            {
                var call = new Call(context.Request);
                lock (backend)
                {
                    answer = backend.Handle(call);
                }
            }
            catch (HttpError e)
            {
                answer = Answer.Json(new JObject { ["error"] = e.Message }, e.Status);
            }
            catch (Exception e)
            {
                answer = Answer.Json(new JObject { ["error"] = e.Message }, HttpStatusCode.BadRequest);
            }
            try
            {
                var response = context.Response;
                response.StatusCode = (int)answer.Status;
                response.ContentType = answer.ContentType;
                if (answer.ETag != null)
                {
                    response.Headers["ETag"] = answer.ETag;
                }
                var bytes = Encoding.UTF8.GetBytes(answer.Body ?? "");
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {(int)answer.Status}");
            }
            catch (Exception)
            {
                // The client went away.
            }
        }
    }

    /// <summary>
    /// One request: method, path segments, parameters from the query and the form body, raw body.
    /// </summary>
    class Call
    {
        public Call(HttpListenerRequest request)
        {
            Method = request.HttpMethod;
            Host = request.Headers["Host"] ?? request.Url.Authority;
            Segments = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(WebUtility.UrlDecode).ToArray();
            IfMatch = request.Headers["If-Match"];
            foreach (var pair in ParseForm(request.Url.Query.TrimStart('?')))
            {
                Parameters[pair.Key] = pair.Value;
            }
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                Body = reader.ReadToEnd();
            }
            if ((request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
            {
                foreach (var pair in ParseForm(Body))
                {
                    Parameters[pair.Key] = pair.Value;
                }
            }
        }

        public string Method { get; }
        public string Host { get; }
        public string[] Segments { get; }
        public string Body { get; }
        public string IfMatch { get; }
        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        /// <summary>The user of the access token; set by the backend for the services that need one.</summary>
        public User User { get; set; }
        public string[] Scopes { get; set; } = new string[0];

        public string BaseUrl => "http://" + Host;

        public string this[string name] => Parameters.TryGetValue(name, out string value) ? value : null;

        public string Required(string name) => this[name] ?? throw new HttpError(HttpStatusCode.BadRequest, $"missing parameter {name}");

        public int Int(string name, int defaultValue) => int.TryParse(this[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;

        public long? Long(string name) => long.TryParse(this[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? v : (long?)null;

        public bool Bool(string name) => this[name] == "true";

        /// <summary>Path segments from index, joined; "" when there are none.</summary>
        public string Path(int from) => string.Join("/", Segments.Skip(from));

        static IEnumerable<KeyValuePair<string, string>> ParseForm(string text)
        {
            foreach (var part in (text ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
                string value = eq < 0 ? "" : WebUtility.UrlDecode(part.Substring(eq + 1));
                yield return new KeyValuePair<string, string>(key, value);
            }
        }
    }

    /// <summary>An account: its credentials, password, storage profile and social profile.</summary>
    class User
    {
        public string FedId;
        public string Credential;
        public string Password;
        public List<string> Credentials = new List<string>();
        public JObject Profile;
        public int ProfileVersion;
        public JObject Visibility = new JObject();
        public Dictionary<string, string> Data = new Dictionary<string, string>();
        public string Name;
        public string Language;
        public string Country;
        public string StatusLine;
        public HashSet<string> Friends = new HashSet<string>();

        /// <summary>The name shown to others: social name, else profile "name", else the credential.</summary>
        public string DisplayName => Name ?? (string)Profile?["name"] ?? Credential;

        public string CountryCode => Country ?? (string)Profile?["country"];
    }

    class Token
    {
        public User User;
        public string[] Scopes;
    }

    class Group
    {
        public string Id;
        public JObject Fields = new JObject();
        public List<string> Members = new List<string>();
        public HashSet<string> Owners = new HashSet<string>();
        public Dictionary<string, JObject> MemberCustom = new Dictionary<string, JObject>();
        public string Membership => (string)Fields["membership"] ?? "open";
        public int MemberLimit => (int?)Fields["member_limit"] ?? 50;
    }

    class PendingRequest
    {
        public string Id;
        public string Type;
        public string Status = "pending";
        public string RequesterFedId;
        public string TargetFedId;
        public string GroupId;
        public DateTimeOffset Created = DateTimeOffset.UtcNow;
    }

    class Score
    {
        public string FedId;
        public long Value;
        public string Name;
        public string Country;
        public JObject Custom;
        public long Order;
    }

    class Room
    {
        public string Id;
        public string ServerType;
        public bool GameStarted;
        public List<JObject> Users = new List<JObject>();
        public JObject Properties = new JObject();
    }

    /// <summary>
    /// All the backend's state and request handling. Calls are served one at a time (the caller
    /// locks this object).
    /// </summary>
    class Backend
    {
        public string Datacenter = "local";
        public string GameServer;
        public int RoomSize = 2;
        public JObject CrmConfig = new JObject { ["_ServerConfig"] = new JObject { ["default"] = new JObject() } };

        /// <summary>The services found through discovery.</summary>
        static readonly string[] ConfigServices = { "pandora", "game_portal", "ads_agency", "marketing_site", "ecomm_api_root", "crm_iap", "etsv2" };

        readonly Dictionary<string, User> usersByCredential = new Dictionary<string, User>();
        readonly Dictionary<string, User> usersByFedId = new Dictionary<string, User>();
        readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();
        readonly Dictionary<string, Group> groups = new Dictionary<string, Group>();
        readonly Dictionary<string, PendingRequest> requests = new Dictionary<string, PendingRequest>();
        readonly Dictionary<string, List<JObject>> walls = new Dictionary<string, List<JObject>>();
        readonly Dictionary<string, Dictionary<string, Score>> boards = new Dictionary<string, Dictionary<string, Score>>();
        readonly List<Room> rooms = new List<Room>();
        JObject groupConfig = new JObject { ["max_member_limit"] = 50 };
        readonly Dictionary<string, HashSet<string>> badWords = new Dictionary<string, HashSet<string>>();
        readonly Dictionary<string, HashSet<string>> goodWords = new Dictionary<string, HashSet<string>>();
        int nextFedId = 1;
        int nextId = 1;
        long scoreOrder;

        public Answer Handle(Call call)
        {
            var s = call.Segments;
            if (s.Length == 0)
            {
                throw new HttpError(HttpStatusCode.NotFound, "nothing here");
            }
            switch (s[0])
            {
                case "config": return EnvironmentSwitcher(call);
                case "pandora": return Discovery(call);
                case "auth": return Auth(call);
                case "storage": Authenticate(call); return Storage(call);
                case "leaderboard": Authenticate(call); return Leaderboards(call);
                case "social": Authenticate(call); return Social(call);
                case "profanity": Authenticate(call); return Profanity(call);
                case "crm": Authenticate(call); return Crm(call);
                case "matchmaker": Authenticate(call); return Matchmaker(call);
                case "marketing_site": return MarketingSite(call);
            }
            throw new HttpError(HttpStatusCode.NotFound, $"service {s[0]} is not served by the stand-in");
        }

        static HttpError NotFound(string what) => new HttpError(HttpStatusCode.NotFound, what);

        string NewId(string prefix) => $"{prefix}{nextId++}";

        // ---------------------------------------------------------------- bootstrap

        Answer EnvironmentSwitcher(Call call)
        {
            // config/{clientId}/datacenters[/{dc}/urls]
            var s = call.Segments;
            if (s.Length == 3 && s[2] == "datacenters")
            {
                return Answer.Json(new JArray(new JObject { ["name"] = Datacenter, ["preferred"] = true, ["status"] = "active" }));
            }
            if (s.Length == 5 && s[2] == "datacenters" && s[4] == "urls")
            {
                if (s[3] != Datacenter)
                {
                    throw NotFound($"no datacenter {s[3]} for {s[1]}");
                }
                var urls = new JObject { ["status"] = "active" };
                foreach (var service in ConfigServices)
                {
                    urls[service] = $"{call.BaseUrl}/{service}";
                }
                return Answer.Json(urls);
            }
            throw NotFound(call.Path(0));
        }

        Answer Discovery(Call call)
        {
            // pandora/locate/{service}
            if (call.Segments.Length == 3 && call.Segments[1] == "locate")
            {
                call.Required("client_id");
                return Answer.Text($"{call.BaseUrl}/{call.Segments[2]}");
            }
            throw NotFound(call.Path(0));
        }

        // ---------------------------------------------------------------- auth

        User FindUser(string credential)
        {
            if (credential == null)
            {
                return null;
            }
            if (usersByFedId.TryGetValue(credential, out User user) || usersByCredential.TryGetValue(credential, out user))
            {
                return user;
            }
            return null;
        }

        User CreateUser(string credential, string password)
        {
            var user = new User { FedId = $"fed_id:{nextFedId++}", Credential = credential, Password = password };
            user.Credentials.Add(credential);
            user.Credentials.Add(user.FedId);
            usersByCredential[credential] = user;
            usersByFedId[user.FedId] = user;
            return user;
        }

        /// <summary>"me" is the token's user; anything else names an account.</summary>
        User Resolve(Call call, string credential)
        {
            if (credential == "me")
            {
                return call.User;
            }
            return FindUser(credential) ?? throw NotFound($"no user {credential}");
        }

        void Authenticate(Call call)
        {
            string value = call["access_token"];
            if (value == null || !tokens.TryGetValue(value, out Token token))
            {
                throw new HttpError(HttpStatusCode.Unauthorized, value == null ? "access token missing" : "invalid access token");
            }
            call.User = token.User;
            call.Scopes = token.Scopes;
        }

        Answer Auth(Call call)
        {
            var s = call.Segments;
            if (s.Length == 2 && s[1] == "authorize" && call.Method == "POST")
            {
                call.Required("client_id");
                string username = call.Required("username");
                string password = call["password"] ?? "";
                var user = FindUser(username);
                if (user == null)
                {
                    // A new account is made at its first sign-in; fed ids are only ever handed out.
                    if (username.StartsWith("fed_id:"))
                    {
                        throw new HttpError(HttpStatusCode.Unauthorized, "unknown user");
                    }
                    user = CreateUser(username, password);
                }
                else if (user.Password != password)
                {
                    throw new HttpError(HttpStatusCode.Unauthorized, "invalid credential or password");
                }
                string forUser = call["for_username"];
                if (forUser != null)
                {
                    user = FindUser(forUser) ?? throw NotFound($"no user {forUser}");
                }
                var scopes = (call["scope"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Distinct().OrderBy(x => x, StringComparer.Ordinal).ToArray();
                string value = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                tokens[value] = new Token { User = user, Scopes = scopes };
                return Answer.Json(new JObject
                {
                    ["access_token"] = value,
                    ["token_type"] = "bearer",
                    ["expires_in"] = 3600,
                    ["scope"] = string.Join(" ", scopes),
                    ["fed_id"] = user.FedId,
                });
            }
            if (s.Length == 3 && s[1] == "users" && call.Method == "GET")
            {
                call.Required("client_id");
                return FindUser(s[2]) != null ? Answer.Json(new JObject { ["exists"] = true }) : throw NotFound($"no user {s[2]}");
            }
            if (s.Length == 4 && s[1] == "users" && s[3] == "credentials" && call.Method == "GET")
            {
                Authenticate(call);
                return Answer.Json(new JArray(Resolve(call, s[2]).Credentials));
            }
            throw NotFound(call.Path(0));
        }

        // ---------------------------------------------------------------- storage

        static JToken SelectPath(JToken root, string selector)
        {
            if (string.IsNullOrEmpty(selector))
            {
                return root;
            }
            JToken current = root;
            foreach (var part in selector.Split('.'))
            {
                current = (current as JObject)?[part];
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        static void WritePath(User user, string selector, JToken value, string operation)
        {
            if (string.IsNullOrEmpty(selector))
            {
                if (operation == "update" && user.Profile != null && value is JObject patch)
                {
                    user.Profile.Merge(patch);
                }
                else
                {
                    user.Profile = value as JObject ?? new JObject();
                }
                return;
            }
            user.Profile ??= new JObject();
            var parts = selector.Split('.');
            JObject parent = user.Profile;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!(parent[parts[i]] is JObject child))
                {
                    child = new JObject();
                    parent[parts[i]] = child;
                }
                parent = child;
            }
            string last = parts[parts.Length - 1];
            if (operation == "update" && parent[last] is JObject existing && value is JObject patchObject)
            {
                existing.Merge(patchObject);
            }
            else
            {
                parent[last] = value;
            }
        }

        static string ETagOf(User user) => $"\"{user.ProfileVersion}\"";

        Answer Storage(Call call)
        {
            var s = call.Segments;
            if (s.Length == 3 && s[1] == "profiles" && s[2] == "batch")
            {
                var result = new JObject();
                var fields = (call["include_fields"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                foreach (var credential in call.Required("credentials").Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    var user = FindUser(credential);
                    if (user != null)
                    {
                        result[credential] = PublicFields(user, fields);
                    }
                }
                return Answer.Json(result);
            }
            if (s.Length == 3 && s[1] == "profiles" && s[2] == "matches")
            {
                string name = call.Required("name");
                var fields = (call["include_fields"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                var matches = usersByFedId.Values
                    .Where(u => u.DisplayName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Take(call.Int("limit", 20))
                    .Select(u =>
                    {
                        var item = PublicFields(u, fields);
                        item["credential"] = u.FedId;
                        item["name"] = u.DisplayName;
                        return item;
                    });
                return Answer.Json(new JArray(matches));
            }
            if (s.Length == 4 && s[1] == "profiles" && s[2] == "me" && s[3] == "visibility")
            {
                if (call.Method == "POST")
                {
                    call.User.Visibility[call.Required("selector")] = call.Required("visibility");
                }
                return Answer.Json(call.User.Visibility);
            }
            if (s.Length >= 4 && s[1] == "profiles" && s[3] == "myprofile")
            {
                var user = Resolve(call, s[2]);
                if (s.Length == 5 && s[4] == "delete" && call.Method == "POST")
                {
                    user.Profile = null;
                    user.ProfileVersion++;
                    return Answer.Json(new JObject());
                }
                if (call.Method == "GET")
                {
                    var value = SelectPath(user.Profile ?? new JObject(), call["selector"]);
                    if (value == null)
                    {
                        throw NotFound($"no field {call["selector"]}");
                    }
                    var answer = Answer.Json(value);
                    answer.ETag = ETagOf(user);
                    return answer;
                }
                if (call.Method == "POST")
                {
                    if (call.IfMatch != null && call.IfMatch != "*" && call.IfMatch != ETagOf(user))
                    {
                        throw new HttpError(HttpStatusCode.PreconditionFailed, "the profile changed since it was read");
                    }
                    WritePath(user, call["selector"], JToken.Parse(call.Required("value")), call["operation"] ?? "set");
                    if (call["visibility"] != null)
                    {
                        user.Visibility[call["selector"] ?? ""] = call["visibility"];
                    }
                    user.ProfileVersion++;
                    var answer = Answer.Json(call.Bool("return_profile") ? user.Profile : new JObject());
                    answer.ETag = ETagOf(user);
                    return answer;
                }
            }
            if (s.Length == 4 && s[1] == "data")
            {
                var user = Resolve(call, s[2]);
                if (call.Method == "PUT")
                {
                    user.Data[s[3]] = call.Body;
                    return Answer.Json(new JObject());
                }
                return user.Data.TryGetValue(s[3], out string data) ? Answer.Text(data) : throw NotFound($"no data {s[3]}");
            }
            throw NotFound(call.Path(0));
        }

        /// <summary>The named top-level fields of a profile that are not private (all public ones for "*").</summary>
        static JObject PublicFields(User user, string[] fields)
        {
            var result = new JObject();
            foreach (var property in (user.Profile ?? new JObject()).Properties())
            {
                bool wanted = fields.Contains("*") || fields.Contains(property.Name);
                bool hidden = (string)user.Visibility[property.Name] == "private";
                if (wanted && !hidden)
                {
                    result[property.Name] = property.Value.DeepClone();
                }
            }
            return result;
        }

        // ---------------------------------------------------------------- leaderboards

        Answer Leaderboards(Call call)
        {
            // leaderboards ; leaderboards/{sort}/{name}[/me[/around]|/friends]
            var s = call.Segments;
            if (s.Length < 2 || s[1] != "leaderboards")
            {
                throw NotFound(call.Path(0));
            }
            if (s.Length == 2)
            {
                string sortFilter = call["sort"];
                var names = boards.Keys.Select(k => k.Split('/')).Where(k => sortFilter == null || k[0] == sortFilter)
                    .Skip(call.Int("offset", 0)).Take(call.Int("limit", 100))
                    .Select(k => new JObject { ["name"] = k[1], ["sort"] = k[0] });
                return Answer.Json(new JArray(names));
            }
            if (s.Length < 4 || (s[2] != "desc" && s[2] != "asc"))
            {
                throw NotFound(call.Path(0));
            }
            bool descending = s[2] == "desc";
            string key = $"{s[2]}/{s[3]}";
            if (!boards.TryGetValue(key, out var board))
            {
                board = new Dictionary<string, Score>();
                if (call.Method == "POST")
                {
                    boards[key] = board;
                }
            }
            var me = call.User;

            if (s.Length == 4 && call.Method == "POST")
            {
                long value = call.Long("score") ?? throw new HttpError(HttpStatusCode.BadRequest, "missing parameter score");
                board.TryGetValue(me.FedId, out Score current);
                bool better = current == null || (descending ? value > current.Value : value < current.Value);
                if (better)
                {
                    board[me.FedId] = new Score
                    {
                        FedId = me.FedId,
                        Value = value,
                        Name = call["display_name"] ?? me.DisplayName,
                        Country = me.CountryCode,
                        Custom = call["custom"] != null ? JObject.Parse(call["custom"]) : null,
                        Order = scoreOrder++,
                    };
                }
                return Answer.Json(new JObject { ["score"] = board[me.FedId].Value, ["improved"] = better });
            }

            List<Score> ranked = Ranked(board, descending);
            Func<Score, int> rankOf = score => ranked.IndexOf(score) + 1;
            var mine = ranked.FirstOrDefault(x => x.FedId == me.FedId);
            bool local = call.Bool("local");
            List<Score> list = local ? ranked.Where(x => x.Country == me.CountryCode).ToList() : ranked;

            if (s.Length == 5 && s[4] == "me")
            {
                return Answer.Json(mine != null ? Entry(mine, rankOf(mine)) : null);
            }
            IEnumerable<Score> chosen;
            if (s.Length == 6 && s[4] == "me" && s[5] == "around")
            {
                int limit = call.Int("limit", 21);
                int index = mine != null ? list.IndexOf(mine) : -1;
                int start = index < 0 ? 0 : Math.Max(0, Math.Min(index - limit / 2, list.Count - limit));
                chosen = list.Skip(start).Take(limit);
            }
            else if (s.Length == 5 && s[4] == "friends")
            {
                chosen = list.Where(x => x.FedId == me.FedId || me.Friends.Contains(x.FedId)).Take(call.Int("limit", 100));
            }
            else if (s.Length == 4)
            {
                chosen = list.Skip(call.Int("offset", 0)).Take(call.Int("limit", 100));
            }
            else
            {
                throw NotFound(call.Path(0));
            }
            return Answer.Json(new JObject
            {
                ["entries"] = new JArray(chosen.Select(x => Entry(x, rankOf(x)))),
                ["total"] = list.Count,
                ["me"] = mine != null ? Entry(mine, rankOf(mine)) : null,
            });
        }

        /// <summary>Best first; equal scores keep the order they were reached in.</summary>
        static List<Score> Ranked(Dictionary<string, Score> board, bool descending)
        {
            var ordered = descending ? board.Values.OrderByDescending(x => x.Value) : board.Values.OrderBy(x => x.Value);
            return ordered.ThenBy(x => x.Order).ToList();
        }

        JObject Entry(Score score, int rank)
        {
            var entry = new JObject
            {
                ["rank"] = rank,
                ["score"] = score.Value,
                ["name"] = score.Name,
                ["credential"] = score.FedId,
            };
            if (score.Custom != null)
            {
                entry["custom"] = score.Custom;
            }
            return entry;
        }

        // ---------------------------------------------------------------- social

        Answer Social(Call call)
        {
            var s = call.Segments;
            if (s.Length < 2)
            {
                throw NotFound(call.Path(0));
            }
            switch (s[1])
            {
                case "profiles": return SocialProfile(call);
                case "groups": return Groups(call);
                case "requests": return Requests(call);
                case "walls": return Walls(call);
                case "connections": return Connections(call);
            }
            throw NotFound(call.Path(0));
        }

        Answer SocialProfile(Call call)
        {
            var s = call.Segments;
            if (s.Length == 3 && s[2] == "me" && call.Method == "POST")
            {
                var me = call.User;
                me.Name = call["name"] ?? me.Name;
                me.Language = call["language"] ?? me.Language;
                me.Country = call["country"] ?? me.Country;
                me.StatusLine = call["status_line"] ?? me.StatusLine;
                return Answer.Json(SocialProfileOf(me));
            }
            if (s.Length == 3 && call.Method == "GET")
            {
                return Answer.Json(SocialProfileOf(Resolve(call, s[2])));
            }
            throw NotFound(call.Path(0));
        }

        JObject SocialProfileOf(User user) => new JObject
        {
            ["credential"] = user.FedId,
            ["name"] = user.DisplayName,
            ["language"] = user.Language,
            ["country"] = user.CountryCode,
            ["status_line"] = user.StatusLine,
            ["groups"] = new JArray(groups.Values.Where(g => g.Members.Contains(user.FedId)).Select(g => g.Id)),
        };

        JObject Connection(User user) => new JObject
        {
            ["credential"] = user.Credential,
            ["fed_id"] = user.FedId,
            ["name"] = user.DisplayName,
            ["online"] = false,
            ["status_line"] = user.StatusLine,
            ["credentials"] = new JArray(user.Credentials),
        };

        JObject Member(Group group, string fedId)
        {
            var user = usersByFedId[fedId];
            var member = Connection(user);
            member.Remove("credentials");
            if (group.MemberCustom.TryGetValue(fedId, out JObject custom))
            {
                foreach (var property in custom.Properties())
                {
                    member[property.Name] = property.Value.DeepClone();
                }
            }
            return member;
        }

        JObject GroupJson(Group group, bool withMembers = true)
        {
            var json = (JObject)group.Fields.DeepClone();
            json["id"] = group.Id;
            json["member_count"] = group.Members.Count;
            json["member_limit"] = group.MemberLimit;
            json["membership"] = group.Membership;
            var owner = group.Members.FirstOrDefault(group.Owners.Contains);
            json["owner"] = owner != null ? Member(group, owner) : null;
            json["owners"] = new JArray(group.Members.Where(group.Owners.Contains).Select(m => Member(group, m)));
            if (withMembers)
            {
                json["members"] = new JArray(group.Members.Select(m => Member(group, m)));
            }
            return json;
        }

        Group FindGroup(string id) => groups.TryGetValue(id, out Group group) ? group : throw NotFound($"no group {id}");

        static void RequireOwner(Call call, Group group)
        {
            if (!group.Owners.Contains(call.User.FedId))
            {
                throw new HttpError(HttpStatusCode.Forbidden, "only an owner may do this");
            }
        }

        void AddMember(Group group, User user)
        {
            if (group.Members.Contains(user.FedId))
            {
                return;
            }
            if (group.Members.Count >= group.MemberLimit)
            {
                throw new HttpError(HttpStatusCode.Forbidden, "the group is full");
            }
            group.Members.Add(user.FedId);
        }

        void RemoveMember(Group group, string fedId)
        {
            group.Members.Remove(fedId);
            group.Owners.Remove(fedId);
            group.MemberCustom.Remove(fedId);
            if (group.Members.Count == 0)
            {
                groups.Remove(group.Id);
            }
            else if (group.Owners.Count == 0)
            {
                // The longest-standing member takes over a group its last owner left.
                group.Owners.Add(group.Members[0]);
            }
        }

        /// <summary>Copies the group fields present in the call; "custom" adds its "_" fields.</summary>
        void SetGroupFields(Group group, Call call)
        {
            foreach (var name in new[] { "name", "category", "description", "membership", "type", "visibility", "avatar", "recommendation_filter" })
            {
                if (call[name] != null)
                {
                    group.Fields[name] = call[name];
                }
            }
            foreach (var name in new[] { "member_limit", "score", "matchmaking_score", "recommendation_score" })
            {
                long? value = call.Long(name);
                if (value != null)
                {
                    group.Fields[name] = value.Value;
                }
            }
            if (call["custom"] != null)
            {
                foreach (var property in JObject.Parse(call["custom"]).Properties().Where(p => p.Name.StartsWith("_")))
                {
                    group.Fields[property.Name] = property.Value;
                }
            }
        }

        Answer Groups(Call call)
        {
            // groups ; groups/config ; groups/{id}[/...]
            var s = call.Segments;
            var me = call.User;
            if (s.Length == 2 && call.Method == "POST")
            {
                string id = call["id"] ?? NewId("group");
                if (groups.ContainsKey(id))
                {
                    throw new HttpError(HttpStatusCode.Conflict, $"group {id} exists");
                }
                var group = new Group { Id = id };
                group.Fields["name"] = call.Required("name");
                group.Fields["category"] = "Clan";
                SetGroupFields(group, call);
                group.Members.Add(me.FedId);
                group.Owners.Add(me.FedId);
                groups[id] = group;
                return Answer.Json(GroupJson(group));
            }
            if (s.Length == 2 && call.Method == "GET")
            {
                return Answer.Json(new JArray(Search(call).Select(g => GroupJson(g, false))));
            }
            if (s.Length == 3 && s[2] == "config")
            {
                if (call.Method == "POST")
                {
                    groupConfig = JObject.Parse(call.Required("config"));
                }
                return Answer.Json(groupConfig);
            }
            var target = FindGroup(s[2]);
            string action = s.Length > 3 ? s[3] : null;
            if (action == null && call.Method == "GET")
            {
                return Answer.Json(GroupJson(target));
            }
            if (action == "update" && call.Method == "POST")
            {
                RequireOwner(call, target);
                SetGroupFields(target, call);
                foreach (var owner in (call["add_owners"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    var user = FindUser(owner);
                    if (user == null || !target.Members.Contains(user.FedId))
                    {
                        throw new HttpError(HttpStatusCode.BadRequest, $"{owner} is not a member");
                    }
                    target.Owners.Add(user.FedId);
                }
                foreach (var owner in (call["remove_owners"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    var user = FindUser(owner);
                    if (user != null)
                    {
                        target.Owners.Remove(user.FedId);
                    }
                }
                return Answer.Json(GroupJson(target));
            }
            if (action == "delete" && call.Method == "POST")
            {
                RequireOwner(call, target);
                groups.Remove(target.Id);
                return Answer.Json(new JObject());
            }
            if (action == "join" && call.Method == "POST")
            {
                if (target.Membership == "closed")
                {
                    throw new HttpError(HttpStatusCode.Forbidden, "the group takes no new members");
                }
                if (target.Membership != "open" && !target.Members.Contains(me.FedId))
                {
                    var pending = requests.Values.FirstOrDefault(r => r.Status == "pending" && r.GroupId == target.Id && r.RequesterFedId == me.FedId)
                        ?? new PendingRequest { Id = NewId("request"), Type = "membership_approval", RequesterFedId = me.FedId, GroupId = target.Id };
                    requests[pending.Id] = pending;
                    return Answer.Json(RequestJson(pending), HttpStatusCode.Accepted);
                }
                AddMember(target, me);
                return Answer.Json(GroupJson(target));
            }
            if (action == "leave" && call.Method == "POST")
            {
                if (!target.Members.Contains(me.FedId))
                {
                    throw NotFound("not a member");
                }
                RemoveMember(target, me.FedId);
                return Answer.Json(GroupJson(target));
            }
            if (action == "members")
            {
                return GroupMembers(call, target);
            }
            if (action == "fields" && s.Length >= 5)
            {
                return GroupField(call, target, s[4], s.Length > 5 ? s[5] : null);
            }
            throw NotFound(call.Path(0));
        }

        IEnumerable<Group> Search(Call call)
        {
            IEnumerable<Group> found = groups.Values.Where(g => (string)g.Fields["visibility"] != "private");
            string category = call["category"];
            if (category != null)
            {
                found = found.Where(g => (string)g.Fields["category"] == category);
            }
            string keywords = call["keywords"];
            if (!string.IsNullOrWhiteSpace(keywords))
            {
                var words = keywords.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                found = found.Where(g => words.All(w => ((string)g.Fields["name"] ?? "").Contains(w, StringComparison.OrdinalIgnoreCase)
                    || ((string)g.Fields["description"] ?? "").Contains(w, StringComparison.OrdinalIgnoreCase)));
            }
            long? mm = call.Long("matchmaking_score");
            if (mm != null)
            {
                found = found.OrderBy(g => Math.Abs(((long?)g.Fields["matchmaking_score"] ?? 0) - mm.Value));
            }
            if (call["recommendation_filter"] != null)
            {
                long rec = call.Long("recommendation_score") ?? 0;
                found = found.Where(g => ((string)g.Fields["recommendation_filter"] ?? "") == call["recommendation_filter"])
                    .OrderBy(g => Math.Abs(((long?)g.Fields["recommendation_score"] ?? 0) - rec));
            }
            if (call.Bool("random"))
            {
                found = found.OrderBy(_ => Guid.NewGuid());
            }
            return found.Skip(call.Int("offset", 0)).Take(call.Int("limit", 100)).ToList();
        }

        Answer GroupMembers(Call call, Group group)
        {
            // groups/{id}/members[/{credential}[/delete|/fields]]
            var s = call.Segments;
            if (s.Length == 4 && call.Method == "GET")
            {
                var ids = call.Bool("owners") ? group.Members.Where(group.Owners.Contains) : group.Members;
                return Answer.Json(new JArray(ids.Take(call.Int("limit", 100)).Select(m => Member(group, m))));
            }
            if (s.Length == 4 && call.Method == "POST")
            {
                RequireOwner(call, group);
                AddMember(group, FindUser(call.Required("credential")) ?? throw NotFound("no such user"));
                return Answer.Json(new JObject { ["group"] = GroupJson(group) });
            }
            var user = Resolve(call, s[4]);
            if (!group.Members.Contains(user.FedId))
            {
                throw NotFound($"{s[4]} is not a member of {group.Id}");
            }
            if (s.Length == 5 && call.Method == "GET")
            {
                return Answer.Json(Member(group, user.FedId));
            }
            if (s.Length == 6 && s[5] == "delete" && call.Method == "POST")
            {
                if (user != call.User)
                {
                    RequireOwner(call, group);
                }
                RemoveMember(group, user.FedId);
                return Answer.Json(GroupJson(group));
            }
            if (s.Length == 6 && s[5] == "fields" && call.Method == "POST")
            {
                if (user != call.User)
                {
                    RequireOwner(call, group);
                }
                if (!group.MemberCustom.TryGetValue(user.FedId, out JObject custom))
                {
                    custom = group.MemberCustom[user.FedId] = new JObject();
                }
                foreach (var property in JObject.Parse(call.Required("custom")).Properties().Where(p => p.Name.StartsWith("_")))
                {
                    custom[property.Name] = property.Value;
                }
                return Answer.Json(Member(group, user.FedId));
            }
            throw NotFound(call.Path(0));
        }

        Answer GroupField(Call call, Group group, string field, string operation)
        {
            if (operation == null && call.Method == "GET")
            {
                return Answer.Json(group.Fields[field] ?? throw NotFound($"no field {field}"));
            }
            if (call.Method != "POST" || !group.Members.Contains(call.User.FedId))
            {
                throw new HttpError(HttpStatusCode.Forbidden, "only members may change group fields");
            }
            if (operation == null)
            {
                group.Fields[field] = JToken.Parse(call.Required("value"));
            }
            else if (operation == "increment" || operation == "decrement")
            {
                long by = call.Long("by") ?? 1;
                long current = (long?)group.Fields[field] ?? 0;
                group.Fields[field] = operation == "increment" ? current + by : current - by;
            }
            else
            {
                throw NotFound(call.Path(0));
            }
            return Answer.Json(GroupJson(group));
        }

        JObject RequestJson(PendingRequest request)
        {
            var json = new JObject
            {
                ["id"] = request.Id,
                ["type"] = request.Type,
                ["status"] = request.Status,
                ["requester"] = Connection(usersByFedId[request.RequesterFedId]),
                ["created"] = request.Created,
            };
            if (request.GroupId != null && groups.TryGetValue(request.GroupId, out Group group))
            {
                json["group"] = GroupJson(group);
            }
            return json;
        }

        /// <summary>True when the user answers the request: the target, or an owner of its group.</summary>
        bool Answers(PendingRequest request, User user)
            => request.TargetFedId == user.FedId || (request.GroupId != null && groups.TryGetValue(request.GroupId, out Group g) && g.Owners.Contains(user.FedId));

        Answer Requests(Call call)
        {
            // requests ; requests/sent ; requests/{id}/cancel|accept|reject
            var s = call.Segments;
            var me = call.User;
            string type = call["type"];
            if (s.Length == 2 || (s.Length == 3 && s[2] == "sent"))
            {
                bool sent = s.Length == 3;
                string status = call["status"] ?? "pending";
                var list = requests.Values
                    .Where(r => r.Status == status && (type == null || r.Type == type))
                    .Where(r => sent ? r.RequesterFedId == me.FedId : Answers(r, me))
                    .Skip(call.Int("offset", 0)).Take(call.Int("limit", 100));
                return Answer.Json(new JArray(list.Select(RequestJson)));
            }
            if (s.Length == 4 && call.Method == "POST")
            {
                if (!requests.TryGetValue(s[2], out PendingRequest request) || request.Status != "pending")
                {
                    throw NotFound($"no pending request {s[2]}");
                }
                switch (s[3])
                {
                    case "cancel":
                        if (request.RequesterFedId != me.FedId)
                        {
                            throw new HttpError(HttpStatusCode.Forbidden, "not your request");
                        }
                        request.Status = "cancelled";
                        return Answer.Json(RequestJson(request));
                    case "accept":
                    case "reject":
                        if (!Answers(request, me))
                        {
                            throw new HttpError(HttpStatusCode.Forbidden, "not yours to answer");
                        }
                        request.Status = s[3] == "accept" ? "accepted" : "rejected";
                        if (s[3] == "accept")
                        {
                            var requester = usersByFedId[request.RequesterFedId];
                            if (request.GroupId != null)
                            {
                                AddMember(FindGroup(request.GroupId), requester);
                            }
                            else
                            {
                                requester.Friends.Add(me.FedId);
                                me.Friends.Add(requester.FedId);
                            }
                        }
                        return Answer.Json(RequestJson(request));
                }
            }
            throw NotFound(call.Path(0));
        }

        Answer Connections(Call call)
        {
            // connections/{type}[/{credential}/delete]
            var s = call.Segments;
            var me = call.User;
            if (s.Length == 3 && call.Method == "GET")
            {
                var friends = me.Friends.Select(f => usersByFedId[f]).Take(call.Int("limit", 100));
                return Answer.Json(new JArray(friends.Select(Connection)));
            }
            if (s.Length == 3 && call.Method == "POST")
            {
                var target = FindUser(call.Required("credential")) ?? throw NotFound("no such user");
                if (call["require_approval"] == "false")
                {
                    me.Friends.Add(target.FedId);
                    target.Friends.Add(me.FedId);
                    return Answer.Json(new JArray());
                }
                var request = new PendingRequest { Id = NewId("request"), Type = s[2], RequesterFedId = me.FedId, TargetFedId = target.FedId };
                requests[request.Id] = request;
                return Answer.Json(RequestJson(request));
            }
            if (s.Length == 5 && s[4] == "delete" && call.Method == "POST")
            {
                var target = Resolve(call, s[3]);
                me.Friends.Remove(target.FedId);
                target.Friends.Remove(me.FedId);
                return Answer.Json(new JObject());
            }
            throw NotFound(call.Path(0));
        }

        Answer Walls(Call call)
        {
            // walls/{users|groups}/{id}
            var s = call.Segments;
            if (s.Length != 4)
            {
                throw NotFound(call.Path(0));
            }
            string key = $"{s[2]}/{s[3]}";
            if (!walls.TryGetValue(key, out var posts))
            {
                posts = walls[key] = new List<JObject>();
            }
            if (call.Method == "POST")
            {
                var me = call.User;
                var post = new JObject
                {
                    ["id"] = NewId("post"),
                    ["message"] = call.Required("message"),
                    ["language"] = call["language"],
                    ["activity_type"] = call["activity_type"],
                    ["sender"] = new JObject { ["credential"] = me.FedId, ["nickname"] = me.DisplayName },
                    ["created"] = DateTimeOffset.UtcNow,
                };
                posts.Add(post);
                return Answer.Json(post);
            }
            IEnumerable<JObject> ordered = call["sort"] == "oldest" ? posts : Enumerable.Reverse(posts);
            if (call["language"] != null)
            {
                ordered = ordered.Where(p => (string)p["language"] == call["language"]);
            }
            return Answer.Json(new JArray(ordered.Take(call.Int("limit", 50))));
        }

        // ---------------------------------------------------------------- profanity, CRM

        Answer Profanity(Call call)
        {
            var s = call.Segments;
            string path = call.Path(1);
            if (path == "words" && call.Method == "GET")
            {
                return Answer.Json(new JObject
                {
                    ["bad"] = JObject.FromObject(badWords.ToDictionary(p => p.Key, p => p.Value.OrderBy(w => w).ToArray())),
                    ["good"] = JObject.FromObject(goodWords.ToDictionary(p => p.Key, p => p.Value.OrderBy(w => w).ToArray())),
                });
            }
            if (path == "words" && call.Method == "POST")
            {
                var lists = call.Bool("bad") ? badWords : goodWords;
                string language = call.Required("language");
                if (!lists.TryGetValue(language, out var words))
                {
                    words = lists[language] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }
                words.Add(call.Required("word"));
                return Answer.Json(new JObject());
            }
            if (path == "words/delete" && call.Method == "POST")
            {
                string language = call.Required("language");
                string word = call.Required("word");
                bool removed = (badWords.TryGetValue(language, out var bad) && bad.Remove(word)) | (goodWords.TryGetValue(language, out var good) && good.Remove(word));
                return removed ? Answer.Json(new JObject()) : throw NotFound($"no word {word}");
            }
            if (path == "filter" && call.Method == "POST")
            {
                string language = call.Required("language");
                string message = call.Required("message");
                badWords.TryGetValue(language, out var bad);
                goodWords.TryGetValue(language, out var good);
                var found = new List<string>();
                var text = new StringBuilder();
                // Word by word: a bad word that is not also listed as good becomes asterisks.
                foreach (var token in System.Text.RegularExpressions.Regex.Split(message, @"(\W+)"))
                {
                    bool isBad = token.Length > 0 && bad != null && bad.Contains(token) && !(good != null && good.Contains(token));
                    if (isBad)
                    {
                        found.Add(token);
                    }
                    text.Append(isBad ? new string('*', token.Length) : token);
                }
                return Answer.Json(new JObject { ["message"] = text.ToString(), ["has_profanity"] = found.Count > 0, ["words"] = new JArray(found) });
            }
            throw NotFound(call.Path(0));
        }

        Answer Crm(Call call)
        {
            // crm/config/{credential}?selector=
            var s = call.Segments;
            if (s.Length == 3 && s[1] == "config" && call.Method == "GET")
            {
                var user = Resolve(call, s[2]);
                if (user.Profile == null)
                {
                    throw NotFound($"{user.FedId} needs a profile");
                }
                return Answer.Json(CrmConfig);
            }
            throw NotFound(call.Path(0));
        }

        // ---------------------------------------------------------------- marketing site

        readonly List<JObject> hits = new List<JObject>();

        /// <summary>
        /// Tracking hits: the launch page (redir/iphoneloading.php, a resume when "resume" is set)
        /// and the redirect page of links (redir/). Each hit is kept; the answer tells what was
        /// counted: the kind, the game, the offline launches and resumes it reports, and how many
        /// hits of that kind came from that device.
        /// </summary>
        Answer MarketingSite(Call call)
        {
            string path = call.Path(1);
            string kind;
            if (path == "redir/iphoneloading.php")
            {
                kind = call["resume"] == "1" ? "resume" : "launch";
            }
            else if (path == "redir" || path == "redir/")
            {
                kind = call["t"] ?? call["ctg"] ?? "link";
            }
            else
            {
                throw NotFound(call.Path(0));
            }
            var hit = new JObject { ["kind"] = kind, ["game"] = call["game"], ["udid"] = call["udid"] };
            hits.Add(hit);
            string offline = call["offline"] ?? "";
            return Answer.Json(new JObject
            {
                ["kind"] = kind,
                ["game"] = call["game"],
                ["offline_launches"] = offline.Split('#', StringSplitOptions.RemoveEmptyEntries).Count(x => !x.EndsWith("F")),
                ["offline_resumes"] = offline.Split('#', StringSplitOptions.RemoveEmptyEntries).Count(x => x.EndsWith("F")),
                ["count"] = hits.Count(x => (string)x["kind"] == kind && (string)x["udid"] == call["udid"]),
            });
        }

        // ---------------------------------------------------------------- matchmaker

        JObject RoomJson(Room room)
        {
            string ip = null;
            int port = 0;
            if (GameServer != null)
            {
                int colon = GameServer.LastIndexOf(':');
                ip = GameServer.Substring(0, colon);
                port = int.Parse(GameServer.Substring(colon + 1), CultureInfo.InvariantCulture);
            }
            return new JObject
            {
                ["id"] = room.Id,
                ["name"] = $"{room.ServerType}-{room.Id}",
                ["server_type"] = room.ServerType,
                ["ip"] = ip,
                ["port"] = port,
                ["game_started"] = room.GameStarted,
                ["users"] = new JArray(room.Users),
                ["properties"] = room.Properties,
            };
        }

        static bool Matches(Room room, JObject filters)
        {
            return filters == null || filters.Properties().All(f => JToken.DeepEquals(room.Properties[f.Name], f.Value));
        }

        /// <summary>Puts the user in the first open room that fits, or in a new one; a full room starts its game.</summary>
        Room Place(string serverType, JObject user, JObject filters, int size)
        {
            string credential = (string)user["credential"];
            var room = rooms.FirstOrDefault(r => r.ServerType == serverType && r.Users.Any(u => (string)u["credential"] == credential))
                ?? rooms.FirstOrDefault(r => r.ServerType == serverType && !r.GameStarted && r.Users.Count < size && Matches(r, filters));
            if (room == null)
            {
                room = new Room { Id = NewId("room"), ServerType = serverType, Properties = filters != null ? (JObject)filters.DeepClone() : new JObject() };
                rooms.Add(room);
            }
            if (!room.Users.Any(u => (string)u["credential"] == credential))
            {
                room.Users.Add(user);
            }
            if (room.Users.Count >= size)
            {
                room.GameStarted = true;
            }
            return room;
        }

        Answer Matchmaker(Call call)
        {
            string path = call.Path(1);
            var me = call.User;
            if (path == "rooms/quicklaunch" && call.Method == "POST")
            {
                var user = new JObject { ["credential"] = me.FedId };
                return Answer.Json(RoomJson(Place(call.Required("server_type"), user, null, RoomSize)));
            }
            if (path == "rooms/automatch" && call.Method == "POST")
            {
                var user = call["user"] != null ? JObject.Parse(call["user"]) : new JObject();
                user["credential"] = me.FedId;
                var filters = call["filters"] != null ? JObject.Parse(call["filters"]) : null;
                return Answer.Json(RoomJson(Place(call.Required("server_type"), user, filters, call.Int("fill", RoomSize))));
            }
            if (path == "rooms" && call.Method == "GET")
            {
                var filters = call["filters"] != null ? JObject.Parse(call["filters"]) : null;
                string serverType = call["server_type"];
                var found = rooms.Where(r => (serverType == null || r.ServerType == serverType) && Matches(r, filters)).Take(call.Int("limit", 100));
                return Answer.Json(new JArray(found.Select(RoomJson)));
            }
            throw NotFound(call.Path(0));
        }
    }
}
