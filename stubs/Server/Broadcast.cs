// Stand-in for the product's broadcast view server (part of StandInServer, see Server.cs): the radio, podcast,
// TV and dashboard views under /3.0/{session}/broadcast/..., with the stations' filters, sort order and left
// pane, the station side lists, the item views under the base a view was served under, favours and podcast
// subscriptions, pins, blacklists, the manual station and TV programme adds, episodes and stream telemetry.
// Every view of a resource carries a larger revision than the one before; list changes are pushed as events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    public partial class StandInServer
    {
        /// <summary>Path segments that name a view, not an item.</summary>
        private static readonly string[] ViewNames = { "", "browse", "HomeView", "SearchView", "massripping", "refresh" };
        /// <summary>Path of the last view per session and resource: a refresh serves it again.</summary>
        private readonly Dictionary<string, string> lastViews = new Dictionary<string, string>();

        private void BroadcastRoutes()
        {
            On("GET", "broadcast/radio/count", r => { var all = Items("stations", null); return new JObject { ["total_count"] = all.Count, ["filtered_count"] = Stations(r, all).Count() }; });
            On("GET", "broadcast/radio/(track_history|similar_stations|shows_and_podcasts|frequently_playing_artists)", SideList);
            On("GET", "broadcast/radio/stations_matching_artist", r => RadioView(r, "broadcast/radio/", r["artistUID"], Playing(r["artistUID"]), "jData.broadcast.radio.BrowseListView"));
            On("GET", "broadcast/tv/countries", r => View("jData.broadcast.tv.CountryListView", "tvtab", "broadcast/tv/", new JArray(Items("stations", null).Select(s => (string)s["stream"]["country"]).Distinct()
                .Select(c => new JObject { ["$type"] = "jData.broadcast.tv.TvCountry", ["countryUID"] = c.ToUpperInvariant(), ["name"] = c.ToUpperInvariant() }))));
            On("GET", "broadcast/(podcast|tv)/(PodcastEpisodeList|ProgramEpisodeList)/?", r =>
            {
                string basePath = "broadcast/" + r.M.Groups[1].Value + "/" + r.M.Groups[2].Value + "/";
                if (r.M.Groups[2].Value == "PodcastEpisodeList")
                    return View("jData.broadcast.podcast.EpisodeListView", r["resource"], basePath, new JArray(Items("episodes", null).Where(e => (string)e["podcastUID"] == r["podcastUID"])
                        .Select(e => new JObject { ["$type"] = "jData.broadcast.podcast.EpisodeDetailListItem", ["itemID"] = ++nextId, ["episode"] = e })));
                return View("jData.broadcast.tv.EpisodeListView", r["resource"], basePath, new JArray(Items("tvprograms", null).Where(t => Uid(t) == r["programUID"] && t["latestEpisode"] != null)
                    .Select(t => new JObject { ["$type"] = "jData.broadcast.tv.EpisodeListItem", ["itemID"] = ++nextId, ["program"] = t["program"], ["episode"] = t["latestEpisode"] })));
            });
            On("GET", "broadcast/(radio|podcast|tv|dashboard)/(.*)", BroadcastView);
            On("POST", "broadcast/radio/add/?", AddStation);
            On("POST", "broadcast/tv/add/?", AddProgram);
            On("POST", "broadcast/radio/(resolve_recording_job|update_recording)", r => r.Body);
            On("POST", "broadcast/common/(un)?(favor|blacklist)", r =>
            {
                var ids = ((string)r["items"] ?? "").Split(',');
                var reply = Mark(r["resource"] + "/" + r.M.Groups[2].Value, r.M.Groups[1].Success, ids);
                // a podcast's subscription goes with its favour; without the flag it stays as it is
                if (r["subscribe"] != null) Mark("podcast/subscribe", r["subscribe"] != "1", ids);
                ListsChanged(r, r["resource"]);
                return reply;
            });
            On("GET", "broadcast/common/(un)?pin/(.*)", r => { var reply = Mark(r["resource"] + "/pin", r.M.Groups[1].Success, r.M.Groups[2].Value); ListsChanged(r, r["resource"]); return reply; });
            On("GET", "broadcast/common/update_state/(.*)", r => Mark("state/" + r["new_state"], false, r.M.Groups[1].Value));
            On("GET", "broadcast/(pause|resume)", r => new JObject { ["resource"] = r["resource"], ["state"] = r.M.Groups[1].Value });
            On("GET", "broadcast/common/(back|next|previous|spawnView)/?", r => HomeView(r, r["resource"]));
            On("GET", "broadcastepisode/(.+)/episode", r => Find("episodes", r.M.Groups[1].Value) ?? NotFound(r));
            On("GET", "broadcastepisode/subscribedepisodes", r =>
            {
                var subscribed = marks.ContainsKey("podcast/subscribe") ? marks["podcast/subscribe"] : new HashSet<string>();
                return new JObject { ["$type"] = "jData.broadcast.podcast.SubscribedEpisodes", ["episodes"] = new JArray(Items("podcasts", null).Where(p => subscribed.Contains((string)p["itemID"]))
                    .SelectMany(p => Items("episodes", null).Where(e => (string)e["podcastUID"] == Uid(p)).Select(e => new JObject { ["$type"] = "jData.broadcast.podcast.EpisodeListItem", ["itemID"] = ++nextId, ["podcast"] = p["podcast"],
                        ["episode"] = new JObject { ["episodeUID"] = e["episodeUID"], ["episodeName"] = e["episodeName"], ["episodeDescription"] = e["episodeDescription"] } }))) };
            });
            // widget links of a known stream or artist
            On("GET", "staticinfo/getobject/(.+)", r => !Items("stations", null).Concat(Items("artists", null)).Any(i => (string)(i["stream"]?["streamUID"] ?? i["artistUID"]) == r.M.Groups[1].Value) ? NotFound(r)
                : new JObject { ["webContent"] = new JObject { ["twitterWidgetUrl"] = BaseUrl + "static/twitter/" + r.M.Groups[1].Value, ["facebookWidgetUrl"] = BaseUrl + "static/facebook/" + r.M.Groups[1].Value } });
            On("POST", "draganddrop/drop/", r => r.Body);
            // stream telemetry: kept per stream
            On("GET", "broadcaststream/(.+)/mirrors", r =>
            {
                var station = Find("stations", r.M.Groups[1].Value) ?? NotFound(r);
                return new JObject { ["mirrors"] = station["mirrors"] ?? new JArray("http://127.0.0.1:" + Port + "/stream/" + r.M.Groups[1].Value) };
            });
            On("POST", "broadcaststream/(.+)/(\\w+)", r => Mark("stream/" + r.M.Groups[1].Value, false, r.M.Groups[2].Value));
        }

        /// <summary>
        /// A view of broadcast/{area}/{path}: a path ending in an item's uid is that item's view (served under
        /// any base), one ending in a view name or under genre/, country/ or favlist/ is a list, others 404.
        /// </summary>
        private JToken BroadcastView(Req r)
        {
            string area = r.M.Groups[1].Value, path = r.M.Groups[2].Value;
            string resource = r["resource"] ?? (area == "tv" ? "tvtab" : area), key = r.Session + "/" + resource;
            if (Regex.IsMatch(path, "(^|/)refresh/?$"))
                path = lastViews.ContainsKey(key) ? lastViews[key] : "browse/HomeView/";
            int cut = path.LastIndexOf('/') + 1;
            string basePath = "broadcast/" + area + "/" + path.Substring(0, cut), last = path.Substring(cut);
            var segments = path.Split('/');
            string parent = segments.Length > 1 ? segments[segments.Length - 2] : null;
            var single = ViewNames.Contains(last) ? null : Single(r, area, basePath, last);
            if (single == null && !ViewNames.Contains(last) && parent != "genre" && parent != "country" && parent != "favlist")
                return NotFound(r);
            if (!path.StartsWith("massripping/"))
                lastViews[key] = path;
            if (single != null)
                return single;
            bool search = segments.Contains("SearchView");
            switch (area)
            {
                case "podcast":
                    return View("jData.broadcast.podcast.BrowseListView", resource, basePath, Items("podcasts", r["query"]));
                case "tv":
                    return View("jData.broadcast.tv.BrowseListView", resource, basePath, Items("tvprograms", r["query"]));
                case "dashboard":
                    var view = View(search ? "jData.globalsearch.ListView" : "jData.dashboard.StartView", resource, basePath,
                        new JArray(Items("stations", r["query"]).Concat(Items("podcasts", r["query"])).Concat(Items("tvprograms", r["query"])).Take(Count(r, "broadcastItems"))));
                    view["artists"] = new JArray(Items("artists", r["query"]).Take(Count(r, "artists")));
                    view["compilations"] = new JArray(Items("compilations", r["query"]).Take(Count(r, "compilations")));
                    if (search)
                    {
                        view["tracks"] = new JArray(Items("tracks", r["query"]).Take(Count(r, "artistTracks")));
                        view["tracksForAnyArtist"] = new JArray(Items("tracks", r["query"]).Take(Count(r, "tracksForAnyArtist")));
                    }
                    return view;
            }
            string rest = Regex.Replace(path, "^(browse/HomeView/|massripping/HomeView/|browse/)", "");
            var stations = Items("stations", null);
            switch (parent)
            {
                case "genre":
                    string genre = (string)(data["genres"].FirstOrDefault(g => (string)g["genreUID"] == last)?["genre"] ?? NotFound(r));
                    return RadioView(r, basePath, rest, stations.Where(s => s["stream"]["genreNames"].Values<string>().Contains(genre)), "jData.broadcast.radio.BrowseListView");
                case "country":
                    return RadioView(r, basePath, rest, stations.Where(s => (string)s["stream"]["country"] == last), "jData.broadcast.radio.BrowseListView");
                case "favlist":
                    var favlist = favlists.ContainsKey(last) ? favlists[last] : (JObject)NotFound(r);
                    var favourite = RadioView(r, basePath, rest, stations.Where(s => favlist["items"].Any(u => (string)u == Uid(s))), "jData.broadcast.radio.FavoriteListView");
                    favourite["favListName"] = favlist["name"];
                    favourite["activeFavList"] = favlists.Values.Where(f => (bool)f["isActive"]).Select(f => f["name"]).FirstOrDefault();
                    return favourite;
            }
            return RadioView(r, basePath, rest, stations, search ? "jData.broadcast.radio.SearchListView" : "jData.broadcast.radio.BrowseListView");
        }

        /// <summary>The view of a station, podcast or TV programme with that uid (a radio view of an artist's stations); null when none has it.</summary>
        private JObject Single(Req r, string area, string basePath, string uid)
        {
            var station = Find("stations", uid);
            if (station != null)
                return new JObject { ["$type"] = "jData.broadcast.radio.SingleStationEntity", ["resource"] = r["resource"] ?? "radio", ["basePath"] = basePath, ["revision"] = Revise(r["resource"] ?? "radio"), ["data"] = station };
            var podcast = Find("podcasts", uid);
            if (podcast != null)
                return new JObject { ["$type"] = "jData.broadcast.podcast.SinglePodcastView", ["resource"] = r["resource"] ?? "podcast", ["basePath"] = basePath, ["revision"] = Revise(r["resource"] ?? "podcast"), ["data"] = podcast };
            var program = Find("tvprograms", uid);
            if (program != null)
                return new JObject { ["$type"] = "jData.broadcast.tv.SingleProgramView", ["resource"] = r["resource"] ?? "tvtab", ["basePath"] = basePath, ["revision"] = Revise(r["resource"] ?? "tvtab"), ["data"] = program };
            if (area == "radio" && Find("artists", uid) != null)
                return RadioView(r, basePath, Regex.Replace(basePath + uid, "^broadcast/radio/(browse/HomeView/|massripping/HomeView/|browse/)?", ""), Playing(uid), "jData.broadcast.radio.BrowseListView");
            return null;
        }

        /// <summary>
        /// A station list: the stations that pass the request's filters, in its order, with the counts, the
        /// left pane of its mode and the navigation of the same list for mass recording (rest: its path under HomeView/).
        /// </summary>
        private JObject RadioView(Req r, string basePath, string rest, IEnumerable<JToken> source, string type)
        {
            var all = source.ToList();
            var stations = new JArray(Stations(r, all));
            var view = View(type, r["resource"] ?? "radio", basePath, stations);
            view["query"] = r["query"];
            view["massrippingNavigationURL"] = "./" + rest + (string.IsNullOrEmpty(r["query"]) ? "" : "?query=" + Uri.EscapeDataString(r["query"]));
            view["allStationsCount"] = all.Count;
            view["filteredStationsCount"] = stations.Count;
            string mode = r["leftSideMode"] ?? "none";
            view["leftSideMode"] = mode;
            view["leftSideSelectedItems"] = new JArray(Selected(r, "subgenres", "genres").Concat(Selected(r, "countries", "countries")).Select(i => i["itemID"]));
            view["leftSideItems"] = new JArray(mode == "subgenres" ? data["genres"].Select(g => LeftItem("jData.broadcast.Genre", g, (string)g["genre"], "genre", stations.Count(s => s["stream"]["genreNames"].Values<string>().Contains((string)g["genre"]))))
                : mode == "countries" ? data["countries"].Select(c => LeftItem("jData.broadcast.Country", c, (string)c["name"], "country", stations.Count(s => (string)s["stream"]["country"] == (string)c["countryUID"])))
                : Enumerable.Empty<JObject>());
            return view;
        }

        private static JObject LeftItem(string type, JToken item, string text, string kind, int count)
        {
            var label = new JObject { ["$type"] = type, ["itemID"] = item["itemID"], ["text"] = text, ["count"] = count, ["navigationURL"] = "./" + kind + "/" + Uid(item),
                ["navigationTargetType"] = "browse", ["navigationTargetArea"] = "radio" };
            label[kind + "UID"] = Uid(item);
            return label;
        }

        /// <summary>The left pane items the request selects, when its mode is that one.</summary>
        private List<JToken> Selected(Req r, string mode, string set)
        {
            if (r["leftSideMode"] != mode || string.IsNullOrEmpty(r["leftSideItems"])) return new List<JToken>();
            var ids = r["leftSideItems"].Split(',');
            return data[set].Where(i => ids.Contains((string)i["itemID"])).ToList();
        }

        private static string Format(int streamType)
        {
            return streamType == 2 ? "aac" : streamType == 3 ? "wma" : "mp3";
        }

        /// <summary>
        /// The stations that pass the filters the request names (stream formats, minimum bitrate per format,
        /// perfect cuts, blacklist, left pane, text), in its order; without a filter parameter nothing is filtered.
        /// </summary>
        private IEnumerable<JObject> Stations(Req r, IEnumerable<JToken> source)
        {
            var formats = (r["stream_format"] ?? "all").Split(',');
            var genres = Selected(r, "subgenres", "genres").Select(g => (string)g["genre"]).ToList();
            var countries = Selected(r, "countries", "countries").Select(c => (string)c["countryUID"]).ToList();
            var stations = source.Cast<JObject>().Where(s =>
            {
                var st = s["stream"];
                string format = Format((int?)st["streamType"] ?? 0);
                int min;
                return (formats.Contains("all") || formats.Contains(format))
                    && !(int.TryParse(r[format + "_minq"], out min) && (int)st["bitrate"] < min)
                    && (r["perfect_cuts"] != "1" || (int?)st["perfectCuts"] == 1)
                    && ((int?)st["isBlacklisted"] != 1 || r["showBlacklistedStations"] == "1")
                    && (genres.Count == 0 || st["genreNames"].Values<string>().Any(genres.Contains))
                    && (countries.Count == 0 || countries.Contains((string)st["country"]))
                    && Matches(s, r["query"]);
            });
            bool desc = r["orderdirection"] == "desc";
            switch (r["orderby"])
            {
                case "alpha":
                    return desc ? stations.OrderByDescending(s => (string)s["stream"]["name"], StringComparer.OrdinalIgnoreCase) : stations.OrderBy(s => (string)s["stream"]["name"], StringComparer.OrdinalIgnoreCase);
                case "rank":
                case "cut_quality":
                case "bitrate":
                    string field = r["orderby"] == "rank" ? "ranking" : r["orderby"] == "cut_quality" ? "cutQuality" : "bitrate";
                    return desc ? stations.OrderByDescending(s => (int?)s["stream"][field] ?? 0) : stations.OrderBy(s => (int?)s["stream"][field] ?? 0);
                default:
                    return stations;
            }
        }

        /// <summary>The tracks a station played, from data.json's stationLists.</summary>
        private IEnumerable<JToken> History(string streamUID)
        {
            return (data["stationLists"]?[streamUID]?["track_history"] ?? new JArray()).Select(h => (JToken)Find("tracks", (string)h["trackUID"])).Where(t => t != null);
        }

        /// <summary>The stations that played a track of the artist.</summary>
        private IEnumerable<JToken> Playing(string artistUID)
        {
            if (Find("artists", artistUID) == null) throw new Fail(404, 2, "artist not found: " + artistUID);
            return Items("stations", null).Where(s => History(Uid(s)).Any(t => (string)t["artistUID"] == artistUID));
        }

        /// <summary>A station's own lists: song history, similar stations (by genre, filtered), shows and podcasts, artists it plays.</summary>
        private JToken SideList(Req r)
        {
            string uid = r["streamUID"];
            var station = Find("stations", uid) ?? NotFound(r);
            JArray items;
            switch (r.M.Groups[1].Value)
            {
                case "track_history":
                    items = new JArray((data["stationLists"]?[uid]?["track_history"] ?? new JArray()).Select((h, i) => new JObject { ["$type"] = "jData.broadcast.radio.TrackHistoryListItem", ["itemID"] = i + 1,
                        ["trackOccurrenceUID"] = uid + "/" + i, ["time"] = h["time"], ["track"] = Find("tracks", (string)h["trackUID"]) }));
                    break;
                case "similar_stations":
                    var genres = station["stream"]["genreNames"].Values<string>().ToList();
                    items = new JArray(Stations(r, Items("stations", null).Where(s => Uid(s) != uid && s["stream"]["genreNames"].Values<string>().Any(genres.Contains))));
                    break;
                case "shows_and_podcasts":
                    // their navigation leads to the podcast tab's own view of them
                    items = new JArray((data["stationLists"]?[uid]?["shows_and_podcasts"] ?? new JArray()).Select(p => Find("podcasts", (string)p)).Where(p => p != null)
                        .Select(p => { p["navigationURL"] = "/broadcast/podcast/browse/HomeView/" + Uid(p); return p; }));
                    break;
                default:
                    items = new JArray(History(uid).Select(t => Find("artists", (string)t["artistUID"])).Where(a => a != null).GroupBy(Uid).Select(g => g.First())
                        .Select(a => new JObject { ["$type"] = "jData.broadcast.Artist", ["itemID"] = a["itemID"], ["artistUID"] = a["artistUID"], ["text"] = a["artist"], ["logo"] = a["coverUrl"],
                            ["navigationURL"] = "./" + a["artistUID"], ["navigationTargetType"] = "browse", ["navigationTargetArea"] = "radio" }));
                    break;
            }
            return new JObject { ["$type"] = "jData.broadcast.radio.SimpleListView", ["resource"] = r["resource"], ["basePath"] = "broadcast/radio/", ["revision"] = Revise(r["resource"]), ["data"] = items };
        }

        /// <summary>The home view of a resource (back, next, previous and spawned views lead there).</summary>
        private JObject HomeView(Req r, string resource)
        {
            switch (resource)
            {
                case "podcast": case "podcastsublist": return View("jData.broadcast.podcast.BrowseListView", resource, "broadcast/podcast/browse/HomeView/", Items("podcasts", null));
                case "tvtab": case "tvtabsublist": return View("jData.broadcast.tv.BrowseListView", resource, "broadcast/tv/browse/HomeView/", Items("tvprograms", null));
                case "dashboard": return View("jData.dashboard.StartView", resource, "broadcast/dashboard/HomeView/", new JArray(Items("stations", null).Concat(Items("podcasts", null)).Concat(Items("tvprograms", null))));
                default: return RadioView(r, "broadcast/radio/browse/HomeView/", "", Items("stations", null), "jData.broadcast.radio.BrowseListView");
            }
        }

        /// <summary>A station the user adds by hand: a new stream from the posted fields, put into the active favourites list.</summary>
        private JToken AddStation(Req r)
        {
            if (string.IsNullOrEmpty(r["name"]) || string.IsNullOrEmpty(r["url"])) throw new Fail(400, -1, "name and url are required");
            int id = ++nextId, bitrate, streamType;
            int.TryParse(r["bitrate"], out bitrate);
            int.TryParse(r["streamType"], out streamType);
            string uid = "radio_stream_" + id;
            ((JArray)data["stations"]).Add(new JObject { ["$type"] = "jData.broadcast.radio.StreamListItem", ["itemID"] = id, ["navigationURL"] = "./" + uid, ["navigationTargetArea"] = "radio", ["mirrors"] = new JArray(r["url"]),
                ["stream"] = new JObject { ["streamUID"] = uid, ["stationUID"] = "radio_station_" + id, ["name"] = r["name"], ["bitrate"] = bitrate, ["streamType"] = streamType, ["country"] = r["country"], ["genreNames"] = new JArray(), ["web"] = r["url"] } });
            var active = favlists.Values.FirstOrDefault(f => (bool)f["isActive"]);
            if (active != null)
            {
                ((JArray)active["items"]).Add(uid);
                FavChanged(r);
            }
            ListsChanged(r, "radio");
            return new JObject { ["streamUID"] = uid };
        }

        /// <summary>A TV station the user adds: a new programme from the posted name and address.</summary>
        private JToken AddProgram(Req r)
        {
            if (string.IsNullOrEmpty(r["name"]) || string.IsNullOrEmpty(r["url"])) throw new Fail(400, -1, "name and url are required");
            int id = ++nextId;
            string uid = "t-user-" + id;
            ((JArray)data["tvprograms"]).Add(new JObject { ["$type"] = "jData.broadcast.tv.ProgramListItem", ["itemID"] = id, ["navigationURL"] = "./" + uid, ["navigationTargetArea"] = "tv", ["url"] = r["url"],
                ["program"] = new JObject { ["programUID"] = uid, ["programName"] = r["name"], ["channelName"] = r["name"], ["episodeCount"] = 0 } });
            ListsChanged(r, "tvtab");
            return new JObject { ["itemID"] = id, ["programUID"] = uid };
        }

        /// <summary>Tells the user's clients that the lists holding the resource's items changed: the TV tab's and the dashboard's.</summary>
        private void ListsChanged(Req r, string resource)
        {
            foreach (var list in resource == "tvtab" || resource == "tvtabsublist" ? new[] { "tvtab", "dashboard" } : new[] { "dashboard" })
            {
                int revision;
                revisions.TryGetValue(list, out revision);
                PushUser(r.Session, "jData.events.List.RefreshList", new JObject { ["functionality"] = "broadcast", ["resource"] = list, ["revision"] = revision });
            }
        }

        private static int Count(Req r, string key)
        {
            int n;
            return int.TryParse(r[key], out n) && n > 0 ? n : 100;
        }
    }
}
