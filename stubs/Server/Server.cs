// Stand-in for the product's servers (discovery, the view server API /3.0/{session}/..., the sync storage
// /api/1.1/ and /ano/2.0/, the data-events server /ude/1.0/ and the XMPP events channel). It listens on
// 127.0.0.1 only. Catalogue replies are built from data.json, everything the client sends (sessions,
// wishlists, wishes, favourites, pins, blacklists, sync records) is kept in memory. Objects the client
// casts carry "$type" with the client's type name (written as text: this program does not reference the client).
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
    public class StandInServer : IDisposable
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

        private readonly HttpListener http = new HttpListener();
        private readonly TcpListener xmpp;
        private readonly JObject data;
        private readonly object sync = new object();
        private readonly List<Tuple<string, string, Func<Req, JToken>>> routes = new List<Tuple<string, string, Func<Req, JToken>>>();
        private readonly Dictionary<string, JObject> sessions = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> wishlists = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> accounts = new Dictionary<string, string>(), captchas = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> favlists = new Dictionary<string, JObject>();
        private int favRevision;
        private readonly Dictionary<string, HashSet<string>> marks = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, Dictionary<string, JObject>> storage = new Dictionary<string, Dictionary<string, JObject>>();
        private readonly Dictionary<string, StreamWriter> xmppClients = new Dictionary<string, StreamWriter>();
        private readonly Dictionary<string, int> sequence = new Dictionary<string, int>();
        private int nextId = 1000;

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
            // broadcast views (radio, podcast, tv): one generic list over data.json, filtered by the query the client sent
            On("GET", "broadcast/radio/count", r => new JObject { ["total_count"] = Items("stations", null).Count, ["filtered_count"] = Items("stations", r["query"]).Count });
            On("GET", "broadcast/(radio)/(browse|massripping|favlist|track_history|similar_stations|shows_and_podcasts|stations_matching_artist|frequently_playing_artists)(/.*)?", r =>
            {
                // a path ending in a stream's uid is the single-station view (RadioAPI.SingleStation)
                var single = Items("stations", null).FirstOrDefault(s => r.Path.EndsWith("/" + s["stream"]["streamUID"]));
                if (single != null) return new JObject { ["$type"] = "jData.broadcast.radio.SingleStationEntity", ["resource"] = r["resource"] ?? "radio", ["data"] = single };
                return View(r.Path.Contains("SearchView") ? "jData.broadcast.radio.SearchListView" : "jData.broadcast.radio.BrowseListView", "radio", Items("stations", r["query"] ?? r["name"]));
            });
            On("GET", "broadcast/(podcast|tv)/(browse|ProgramEpisodeList|PodcastEpisodeList)(/.*)?", r =>
            {
                if (r.M.Groups[2].Value == "PodcastEpisodeList")
                    return View("jData.broadcast.podcast.EpisodeListView", r["resource"], new JArray(Items("episodes", r["podcastUID"]).Where(e => (string)e["podcastUID"] == r["podcastUID"])
                        .Select(e => new JObject { ["$type"] = "jData.broadcast.podcast.EpisodeDetailListItem", ["itemID"] = ++nextId, ["episode"] = e })));
                if (r.M.Groups[2].Value == "ProgramEpisodeList")
                    return View("jData.broadcast.tv.EpisodeListView", r["resource"], new JArray(Items("tvprograms", r["programUID"]).Where(t => t["latestEpisode"] != null)
                        .Select(t => new JObject { ["$type"] = "jData.broadcast.tv.EpisodeListItem", ["itemID"] = ++nextId, ["program"] = t["program"], ["episode"] = t["latestEpisode"] })));
                return ResourceView(r.M.Groups[1].Value == "podcast" ? "podcast" : "tvtab", r["query"]);
            });
            On("GET", "broadcast/tv/countries", r => View("jData.broadcast.tv.CountryListView", "tvtab", new JArray(Items("stations", null).Select(s => (string)s["stream"]["country"]).Distinct()
                .Select(c => new JObject { ["$type"] = "jData.broadcast.tv.TvCountry", ["countryUID"] = c.ToUpperInvariant(), ["name"] = c.ToUpperInvariant() }))));
            On("GET", "broadcast/dashboard/(HomeView|SearchView)/?", r =>
            {
                var view = View(r.M.Groups[1].Value == "HomeView" ? "jData.dashboard.StartView" : "jData.globalsearch.ListView", "dashboard",
                    new JArray(Items("stations", r["query"]).Concat(Items("podcasts", r["query"])).Concat(Items("tvprograms", r["query"])).Take(Count(r, "broadcastItems"))));
                view["artists"] = new JArray(Items("artists", r["query"]).Take(Count(r, "artists")));
                view["compilations"] = new JArray(Items("compilations", r["query"]).Take(Count(r, "compilations")));
                if (r.M.Groups[1].Value == "SearchView")
                {
                    view["tracks"] = new JArray(Items("tracks", r["query"]).Take(Count(r, "artistTracks")));
                    view["tracksForAnyArtist"] = new JArray(Items("tracks", r["query"]).Take(Count(r, "tracksForAnyArtist")));
                }
                return view;
            });
            On("POST", "broadcast/(radio|tv)/add/?", r => { var item = (JObject)r.Body.DeepClone(); item["itemID"] = ++nextId; ((JArray)data[r.M.Groups[1].Value == "radio" ? "stations" : "tvprograms"]).Add(item); return new JObject { ["itemID"] = nextId }; });
            On("POST", "broadcast/radio/(resolve_recording_job|update_recording)", r => r.Body);
            On("POST", "broadcast/common/(un)?(favor|blacklist)", r => Mark(r["resource"] + "/" + r.M.Groups[2].Value, r.M.Groups[1].Success, ((string)r["items"] ?? "").Split(',')));
            On("GET", "broadcast/common/(un)?pin/(.*)", r => Mark(r["resource"] + "/pin", r.M.Groups[1].Success, r.M.Groups[2].Value));
            On("GET", "broadcast/common/update_state/(.*)", r => Mark("state/" + r["new_state"], false, r.M.Groups[1].Value));
            On("GET", "broadcast/(pause|resume)", r => new JObject { ["resource"] = r["resource"], ["state"] = r.M.Groups[1].Value });
            On("GET", "broadcast/common/(back|next|previous|spawnView)/?", r => ResourceView(r["resource"], null));
            On("GET", "broadcastepisode/(.+)/episode", r => Items("episodes", r.M.Groups[1].Value).FirstOrDefault() ?? NotFound(r));
            On("GET", "broadcastepisode/subscribedepisodes", r => new JObject { ["$type"] = "jData.broadcast.podcast.SubscribedEpisodes", ["episodes"] = new JArray() });
            // widget links of a known stream or artist
            On("GET", "staticinfo/getobject/(.+)", r => !Items("stations", null).Concat(Items("artists", null)).Any(i => (string)(i["stream"]?["streamUID"] ?? i["artistUID"]) == r.M.Groups[1].Value) ? NotFound(r)
                : new JObject { ["webContent"] = new JObject { ["twitterWidgetUrl"] = BaseUrl + "static/twitter/" + r.M.Groups[1].Value, ["facebookWidgetUrl"] = BaseUrl + "static/facebook/" + r.M.Groups[1].Value } });
            On("POST", "draganddrop/drop/", r => r.Body);
            // stream telemetry: kept per stream
            On("GET", "broadcaststream/(.+)/mirrors", r => new JObject { ["mirrors"] = new JArray(Items("stations", r.M.Groups[1].Value).Select(s => "http://127.0.0.1:" + Port + "/stream/" + s["stream"]["streamUID"])) });
            On("POST", "broadcaststream/(.+)/(\\w+)", r => Mark("stream/" + r.M.Groups[1].Value, false, r.M.Groups[2].Value));
            // music catalogue
            On("GET", "media/kind/music/(artistsbyname|[^/]+/artists|[^/]+/similar)", r => Set("jData.media.ArtistResultSet", Items("artists", r["name"])));
            On("GET", "media/kind/music/albumsbynames", r => Set("jData.media.AlbumResultSet", Items("albums", r["albumname"] ?? r["artistname"])));
            On("GET", "media/kind/music/[^/]+/[^/]+/albums", r => Set("jData.media.AlbumResultSet", Items("albums", null)));
            On("GET", "media/kind/music/tracksbynames", r => Set("jData.media.TrackResultSet", Items("tracks", r["trackname"] ?? r["artistname"])));
            On("GET", "media/kind/music/genres", r => Set("jData.media.GenreResultSet", new JArray(Items("stations", null).SelectMany(s => s["stream"]["genreNames"]).Distinct().Select(g => new JObject { ["$type"] = "jData.media.Genre", ["genre"] = g }))));
            On("GET", "media/kind/music/proposalsbyname", r => new JObject { ["$type"] = "jData.media.SearchProposalResults", ["artists"] = Items("artists", r["name"]), ["tracks"] = Items("tracks", r["name"]), ["stations"] = Items("stations", r["name"]) });
            On("POST", "media/kind/music/(usecollection)", r => JValue.CreateNull());
            On("POST", "media/kind/music/startartists", r => Set("jData.media.ArtistResultSet", new JArray(Items("artists", null).Where(a => r.Body["collection"].Any(n => (string)n == (string)a["artist"])).Take((int?)r.Body["limit"] ?? 100))));
            On("POST", "media/kind/music/artistsbynames", r => new JObject { ["$type"] = "jData.media.ArtistResultMap",
                ["data"] = new JObject(Items("artists", null).Where(a => r.Body["collection"].Any(n => (string)n == (string)a["artist"])).Select(a => new JProperty((string)a["artist"], a))) });
            On("GET", "media/kind/music/([^/]+/similarcompilations|[^/]+/[^/]+/compilations|[^/]+/charts)", r => Set("jData.media.CompilationResultSet", new JArray(Items("compilations", null).Take(Count(r, "limit")))));
            On("GET", "media/kind/music/close", r => Mark("closed", false, r["resource"] ?? ""));
            On("GET", "media/kind/music/ismusic", r => Items("tracks", r["fullName"]).Concat(Items("stations", r["fullName"])).Concat(Items("compilations", r["fullName"])).Any()
                ? new JObject { ["$type"] = "jData.media.TrackTags" } : NotFound(r));
            On("POST", "media/kind/music/cancelsearch", r => Mark("cancelled", false, r["resource"] ?? ""));
            On("POST", "tracksearch/(foundresults|searchstatus)", r => Mark("tracksearch/" + r["searchId"] + "/" + r.M.Groups[1].Value, false,
                r.Body["searchResults"]?.Select(t => (string)t["fullName"]).ToArray() ?? ((JObject)r.Body["pluginsToStatus"]).Properties().Select(p => p.Name + "=" + p.Value).ToArray()));
            On("POST", "usermedia/device/([^/]+)/upload.index/partial", r => Mark("usermedia/" + r.M.Groups[1].Value, false,
                new[] { "insTracks", "chgTracks", "delTracks" }.Where(k => r.Body[k] != null).Select(k => k + ":" + r.Body[k].Count()).ToArray()));
            // favourites lists: in memory
            On("GET", "favorites/favlists", r => new JObject { ["$type"] = "jData.favorites.FavlistResultSet", ["resource"] = r["resource"], ["revision"] = favRevision, ["data"] = new JArray(favlists.Values.Select(Favlist)) });
            On("GET", "favorites/([^/]+)/favorites", r => new JObject { ["$type"] = "jData.favorites.FavoritesResultSet", ["resource"] = r["resource"], ["revision"] = favRevision,
                ["artists"] = new JArray(Items("artists", null).Where(a => Fl(r)["items"].Any(u => (string)u == (string)a["artistUID"]))),
                ["streams"] = new JArray(Items("stations", null).Where(s => Fl(r)["items"].Any(u => (string)u == (string)s["stream"]["streamUID"])).Select(s => { s["$type"] = "jData.broadcast.radio.StreamListItemNonNav"; return s; })) });
            On("POST", "favorites/new", r => { var uid = "f" + ++nextId; favlists[uid] = new JObject { ["favlistUID"] = uid, ["name"] = r["name"], ["colorIndex"] = r.Body["colorIndex"], ["isActive"] = favlists.Count == 0, ["items"] = new JArray() }; FavChanged(r); return Favlist(favlists[uid]); });
            On("POST", "favorites/([^/]+)/(activate|delete|rename|color|add|remove)", r =>
            {
                var f = Fl(r);
                var items = (JArray)f["items"];
                var given = (r.Body["items"] ?? new JArray()).Values<string>().ToList();
                switch (r.M.Groups[2].Value)
                {
                    case "activate": foreach (var o in favlists.Values) o["isActive"] = o == f; break;
                    case "delete": favlists.Remove((string)f["favlistUID"]); break;
                    case "rename": f["name"] = r["name"]; break;
                    case "color": f["colorIndex"] = r.Body["colorIndex"]; break;
                    case "add": given.Where(u => !items.Any(t => (string)t == u)).ToList().ForEach(u => items.Add(u)); break;
                    default:
                        // target: specified | allOthersButNotSpecified | specifiedAndAllOthers
                        items.Where(t => r["target"] == "specifiedAndAllOthers" || given.Contains((string)t) == (r["target"] != "allOthersButNotSpecified")).ToList().ForEach(t => t.Remove());
                        break;
                }
                FavChanged(r);
                return Favlist(f);
            });
            // Facebook sign-in is not rebuilt: every access token is unknown here (401, not errorno 16 = expired)
            On("POST", "user/facebook/update", r => { throw new Fail(401, 7, "unknown access token"); });
            On("POST", "user/facebook/disconnect", r => { throw new Fail(400, 6, "no Facebook account is connected"); });
            On("POST", "media/kind/music/(.*tracksearchresults)", r => new JObject { ["$type"] = "jData.media.TrackSearchResults", ["resource"] = r["resource"], ["revision"] = ++nextId,
                ["searchresults"] = new JArray(Items("tracks", (string)r.Body.SelectToken("filter.text")).Select(t => { t["$type"] = "jData.media.TrackSearchResult"; return t; })) });
            // wishlists: in memory
            On("GET", "wishlist/wishlists", r => Set("jData.wishlist.WishlistResultSet", new JArray(wishlists.Values.Select(w => Wishlist(w)))));
            On("GET", "wishlist/clients", r => Set("jData.wishlist.ClientResultSet", new JArray()));
            On("POST", "wishlist/(new|import)", r => NewWishlist(r["name"], (string)r.Body["renameAsNeeded"] == "true" || (string)r.Body["renameAsNeeded"] == "True", (r["content"] ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)));
            On("GET", "wishlist/([^/]+)/clientWishlist", r =>
            {
                var w = wishlists.Values.FirstOrDefault(x => (string)x["client"] == r.M.Groups[1].Value) ?? (JObject)NewWishlist("AutoMusic " + r.M.Groups[1].Value, true, new string[0])["wishlist"];
                w["client"] = r.M.Groups[1].Value;
                return Set("jData.wishlist.WishlistResultSet", new JArray(Wishlist(w)));
            });
            On("POST", "wishlist/([^/]+)/clone", r => NewWishlist((string)Wl(r)["name"], true, Wl(r)["wishes"].Values<string>()));
            On("POST", "wishlist/([^/]+)/wishes/generate", r =>
            {
                var artists = Items("artists", null).Take(Math.Max(1, (int?)r.Body["limit"] ?? 1)).ToList();
                artists.ForEach(a => { if (!Wl(r)["wishes"].Any(t => (string)t == (string)a["artistUID"])) ((JArray)Wl(r)["wishes"]).Add(a["artistUID"]); });
                return new JObject { ["maxTracksPerArtist"] = Math.Max(1, ((int?)r.Body["limit"] ?? 1) / Math.Max(1, artists.Count)).ToString(), ["strategyArtistWishes"] = (double?)r.Body["importance"] > 0.5 ? "tophits" : "all" };
            });
            On("POST", "wishlist/([^/]+)/([^/]+)/(start|stop|resetFulfillmentState)", r =>
            {
                var w = Wl(r);
                bool running = (string)w["fulfilling"] == r.M.Groups[2].Value;
                if (r.M.Groups[3].Value == "start" && running) throw new Fail(409, 8, "the wishlist is already being fulfilled");
                if (r.M.Groups[3].Value == "stop" && !running) throw new Fail(409, 9, "the wishlist is not being fulfilled");
                if (r.M.Groups[3].Value == "resetFulfillmentState" && running) throw new Fail(409, 8, "not allowed while fulfilling");
                w["fulfilling"] = r.M.Groups[3].Value == "start" ? r.M.Groups[2].Value : null;
                w["job"] = r.Body["fulfillmentJob"];
                return Wishlist(w);
            });
            On("POST", "wishlist/([^/]+)/(wishes/removeFulfilled|refreshResultingTracks)", r => Mark("wishlist/" + Wl(r)["wishlistUID"] + "/" + r.M.Groups[2].Value, false, r["target"] ?? ""));
            On("POST", "wishlist/([^/]+)/rename", r => { Wl(r)["name"] = r["name"]; return Wishlist(Wl(r)); });
            On("POST", "wishlist/([^/]+)/delete", r => { wishlists.Remove(Wl(r)["wishlistUID"].ToString()); return new JObject { ["status"] = "ok" }; });
            On("POST", "wishlist/([^/]+)/wishes/(add|remove)", r =>
            {
                var wishes = (JArray)Wl(r)["wishes"];
                foreach (var uid in r.Body["wishUID"].Values<string>().ToList())
                {
                    if (r.M.Groups[2].Value == "add") { if (!wishes.Any(t => (string)t == uid)) wishes.Add(uid); }
                    else wishes.Where(t => (string)t == uid).ToList().ForEach(t => t.Remove());
                }
                return Wishlist(Wl(r));
            });
            On("GET", "wishlist/([^/]+)/wishes", r => new JObject { ["$type"] = "jData.wishlist.WishesResultSet", ["resource"] = r["resource"], ["groups"] = new JArray(),
                ["data"] = new JArray(Wl(r)["wishes"].Select(u => new[] { "tracks", "artists", "albums", "compilations" }.SelectMany(k => Items(k, (string)u)).FirstOrDefault()).Where(t => t != null)
                    .Select(t => { t["$type"] = ((string)t["$type"]).Replace("jData.media.", "jData.wishlist."); return t; })
                    .OrderBy(t => r["order"] == "alphabetical" ? (string)(t["title"] ?? t["artist"] ?? t["name"] ?? t["compilation"]) : "")) });
            On("POST", "wishlist/([^/]+)/export", r => new JObject { ["name"] = Wl(r)["name"], ["content"] = string.Join("\n", Wl(r)["wishes"].Values<string>()) });
        }

        private JToken NewSession(Req r)
        {
            if (string.IsNullOrEmpty(r["user_uuid"]) && string.IsNullOrEmpty(r["machine_uuid"]))
                throw new Fail(400, 11, "neither user_uuid nor machine_uuid is set");
            // a named account (not the anonymous one, named after user_uuid) must be registered
            string password;
            if (!string.IsNullOrEmpty(r["username"]) && r["username"] != r["user_uuid"] && (!accounts.TryGetValue(r["username"], out password) || password != r["password"]))
                throw new Fail(401, 7, "wrong username or password");
            var sid = Guid.NewGuid().ToString("N");
            sessions[sid] = (JObject)r.Body.DeepClone();
            return new JObject { ["session_id"] = sid, ["server_version"] = "standin-1", ["authtoken"] = "", ["timeout"] = 60, ["jid"] = sid + "@127.0.0.1/client" };
        }

        private JObject NewWishlist(string name, bool renameAsNeeded, IEnumerable<string> wishes)
        {
            for (int i = 2; wishlists.Values.Any(w => (string)w["name"] == name); i++)
            {
                if (!renameAsNeeded) throw new Fail(400, 1, "a wishlist with this name exists");
                name = name.TrimEnd(' ', '(', ')', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9') + " (" + i + ")";
            }
            var uid = "w" + ++nextId;
            wishlists[uid] = new JObject { ["wishlistUID"] = uid, ["name"] = name, ["wishes"] = new JArray(wishes.Select(t => t.Trim())) };
            return new JObject { ["wishlistUID"] = uid, ["wishlist"] = wishlists[uid] };
        }

        private JObject Fl(Req r)
        {
            JObject f;
            if (!favlists.TryGetValue(r.M.Groups[1].Value, out f)) throw new Fail(404, 2, "favourites list not found");
            return f;
        }

        /// <summary>A change event carries the revision it applies to; the lists then move on to the next one.</summary>
        private void FavChanged(Req r)
        {
            Push(r.Session, "jData.events.List.RefreshList", new JObject { ["functionality"] = "favorites", ["resource"] = "FavListResource", ["revision"] = favRevision++ });
        }

        private static JObject Favlist(JObject f)
        {
            return new JObject { ["$type"] = "jData.favorites.Favlist", ["favlistUID"] = f["favlistUID"], ["name"] = f["name"], ["colorIndex"] = f["colorIndex"], ["isActive"] = f["isActive"], ["countFavorites"] = ((JArray)f["items"]).Count };
        }

        private static int Count(Req r, string key)
        {
            int n;
            return int.TryParse(r[key], out n) && n > 0 ? n : 100;
        }

        private JObject ResourceView(string resource, string text)
        {
            switch (resource)
            {
                case "podcast": case "podcastsublist": return View("jData.broadcast.podcast.BrowseListView", resource, Items("podcasts", text));
                case "tvtab": case "tvtabsublist": return View("jData.broadcast.tv.BrowseListView", resource, Items("tvprograms", text));
                case "dashboard": return View("jData.dashboard.StartView", resource, new JArray(Items("stations", text).Concat(Items("podcasts", text)).Concat(Items("tvprograms", text))));
                default: return View("jData.broadcast.radio.BrowseListView", resource ?? "radio", Items("stations", text));
            }
        }

        private JObject Wl(Req r)
        {
            JObject w;
            if (!wishlists.TryGetValue(r.M.Groups[1].Value, out w)) throw new Fail(404, 2, "wishlist not found");
            return w;
        }

        private static JObject Wishlist(JObject w)
        {
            return new JObject { ["$type"] = "jData.wishlist.Wishlist", ["wishlistUID"] = w["wishlistUID"], ["name"] = w["name"], ["numWishes"] = ((JArray)w["wishes"]).Count };
        }

        private JArray Items(string set, string text)
        {
            return new JArray(((JArray)data[set]).Where(i => string.IsNullOrEmpty(text) || i.ToString(Formatting.None).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(i => { var c = (JObject)i.DeepClone(); c["isFavorite"] = marks.Keys.Any(k => k.EndsWith("/favor") && marks[k].Contains((string)i["itemID"])) ? 1 : 0; return c; }));
        }

        private static JObject Set(string type, JArray items)
        {
            return new JObject { ["$type"] = type, ["data"] = items };
        }

        private JObject View(string type, string resource, JArray items)
        {
            int pinned = marks.ContainsKey(resource + "/pin") ? marks[resource + "/pin"].Count : 0;
            return new JObject { ["$type"] = type, ["resource"] = resource, ["basePath"] = "broadcast/" + resource + "/", ["isPinned"] = pinned, ["data"] = items, ["breadcrumbs"] = new JArray() };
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
            JToken reply;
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
            var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private JToken Dispatch(HttpListenerRequest request, string body)
        {
            var path = request.Url.AbsolutePath;
            var r = new Req { Method = request.HttpMethod, Query = request.QueryString };
            r.Body = body.TrimStart().StartsWith("{") ? JObject.Parse(body) : new JObject();
            Match m;
            if ((m = Regex.Match(path, "^/(api/1\\.1|ano/2\\.0)/([^/]+)/storage/([^/]+)/(.*)$")).Success)
                return Storage(r, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value, body);
            if ((m = Regex.Match(path, "^/ude/[^/]+/(new_session/)?(.*)$")).Success)
                return new JObject { ["status"] = "ok", ["session_id"] = m.Groups[1].Success ? "ude" + ++nextId : null };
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

        /// <summary>Sends one event batch to the session's XMPP connection, if it has one.</summary>
        private void Push(string sid, string type, JObject ev)
        {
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
    }
}
