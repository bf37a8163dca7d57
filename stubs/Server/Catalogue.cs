// Stand-in for the product's music catalogue server (part of StandInServer, see Server.cs): artists, albums,
// tracks, genres and compilations under /3.0/{session}/media/kind/music/..., each answered for the uid its path
// names, and the track search with its relay: a search asked for is handed as a DoSearch event to a client of the
// user that reported search plugins, and the results that client reports back reach the searching client as events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    public partial class StandInServer
    {
        /// <summary>Running relayed searches by search id: the searching session, resource and revision, the searching plugins' client.</summary>
        private readonly Dictionary<string, JObject> searches = new Dictionary<string, JObject>();

        private void CatalogueRoutes()
        {
            On("GET", "media/kind/music/artistsbyname", r => ResultSet("jData.media.ArtistResultSet", Take(Items("artists", r["name"]), r)));
            On("GET", "media/kind/music/([^/]+)/artists", r => ResultSet("jData.media.ArtistResultSet", Take(ArtistsOf(r.M.Groups[1].Value), r)));
            On("GET", "media/kind/music/([^/]+)/similar", r => ResultSet("jData.media.ArtistResultSet", Take(Similar(r.M.Groups[1].Value, string.Equals(r["includeSelf"], "true", StringComparison.OrdinalIgnoreCase)), r)));
            On("GET", "media/kind/music/albumsbynames", r => ResultSet("jData.media.AlbumResultSet", Take(Items("albums", null).Where(a => Same(a["albumArtist"], r["artistname"])
                && (r["albumname"] != null ? Same(a["name"], r["albumname"]) : Items("tracks", null).Any(t => (string)t["albumUID"] == Uid(a) && Same(t["title"], r["trackname"])))), r)));
            On("GET", "media/kind/music/([^/]+)/([^/]+)/albums", r =>
            {
                string genre = r.M.Groups[1].Value, artist = r.M.Groups[2].Value;
                if (Find("artists", artist) == null) NotFound(r);
                return ResultSet("jData.media.AlbumResultSet", new JArray(Items("albums", null).Where(a => (string)a["artistUID"] == artist && (genre == "genre_all" || (string)a["genreUID"] == genre))));
            });
            On("GET", "media/kind/music/tracksbynames", r => ResultSet("jData.media.TrackResultSet", Take(Items("tracks", null).Where(t => Holds(t["artist"], r["artistname"]) && Holds(t["title"], r["trackname"]))
                .OrderBy(t => Same(t["title"], r["trackname"]) ? 0 : 1), r)));
            On("GET", "media/kind/music/genres", r => ResultSet("jData.media.GenreResultSet", Genres(null)));
            On("GET", "media/kind/music/proposalsbyname", r => new JObject { ["$type"] = "jData.media.SearchProposalResults", ["artists"] = Items("artists", r["name"]), ["genres"] = Genres(r["name"]), ["tracks"] = Items("tracks", r["name"]) });
            On("POST", "media/kind/music/(usecollection)", r => JValue.CreateNull());
            On("POST", "media/kind/music/startartists", r => ResultSet("jData.media.ArtistResultSet", new JArray(Items("artists", null).Where(a => r.Body["collection"].Any(n => (string)n == (string)a["artist"])).Take((int?)r.Body["limit"] ?? 100))));
            On("POST", "media/kind/music/artistsbynames", r => new JObject { ["$type"] = "jData.media.ArtistResultMap",
                ["data"] = new JObject(Items("artists", null).Where(a => r.Body["collection"].Any(n => (string)n == (string)a["artist"])).Select(a => new JProperty((string)a["artist"], a))) });
            On("GET", "media/kind/music/([^/]+)/similarcompilations", r =>
            {
                var tracks = TracksOf(r.M.Groups[1].Value).Select(Uid).ToList();
                return ResultSet("jData.media.CompilationResultSet", Take(Items("compilations", null).Where(c => c["trackUIDs"].Values<string>().Any(tracks.Contains) && InPeriod(c, r["timeperiod"])), r));
            });
            On("GET", "media/kind/music/([^/]+)/([^/]+)/compilations", r =>
            {
                // a sub-genre's compilations are its main genre's
                string genre = r.M.Groups[1].Value, main = MainGenre(genre);
                return ResultSet("jData.media.CompilationResultSet", Take(Items("compilations", null)
                    .Where(c => (genre == "genre_all" || (string)c["genreUID"] == genre || (string)c["genreUID"] == main) && InPeriod(c, r.M.Groups[2].Value)), r));
            });
            On("GET", "media/kind/music/([^/]+)/charts", r => ResultSet("jData.media.CompilationResultSet", Take(Items("compilations", null).Where(c => InPeriod(c, r.M.Groups[1].Value)).OrderByDescending(c => (string)c["year"]), r)));
            On("GET", "media/kind/music/close", r => Mark("closed", false, r["resource"] ?? ""));
            On("GET", "media/kind/music/ismusic", r => Items("tracks", null).Concat(Items("stations", null)).Concat(Items("compilations", null)).Any(i => Mentioned(r["fullName"], i))
                ? new JObject { ["$type"] = "jData.media.TrackTags" } : NotFound(r));
            On("POST", "media/kind/music/cancelsearch", r =>
            {
                // the client that searches with its plugins is told to stop
                foreach (var search in searches.Where(s => (string)s.Value["session"] == r.Session && (string)s.Value["resource"] == r["resource"] && (string)s.Value["revision"] == r["revision"]).ToList())
                {
                    searches.Remove(search.Key);
                    Push((string)search.Value["target"], "jData.events.Search.CancelSearch", new JObject { ["functionality"] = "tracksearch", ["searchId"] = search.Key });
                }
                return new JObject { ["status"] = "ok" };
            });
            On("POST", "media/kind/music/(.+)/(tracksearchresults|albumtracksearchresults|additionaltracksearchresults|similartracksearchresults)", TrackSearch);
            On("POST", "tracksearch/foundresults", r =>
            {
                JObject search;
                var results = r.Body["searchResults"] as JArray ?? new JArray();
                if (searches.TryGetValue((string)r.Body["searchId"] ?? "", out search) && results.Count > 0)
                {
                    // each result comes as its own track group
                    var items = new JArray();
                    foreach (var found in results)
                    {
                        int group = ++nextId;
                        string artist = (string)found["artistName"], title = string.IsNullOrEmpty((string)found["titleName"]) ? (string)found["fullName"] : (string)found["titleName"];
                        items.Add(new JObject { ["$type"] = "jData.media.Track", ["itemID"] = group, ["artist"] = artist, ["title"] = title });
                        items.Add(new JObject { ["$type"] = "jData.media.TrackSearchResult", ["itemID"] = ++nextId, ["groupID"] = group, ["source"] = found["plugin"], ["artist"] = artist, ["title"] = title });
                    }
                    search["found"] = (int)search["found"] + results.Count;
                    Push((string)search["session"], "jData.events.List.InsertItems", new JObject { ["functionality"] = "media", ["resource"] = search["resource"], ["revision"] = search["revision"], ["data"] = items });
                }
                return new JObject { ["searchId"] = r.Body["searchId"], ["received"] = results.Count };
            });
            On("POST", "tracksearch/searchstatus", r =>
            {
                JObject search;
                string id = (string)r.Body["searchId"] ?? "";
                if (searches.TryGetValue(id, out search))
                {
                    var status = (JObject)search["status"];
                    status.Merge(r.Body["pluginsToStatus"] as JObject ?? new JObject());
                    if (status.Properties().All(p => !new[] { "started", "running", "canceling" }.Contains((string)p.Value)))
                    {
                        searches.Remove(id);
                        Push((string)search["session"], "jData.events.Entity.EntityAPIEventBase", new JObject { ["functionality"] = "media", ["resource"] = search["resource"], ["revision"] = search["revision"],
                            ["livingobject"] = "accumulationInformation", ["data"] = new JObject { ["$type"] = "jData.media.TrackSearchResultsAccumulationInformationEntityItem",
                                ["resultsDisplayed"] = search["found"], ["resultsAvailable"] = search["found"], ["searchState"] = "finished" } });
                    }
                }
                return new JObject { ["status"] = "ok" };
            });
            On("POST", "usermedia/device/([^/]+)/upload.index/partial", r => Mark("usermedia/" + r.M.Groups[1].Value, false,
                new[] { "insTracks", "chgTracks", "delTracks" }.Where(k => r.Body[k] != null).Select(k => k + ":" + r.Body[k].Count()).ToArray()));
        }

        private static JArray Take(IEnumerable<JToken> items, Req r)
        {
            return new JArray(items.Take(Limit(r, "limit")));
        }

        private static bool Same(JToken value, string text)
        {
            return string.Equals((string)value, text, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Holds(JToken value, string text)
        {
            return string.IsNullOrEmpty(text) || ((string)value ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>True when the text holds one of the item's names.</summary>
        private static bool Mentioned(string text, JToken item)
        {
            return !string.IsNullOrEmpty(text) && Tree(item).OfType<JProperty>()
                .Any(p => NameFields.Contains(p.Name) && !string.IsNullOrEmpty((string)p.Value) && text.IndexOf((string)p.Value, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>A period "year_all" (or none) holds every compilation, "year_{y}" those of the year, "year_{y}_month_{m}" those of the month; "year_now" is the newest year.</summary>
        private bool InPeriod(JToken compilation, string period)
        {
            if (string.IsNullOrEmpty(period) || period == "year_all") return true;
            var m = Regex.Match(period, "^year_(now|\\d+)(_month_(\\d+))?$");
            string year = m.Groups[1].Value == "now" ? data["compilations"].Max(c => (string)c["year"]) : m.Groups[1].Value;
            return m.Success && (string)compilation["year"] == year && (!m.Groups[3].Success || (string)compilation["month"] == m.Groups[3].Value);
        }

        /// <summary>The genres with their covers; a genre without a main genre (data.json's majorGenre) is the super genre of its own.</summary>
        private JArray Genres(string text)
        {
            return new JArray(data["genres"].Where(g => Matches(g, text)).Select(g => new JObject { ["$type"] = "jData.media.Genre", ["itemID"] = g["itemID"], ["genreUID"] = g["genreUID"], ["genre"] = g["genre"],
                ["majorGenre"] = g["majorGenre"] ?? g["genre"], ["isSuperGenre"] = g["majorGenre"] == null, ["coverUrl"] = g["coverUrl"] }));
        }

        /// <summary>The uid of the genre's main genre (the genre named by its majorGenre), or null.</summary>
        private string MainGenre(string uid)
        {
            string major = (string)data["genres"].FirstOrDefault(g => (string)g["genreUID"] == uid)?["majorGenre"];
            return (string)data["genres"].FirstOrDefault(g => major != null && (string)g["genre"] == major)?["genreUID"];
        }

        /// <summary>The artists of a genre ("genre_all": all) or of a favourites list.</summary>
        private IEnumerable<JToken> ArtistsOf(string uid)
        {
            if (uid == "genre_all") return Items("artists", null);
            if (favlists.ContainsKey(uid)) return Items("artists", null).Where(a => favlists[uid]["items"].Any(u => (string)u == Uid(a)));
            if (data["genres"].Any(g => (string)g["genreUID"] == uid)) return Items("artists", null).Where(a => (string)a["genreUID"] == uid);
            throw new Fail(404, 2, "genre or favourites list not found: " + uid);
        }

        /// <summary>The artists of the artist's (or the track's artist's) genre; the artist itself first when asked for, else left out.</summary>
        private IEnumerable<JToken> Similar(string uid, bool includeSelf)
        {
            var artist = Find("artists", uid);
            var track = Find("tracks", uid);
            var of = artist ?? Find("artists", (string)track?["artistUID"]) ?? throw new Fail(404, 2, "artist or track not found: " + uid);
            var similar = Items("artists", null).Where(a => (string)a["genreUID"] == (string)of["genreUID"] && (track != null || Uid(a) != uid));
            return includeSelf && artist != null ? new[] { artist }.Concat(similar) : similar;
        }

        /// <summary>
        /// The tracks a uid names: an artist's, an album's, the track, a genre's, a compilation's, the ones a
        /// station played; "artist_all", "album_all" and "genre_all" name every track. Unknown uids: 404.
        /// </summary>
        private IEnumerable<JToken> TracksOf(string uid)
        {
            var tracks = Items("tracks", null);
            if (uid == "artist_all" || uid == "album_all" || uid == "genre_all") return tracks;
            if (Find("artists", uid) != null) return tracks.Where(t => (string)t["artistUID"] == uid);
            if (Find("albums", uid) != null) return tracks.Where(t => (string)t["albumUID"] == uid);
            if (Find("tracks", uid) != null) return tracks.Where(t => Uid(t) == uid);
            if (data["genres"].Any(g => (string)g["genreUID"] == uid))
            {
                var artists = Items("artists", null).Where(a => (string)a["genreUID"] == uid).Select(Uid).ToList();
                return tracks.Where(t => artists.Contains((string)t["artistUID"]));
            }
            var compilation = Find("compilations", uid);
            if (compilation != null) return compilation["trackUIDs"].Select(u => tracks.FirstOrDefault(t => Uid(t) == (string)u)).Where(t => t != null);
            var station = Items("stations", null).FirstOrDefault(s => Uid(s) == uid || (string)s["stream"]["stationUID"] == uid);
            if (station != null) return History(Uid(station));
            throw new Fail(404, 2, "not found: " + uid);
        }

        /// <summary>The name a searching client's plugins look for when the request has no text.</summary>
        private string NameOf(string uid)
        {
            var artist = Find("artists", uid);
            if (artist != null) return (string)artist["artist"];
            var track = Find("tracks", uid);
            if (track != null) return track["artist"] + " " + track["title"];
            var album = Find("albums", uid);
            if (album != null) return album["albumArtist"] + " " + album["name"];
            var compilation = Find("compilations", uid);
            if (compilation != null) return (string)compilation["compilation"];
            return (string)data["genres"].FirstOrDefault(g => (string)g["genreUID"] == uid)?["genre"];
        }

        /// <summary>
        /// The catalogue's tracks for the uids of the path (each narrows the ones before), the text and the
        /// limit, one group each; with dosearch the search is also handed to a plugin client of the user.
        /// </summary>
        private JToken TrackSearch(Req r)
        {
            string path = r.M.Groups[1].Value, kind = r.M.Groups[2].Value, text = (string)r.Body.SelectToken("filter.text");
            var parts = path.Split('/');
            IEnumerable<JToken> tracks;
            if (kind == "additionaltracksearchresults")
                tracks = Items("tracks", null).Where(t => "item_" + t["itemID"] == path);
            else if (kind == "similartracksearchresults")
            {
                var artists = Similar(path, true).Select(Uid).ToList();
                tracks = Items("tracks", null).Where(t => artists.Contains((string)t["artistUID"]));
            }
            else
                tracks = parts.Aggregate((IEnumerable<JToken>)Items("tracks", null), (found, uid) => { var of = TracksOf(uid).Select(Uid).ToList(); return found.Where(t => of.Contains(Uid(t))).ToList(); });
            var all = tracks.Where(t => Matches(t, text)).ToList();
            var shown = all.Take((int?)r.Body["limit"] ?? int.MaxValue).ToList();
            int revision = ++nextId;
            string searchString = !string.IsNullOrEmpty(text) ? text : parts.Select(NameOf).LastOrDefault(n => n != null);
            bool relayed = (bool?)r.Body["dosearch"] == true && Relay(r, r["resource"], revision, searchString);
            return new JObject { ["$type"] = "jData.media.TrackSearchResults", ["resource"] = r["resource"], ["revision"] = revision, ["groups"] = new JArray(shown),
                ["searchresults"] = new JArray(shown.Select(t => new JObject { ["$type"] = "jData.media.TrackSearchResult", ["itemID"] = ++nextId, ["groupID"] = t["itemID"], ["title"] = t["title"], ["artist"] = t["artist"], ["album"] = t["album"] })),
                ["albums"] = new JArray(), ["accumulationInformation"] = new JObject { ["resultsDisplayed"] = shown.Count, ["resultsAvailable"] = all.Count, ["searchState"] = relayed ? "ongoing" : "finished" } };
        }

        private List<string> Plugins(string sid)
        {
            var capability = sessions[sid]["tracksearch"];
            return capability != null && (bool?)capability["dosearch"] == true ? capability["plugins"].Values<string>().ToList() : new List<string>();
        }

        /// <summary>Hands the search to the target session the request names, else to a session of the user with search plugins (the caller's first).</summary>
        private bool Relay(Req r, string resource, int revision, string searchString)
        {
            string target = (string)r.Body["targetSessionId"];
            if (target == null || !sessions.ContainsKey(target))
                target = SessionsOfUser(r.Session).Where(s => Plugins(s).Count > 0).OrderBy(s => s == r.Session ? 0 : 1).FirstOrDefault();
            var sources = r.Body["searchSources"]?.Values<string>().ToList() ?? new List<string>();
            var plugins = target == null ? new List<string>() : Plugins(target).Where(p => sources.Count == 0 || sources.Contains(p)).ToList();
            if (string.IsNullOrEmpty(searchString) || plugins.Count == 0) return false;
            string id = "search-" + ++nextId;
            searches[id] = new JObject { ["session"] = r.Session, ["target"] = target, ["resource"] = resource, ["revision"] = revision, ["found"] = 0, ["status"] = new JObject() };
            Push(target, "jData.events.Search.DoSearch", new JObject { ["functionality"] = "tracksearch", ["searchId"] = id, ["searchString"] = searchString, ["plugins"] = new JArray(plugins),
                ["maximumSearchDuration"] = 30, ["maximumNumberOfResultPagesToVisit"] = 1 });
            return true;
        }
    }
}
