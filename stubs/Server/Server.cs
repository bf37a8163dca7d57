// Stand-in for the product's servers (discovery, the view server API /3.0/{session}/..., the sync storage
// /api/1.1/ and /ano/2.0/, the data-events server /ude/1.0/ and the XMPP events channel). It listens on
// 127.0.0.1 only. Catalogue replies are built from data.json, everything the client sends (sessions,
// wishlists, wishes, favourites, pins, blacklists, sync records) is kept in memory. Objects the client
// casts carry "$type" with the client's type name (written as text: this program does not reference the client).
// This file holds the server itself (HTTP, XMPP, sessions, accounts, sync storage); the view server's other
// parts are in Broadcast.cs (radio, podcasts, TV, dashboard), Catalogue.cs (music catalogue and track search),
// Lists.cs (favourites and wishlists) and Messaging.cs (the messaging server, the survey page, images).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    public partial class StandInServer : IDisposable
    {
        private class Fail : Exception
        {
            public readonly int Status, ErrorNo;
            public readonly string Action;
            public Fail(int status, int errorNo, string description, string action = null) : base(description) { Status = status; ErrorNo = errorNo; Action = action; }
        }

        private class Req
        {
            public string Method, Path, Session;
            public Match M;
            public System.Collections.Specialized.NameValueCollection Query;
            public JObject Body;
            public string this[string key] { get { return Query[key] ?? (string)Body?[key]; } }
        }

        /// <summary>A reply that is not JSON (images, pages).</summary>
        private class Content
        {
            public string Type;
            public byte[] Bytes;
        }

        private readonly HttpListener http = new HttpListener();
        private readonly TcpListener xmpp;
        private readonly JObject data;
        private readonly object sync = new object();
        private readonly List<Tuple<string, string, Func<Req, JToken>>> routes = new List<Tuple<string, string, Func<Req, JToken>>>();
        private readonly Dictionary<string, JObject> sessions = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> accounts = new Dictionary<string, string>(), captchas = new Dictionary<string, string>();
        private readonly Dictionary<string, HashSet<string>> marks = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, Dictionary<string, JObject>> storage = new Dictionary<string, Dictionary<string, JObject>>();
        private readonly Dictionary<string, StreamWriter> xmppClients = new Dictionary<string, StreamWriter>();
        private readonly Dictionary<string, int> sequence = new Dictionary<string, int>();
        /// <summary>Last revision handed out per living resource (radio, suggestion, tvtab, dashboard, ...).</summary>
        private readonly Dictionary<string, int> revisions = new Dictionary<string, int>();
        private int nextId = 1000;
        /// <summary>Events of the request being handled: sent after its reply.</summary>
        [ThreadStatic] private static List<Action> deferred;

        public int Port { get; private set; }
        public int XmppPort { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
        /// <summary>Every request line and body received, for a look at what the client sent.</summary>
        public readonly List<string> Log = new List<string>();

        /// <summary>Starts listening; port 0 picks a free port for HTTP (XMPP always takes a free one unless given).</summary>
        public static StandInServer Start(int port = 0, int xmppPort = 0, string dataFile = null)
        {
            return new StandInServer(port, xmppPort, dataFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
        }

        private StandInServer(int port, int xmppPort, string dataFile)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            Port = port > 0 ? port : FreePort();
            http.Prefixes.Add(BaseUrl);
            http.Start();
            xmpp = new TcpListener(IPAddress.Loopback, xmppPort);
            xmpp.Start();
            XmppPort = ((IPEndPoint)xmpp.LocalEndpoint).Port;
            Routes();
            new Thread(HttpLoop) { IsBackground = true }.Start();
            new Thread(XmppLoop) { IsBackground = true }.Start();
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        public void Dispose()
        {
            http.Close();
            xmpp.Stop();
        }

        private void On(string method, string pattern, Func<Req, JToken> handler)
        {
            routes.Add(Tuple.Create(method, "^" + pattern + "$", handler));
        }

        private void Routes()
        {
            // discovery and session
            On("POST", "discovery/", r => new JObject { ["server"] = new JArray(BaseUrl.TrimEnd('/')) });
            On("POST", "session/new", NewSession);
            On("POST", "session/(update|setcapability)", r => { sessions[r.Session].Merge(r.Body); return new JObject { ["status"] = "ok" }; });
            On("POST", "session/delete", r => { sessions.Remove(r.Session); return new JObject { ["status"] = "ok" }; });
            On("GET", "session/ping", r => { Push(r.Session, "jData.events.SessionPong", new JObject { ["functionality"] = "session", ["time"] = r["time"] }); return new JObject { ["status"] = "ok" }; });
            On("GET", "session/reportpingstats", r => new JObject { ["pingtime"] = r["pingtime"], ["pongtime"] = r["pongtime"] });
            // user
            // the captcha image shows its number: that is the solution
            On("GET", "user/captcha", r => { captchas["c" + ++nextId] = nextId.ToString(); return new JObject { ["captcha_challenge"] = "c" + nextId, ["captcha_url"] = BaseUrl + "static/captcha/" + nextId + ".png" }; });
            On("POST", "user/register", r =>
            {
                // error numbers 1-11 in the client's order (ExceptionToServerMesageConverter.ServerErrorMessage)
                var fields = new[] { "username", "password", "email", "captcha_challenge", "captcha_solution" };
                for (int i = 0; i < fields.Length; i++) if (string.IsNullOrEmpty(r[fields[i]])) throw new Fail(400, i + 1, fields[i] + " missing");
                if (accounts.ContainsKey(r["username"])) throw new Fail(400, 6, "username already exists");
                if (r["username"].IndexOfAny(":/\\".ToCharArray()) >= 0) throw new Fail(400, 7, "username not valid");
                if (!r["email"].Contains("@")) throw new Fail(400, 9, "email not valid");
                string solution;
                if (!captchas.TryGetValue(r["captcha_challenge"], out solution) || solution != r["captcha_solution"]) throw new Fail(400, 11, "captcha solution not valid");
                captchas.Remove(r["captcha_challenge"]);
                accounts[r["username"]] = r["password"];
                return new JObject { ["username"] = r["username"] };
            });
            // Facebook sign-in is not rebuilt: every access token is unknown here (401, not errorno 16 = expired)
            On("POST", "user/facebook/update", r => { throw new Fail(401, 7, "unknown access token"); });
            On("POST", "user/facebook/disconnect", r => { throw new Fail(400, 6, "no Facebook account is connected"); });
            BroadcastRoutes();
            CatalogueRoutes();
            ListRoutes();
        }

        private JToken NewSession(Req r)
        {
            if (string.IsNullOrEmpty(r["user_uuid"]) && string.IsNullOrEmpty(r["machine_uuid"]))
                throw new Fail(400, 11, "neither user_uuid nor machine_uuid is set");
            if (string.IsNullOrEmpty(r["username"]))
                throw new Fail(401, 7, "username missing");
            // a named account (not the anonymous one, named after user_uuid) must be registered
            string password;
            if (r["username"] != r["user_uuid"] && (!accounts.TryGetValue(r["username"], out password) || password != r["password"]))
                throw new Fail(401, 7, "wrong username or password");
            var sid = Guid.NewGuid().ToString("N");
            sessions[sid] = (JObject)r.Body.DeepClone();
            return new JObject { ["session_id"] = sid, ["server_version"] = "standin-1", ["authtoken"] = "", ["timeout"] = 60, ["jid"] = sid + "@127.0.0.1/client" };
        }

        /// <summary>The user a session belongs to: its account name, else its user uuid.</summary>
        private string User(string sid)
        {
            JObject s;
            if (sid == null || !sessions.TryGetValue(sid, out s)) return null;
            return string.IsNullOrEmpty((string)s["username"]) ? (string)s["user_uuid"] : (string)s["username"];
        }

        private static readonly string[] NameFields = { "name", "podcastName", "programName", "channelName", "artist", "albumArtist", "title", "album", "compilation", "genre", "author", "text" };

        private static IEnumerable<JToken> Tree(JToken token)
        {
            return token is JContainer ? ((JContainer)token).DescendantsAndSelf() : new[] { token };
        }

        /// <summary>True when one of the item's names holds the text (no text: every item).</summary>
        private static bool Matches(JToken item, string text)
        {
            return string.IsNullOrEmpty(text) || Tree(item).OfType<JProperty>()
                .Any(p => NameFields.Contains(p.Name) && p.Value.Type == JTokenType.String && ((string)p.Value).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>The item's own uid (a station's stream, a podcast, a programme, an episode, a track, ...).</summary>
        private static string Uid(JToken i)
        {
            return (string)(i["stream"]?["streamUID"] ?? i["podcast"]?["podcastUID"] ?? i["program"]?["programUID"] ?? i["episodeUID"] ?? i["trackUID"]
                ?? i["albumUID"] ?? i["compilationUID"] ?? i["artistUID"] ?? i["genreUID"] ?? i["countryUID"]);
        }

        /// <summary>Copies of the set's items whose names hold the text, with the user's marks.</summary>
        private JArray Items(string set, string text)
        {
            return new JArray(((JArray)data[set] ?? new JArray()).Where(i => Matches(i, text)).Select(Copy));
        }

        /// <summary>A copy of the set's item with that uid exactly, with the user's marks, or null.</summary>
        private JObject Find(string set, string uid)
        {
            var item = ((JArray)data[set] ?? new JArray()).FirstOrDefault(i => Uid(i) == uid);
            return item == null ? null : Copy(item);
        }

        /// <summary>A copy of the item with the user's marks (favourite, subscribed, blacklisted); a station with the track it played last.</summary>
        private JObject Copy(JToken i)
        {
            var c = (JObject)i.DeepClone();
            c["isFavorite"] = Marked("/favor", (string)i["itemID"]) ? 1 : 0;
            if (c["podcast"] != null) c["isSubscribed"] = Marked("/subscribe", (string)i["itemID"]) ? 1 : 0;
            if (c["stream"] != null)
            {
                c["stream"]["isBlacklisted"] = Marked("/blacklist", (string)i["itemID"]) ? 1 : 0;
                var last = History(Uid(c)).LastOrDefault();
                if (last != null) c["currentlyPlaying"] = new JObject { ["artist"] = last["artist"], ["title"] = last["title"], ["artistUID"] = last["artistUID"] };
            }
            return c;
        }

        /// <summary>The covers and thumbnails of a reply that are on this server ("/static/...") as absolute addresses.</summary>
        private void AbsoluteImages(JToken reply)
        {
            foreach (var image in Tree(reply).OfType<JProperty>().Where(p => (p.Name == "coverUrl" || p.Name == "thumbnailUrl") && p.Value.Type == JTokenType.String && ((string)p.Value).StartsWith("/")).ToList())
                image.Value = BaseUrl + ((string)image.Value).Substring(1);
        }

        private bool Marked(string kind, string id)
        {
            return marks.Any(k => k.Key.EndsWith(kind) && k.Value.Contains(id));
        }

        private static JObject ResultSet(string type, JArray items)
        {
            return new JObject { ["$type"] = type, ["data"] = items };
        }

        /// <summary>The next revision of a living resource: every reply of it carries a larger one.</summary>
        private int Revise(string resource)
        {
            int n;
            revisions.TryGetValue(resource ?? "", out n);
            return revisions[resource ?? ""] = n + 1;
        }

        /// <summary>A list reply of the resource, served under basePath (the client navigates its items under it).</summary>
        private JObject View(string type, string resource, string basePath, JArray items)
        {
            return new JObject { ["$type"] = type, ["resource"] = resource, ["basePath"] = basePath, ["revision"] = Revise(resource), ["isPinned"] = 0, ["data"] = items, ["breadcrumbs"] = new JArray() };
        }

        private JObject Mark(string key, bool remove, params string[] ids)
        {
            HashSet<string> set;
            if (!marks.TryGetValue(key, out set)) marks[key] = set = new HashSet<string>();
            foreach (var id in ids.Where(i => i != ""))
            {
                if (remove) set.Remove(id); else set.Add(id);
            }
            return new JObject { ["resource"] = key, ["items"] = string.Join(",", set) };
        }

        private static JToken NotFound(Req r)
        {
            throw new Fail(404, 2, "not found: " + r.Path);
        }

        // sync storage (Weave-like): {base}{user}/storage/{collection}/[id]
        private JToken Storage(Req r, string user, string collection, string id, string body)
        {
            Dictionary<string, JObject> coll;
            var key = user + "/" + collection;
            if (!storage.TryGetValue(key, out coll)) storage[key] = coll = new Dictionary<string, JObject>();
            var now = Math.Round((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds, 2);
            switch (r.Method)
            {
                case "GET":
                    double newer = double.Parse(r.Query["newer"] ?? "0", System.Globalization.CultureInfo.InvariantCulture);
                    IEnumerable<JObject> items = coll.Values.Where(w => (double)w["modified"] > newer);
                    items = r.Query["sort"] == "newest" ? items.OrderByDescending(w => (double)w["modified"]).Take(int.Parse(r.Query["limit"] ?? "100")) : items.OrderBy(w => (int?)w["sortindex"] ?? 0);
                    return new JArray(items);
                case "DELETE":
                    coll.Clear();
                    return true;
                default:
                    var wbos = body.TrimStart().StartsWith("[") ? JArray.Parse(body).Cast<JObject>().ToList() : new List<JObject> { JObject.Parse(body) };
                    foreach (var w in wbos)
                    {
                        w["id"] = (string)w["id"] ?? id;
                        w["modified"] = now;
                        coll[(string)w["id"]] = w;
                    }
                    return new JObject { ["modified"] = now.ToString(System.Globalization.CultureInfo.InvariantCulture), ["success"] = new JArray(wbos.Select(w => w["id"])), ["failed"] = new JObject() };
            }
        }

        private void HttpLoop()
        {
            while (http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = http.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            object reply;
            deferred = new List<Action>();
            try
            {
                var input = ctx.Request.InputStream;
                if (ctx.Request.Headers["Content-Encoding"] == "gzip") input = new GZipStream(input, CompressionMode.Decompress);
                string body = new StreamReader(input, Encoding.UTF8).ReadToEnd();
                lock (sync)
                {
                    lock (Log) Log.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + body);
                    reply = Dispatch(ctx.Request, body);
                }
            }
            catch (Fail f)
            {
                status = f.Status;
                reply = new JObject { ["type"] = "custom", ["errorno"] = f.ErrorNo, ["description"] = f.Message, ["erroraction"] = f.Action };
            }
            catch (Exception e)
            {
                status = 400;
                reply = new JObject { ["type"] = "custom", ["errorno"] = -1, ["description"] = e.Message };
            }
            if (reply is JToken)
                AbsoluteImages((JToken)reply);
            var content = reply as Content ?? new Content { Type = "application/json", Bytes = Encoding.UTF8.GetBytes(((JToken)reply).ToString(Formatting.None)) };
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = content.Type;
                ctx.Response.ContentLength64 = content.Bytes.Length;
                ctx.Response.OutputStream.Write(content.Bytes, 0, content.Bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException || e is IOException || e is InvalidOperationException)
            {
                // Mono's listener answers a POST without a body itself (411) and disposes the response.
            }
            var events = deferred;
            deferred = null;
            lock (sync)
            {
                if (status == 200) events.ForEach(send => send());
            }
        }

        private object Dispatch(HttpListenerRequest request, string body)
        {
            var path = request.Url.AbsolutePath;
            var r = new Req { Method = request.HttpMethod, Query = request.QueryString };
            r.Body = body.TrimStart().StartsWith("{") ? JObject.Parse(body) : new JObject();
            Match m;
            if ((m = Regex.Match(path, "^/(api/1\\.1|ano/2\\.0)/([^/]+)/storage/([^/]+)/(.*)$")).Success)
                return Storage(r, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value, body);
            if ((m = Regex.Match(path, "^/ude/[^/]+/(new_session/)?(.*)$")).Success)
                return new JObject { ["status"] = "ok", ["session_id"] = m.Groups[1].Success ? "ude" + ++nextId : null };
            var other = Messaging(r, path);
            if (other != null)
                return other;
            if (!(m = Regex.Match(path, "^/3\\.0/(discovery/|session/new)$")).Success)
            {
                m = Regex.Match(path, "^/3\\.0/([^/]+)/(.*)$");
                if (!m.Success || !sessions.ContainsKey(m.Groups[1].Value)) throw new Fail(401, 7, "unknown session", "rediscovery");
                r.Session = m.Groups[1].Value;
                path = m.Groups[2].Value;
            }
            else
            {
                path = m.Groups[1].Value;
            }
            r.Path = Uri.UnescapeDataString(path);
            foreach (var route in routes.Where(t => t.Item1 == r.Method))
            {
                r.M = Regex.Match(r.Path, route.Item2);
                if (r.M.Success) return route.Item3(r);
            }
            throw new Fail(404, -1, "unsupported operation: " + r.Method + " " + r.Path);
        }

        // XMPP events channel, in the dialect documented at the top of stubs/Jabber.cs
        private void XmppLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = xmpp.AcceptTcpClient(); } catch (Exception) { return; }
                new Thread(() => XmppSession(client)) { IsBackground = true }.Start();
            }
        }

        private void XmppSession(TcpClient client)
        {
            string sid = null;
            try
            {
                var stream = client.GetStream();
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                var reader = new StreamReader(stream, Encoding.UTF8);
                var buffer = new StringBuilder();
                var chars = new char[4096];
                int n;
                while ((n = reader.Read(chars, 0, chars.Length)) > 0)
                {
                    buffer.Append(chars, 0, n);
                    var text = buffer.ToString();
                    if (text.Contains("<stream:stream") && !text.Contains("</stream:stream>") && sid == null && !text.Contains("<auth"))
                    {
                        writer.Write("<stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' from='127.0.0.1' id='s1' version='1.0'>");
                        buffer.Clear();
                        continue;
                    }
                    var auth = Regex.Match(text, "<auth[^>]*username=[\"']([^\"']*)[\"'][^>]*>([^<]*)</auth>");
                    if (auth.Success && sid == null)
                    {
                        string password = SecurityElement.FromString("<p>" + auth.Groups[2].Value + "</p>").Text;
                        lock (sync)
                        {
                            if (auth.Groups[1].Value == password && sessions.ContainsKey(password))
                            {
                                sid = password;
                                xmppClients[sid] = writer;
                            }
                        }
                        writer.Write(sid != null ? "<success/>" : "<failure/>");
                        buffer.Clear();
                    }
                    else if (text.Contains("</stream:stream>"))
                    {
                        break;
                    }
                    else if (text.Contains("</presence>") || text.Trim().Length == 0)
                    {
                        buffer.Clear();
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (sync)
            {
                if (sid != null) xmppClients.Remove(sid);
            }
            client.Close();
        }

        /// <summary>Sends one event batch to the session's XMPP connection, if it has one (after the reply of the request being handled).</summary>
        private void Push(string sid, string type, JObject ev)
        {
            if (deferred != null)
            {
                deferred.Add(() => Push(sid, type, ev));
                return;
            }
            StreamWriter writer;
            if (!xmppClients.TryGetValue(sid, out writer)) return;
            int seq;
            sequence.TryGetValue(sid, out seq);
            sequence[sid] = ++seq;
            ev.AddFirst(new JProperty("$type", type));
            var batch = new JObject { ["session"] = sid, ["sequenceNumber"] = seq, ["events"] = new JArray(ev) };
            try
            {
                writer.Write("<message from='events@127.0.0.1/server' to='" + sid + "@127.0.0.1/client' type='chat'><body>" + SecurityElement.Escape(batch.ToString(Formatting.None)) + "</body></message>");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Sends the event to every session of the session's user.</summary>
        private void PushUser(string sid, string type, JObject ev)
        {
            foreach (var s in SessionsOfUser(sid))
                Push(s, type, (JObject)ev.DeepClone());
        }

        /// <summary>The sessions of the session's user, itself included.</summary>
        private List<string> SessionsOfUser(string sid)
        {
            string user = User(sid);
            return sessions.Keys.Where(k => User(k) == user).ToList();
        }
    }
}
