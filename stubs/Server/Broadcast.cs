// Stand-in for the product's broadcast view server (part of StandInServer, see Server.cs): the radio, podcast,
// TV and dashboard views under /3.0/{session}/broadcast/..., with the stations' filters, sort order and left
// pane, the TV programmes' country, duration, left pane and order, the station side lists, the item views under
// the base a view was served under, each session's views for back and the breadcrumbs, favours and podcast
// subscriptions, pins, blacklists, the manual station and TV programme adds, the recording jobs' stations, episodes
// and stream telemetry. Every view of a resource carries a larger revision than the one before; list changes are
// pushed as events.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    public partial class StandInServer
    {
        /// <summary>Path segments that name a view, not an item.</summary>
        private static readonly string[] ViewNames = { "", "browse", "HomeView", "SearchView", "massripping", "refresh" };
        /// <summary>The views served per session and resource (area, path, query), and the current one's place: back and next move in them, a refresh serves the current path again.</summary>
        private readonly Dictionary<string, List<Tuple<string, string, NameValueCollection>>> histories = new Dictionary<string, List<Tuple<string, string, NameValueCollection>>>();
        private readonly Dictionary<string, int> places = new Dictionary<string, int>();

        private void BroadcastRoutes()
        {
            foreach (var station in data["tvprograms"].Where(t => t["latestEpisode"] == null && t["url"] != null).ToList())
                Live((JObject)station);
            On("GET", "broadcast/radio/count", r => { var all = Items("stations", null); return new JObject { ["total_count"] = all.Count, ["filtered_count"] = Stations(r, all).Count() }; });
            On("GET", "broadcast/radio/(track_history|similar_stations|shows_and_podcasts|frequently_playing_artists)", SideList);
            On("GET", "broadcast/radio/stations_matching_artist", r => RadioView(r, "broadcast/radio/", r["artistUID"], Playing(r["artistUID"]), "jData.broadcast.radio.BrowseListView"));
            On("GET", "broadcast/tv/countries", r => View("jData.broadcast.tv.CountryListView", "tvtab", "broadcast/tv/", new JArray(Items("tvprograms", null).Select(t => (string)t["country"]).Where(c => c != null).Distinct()
                .Select(c => new JObject { ["$type"] = "jData.broadcast.tv.TvCountry", ["countryUID"] = c.ToUpperInvariant(), ["name"] = c.ToUpperInvariant() }))));
            On("GET", "broadcast/(podcast|tv)/(PodcastEpisodeList|ProgramEpisodeList)/?", r =>
            {
                string basePath = "broadcast/" + r.M.Groups[1].Value + "/" + r.M.Groups[2].Value + "/";
                if (r.M.Groups[2].Value == "PodcastEpisodeList")
                    return View("jData.broadcast.podcast.EpisodeListView", r["resource"], basePath, new JArray(Items("episodes", null).Where(e => (string)e["podcastUID"] == r["podcastUID"])
                        .Select(e => new JObject { ["$type"] = "jData.broadcast.podcast.EpisodeDetailListItem", ["itemID"] = ++nextId, ["episode"] = PodcastEpisode(e) })));
                // a programme's episodes, newest first; a station's is its live one (no date or duration)
                return View("jData.broadcast.tv.EpisodeListView", r["resource"], basePath, new JArray(Items("episodes", null).Where(e => (string)e["programUID"] == r["programUID"]).OrderByDescending(e => (string)e["displayDate"])
                    .Select(e => new JObject { ["$type"] = "jData.broadcast.tv.EpisodeDetailListItem", ["itemID"] = ++nextId, ["episode"] = new JObject { ["$type"] = e["displayDate"] != null ? "jData.broadcast.tv.ProgramEpisode" : "jData.broadcast.tv.ProgramLiveEpisode",
                        ["programEpisodeUID"] = e["episodeUID"], ["episodeName"] = e["episodeName"], ["description"] = e["description"], ["thumbnailUrl"] = e["thumbnailUrl"], ["supportsDownload"] = e["displayDate"] != null,
                        ["displayDate"] = e["displayDate"], ["durationMins"] = e["durationMins"] } })));
            });
            On("GET", "broadcast/(radio|podcast|tv|dashboard)/(.*)", r => BroadcastView(r, true));
            On("POST", "broadcast/radio/add/?", AddStation);
            On("POST", "broadcast/tv/add/?", AddProgram);
            // the stations of the recording jobs' stream uids
            On("POST", "broadcast/radio/resolve_recording_job", r => new JObject { ["$type"] = "jData.broadcast.radio.StreamsList",
                ["streams"] = new JArray(Items("stations", null).Where(s => (r.Body["items"] ?? new JArray()).Any(u => (string)u == Uid(s))).Select(s => s["stream"])) });
            On("POST", "broadcast/radio/update_recording", r => r.Body);
            On("POST", "broadcast/common/(un)?(favor|blacklist)", r =>
            {
                var ids = ((string)r["items"] ?? "").Split(',');
                var reply = Mark(r["resource"] + "/" + r.M.Groups[2].Value, r.M.Groups[1].Success, ids);
                // a podcast's subscription goes with its favour; without the flag it stays as it is
                if (r["subscribe"] != null) Mark("podcast/subscribe", r["subscribe"] != "1", ids);
                ListsChanged(r, r["resource"]);
                return reply;
            });
            // a label's id, or without one the session's current view (its path)
            On("GET", "broadcast/common/(un)?pin/(.*)", r => { var reply = Mark(r["resource"] + "/pin", r.M.Groups[1].Success, r.M.Groups[2].Value != "" ? r.M.Groups[2].Value : Current(r.Session + "/" + r["resource"])?.Item2 ?? ""); ListsChanged(r, r["resource"]); return reply; });
            On("GET", "broadcast/common/update_state/(.*)", r => Mark("state/" + r["new_state"], false, r.M.Groups[1].Value));
            On("GET", "broadcast/(pause|resume)", r => new JObject { ["resource"] = r["resource"], ["state"] = r.M.Groups[1].Value });
            On("GET", "broadcast/common/(back|next)/?", r => Move(r, r.M.Groups[1].Value == "back" ? -1 : 1));
            On("GET", "broadcast/common/(previous|spawnView)/?", r => HomeView(r, r["resource"]));
            // the addresses to play and download are on this server
            On("GET", "broadcastepisode/(.+)/episode", r =>
            {
                var episode = Find("episodes", r.M.Groups[1].Value) ?? NotFound(r);
                foreach (var key in new[] { "url", "downloadUrl" }.Where(k => ((string)episode[k] ?? "").StartsWith("/")))
                    episode[key] = BaseUrl + ((string)episode[key]).Substring(1);
                return episode;
            });
            On("GET", "broadcastepisode/subscribedepisodes", r =>
            {
                var subscribed = marks.ContainsKey("podcast/subscribe") ? marks["podcast/subscribe"] : new HashSet<string>();
                return new JObject { ["$type"] = "jData.broadcast.podcast.SubscribedEpisodes", ["episodes"] = new JArray(Items("podcasts", null).Where(p => subscribed.Contains((string)p["itemID"]))
                    .SelectMany(p => Items("episodes", null).Where(e => (string)e["podcastUID"] == Uid(p)).Select(e => new JObject { ["$type"] = "jData.broadcast.podcast.EpisodeListItem", ["itemID"] = ++nextId, ["podcast"] = p["podcast"],
                        ["episode"] = PodcastEpisode(e) }))) };
            });
            // widget links of a known stream or artist
            On("GET", "staticinfo/getobject/(.+)", r => !Items("stations", null).Concat(Items("artists", null)).Any(i => (string)(i["stream"]?["streamUID"] ?? i["artistUID"]) == r.M.Groups[1].Value) ? NotFound(r)
                : new JObject { ["webContent"] = new JObject { ["twitterWidgetUrl"] = BaseUrl + "static/twitter/" + r.M.Groups[1].Value, ["facebookWidgetUrl"] = BaseUrl + "static/facebook/" + r.M.Groups[1].Value } });
            On("POST", "draganddrop/drop/", r => r.Body);
            // stream telemetry: kept per stream
            On("GET", "broadcaststream/(.+)/mirrors", r =>
            {
                var station = Find("stations", r.M.Groups[1].Value) ?? NotFound(r);
                return new JObject { ["mirrors"] = station["mirrors"] ?? new JArray(BaseUrl + "stream/" + r.M.Groups[1].Value) };
            });
            On("POST", "broadcaststream/(.+)/(\\w+)", r => Mark("stream/" + r.M.Groups[1].Value, false, r.M.Groups[2].Value));
        }

        /// <summary>
        /// A view of broadcast/{area}/{path}, kept as the session's current view of the resource (a refresh serves the
        /// current path again, with the current query when it names none; mass recording lists are not kept), with its back state, pin and
        /// breadcrumbs. Back and next serve the kept views before and after the current one again.
        /// </summary>
        private JToken BroadcastView(Req r, bool keep)
        {
            string area = r.M.Groups[1].Value, path = r.M.Groups[2].Value;
            string resource = r["resource"] ?? (area == "tv" ? "tvtab" : area), key = r.Session + "/" + resource;
            bool refresh = Regex.IsMatch(path, "(^|/)refresh/?$");
            if (refresh)
            {
                var current = Current(key);
                path = current?.Item2 ?? "browse/HomeView/";
                if (string.IsNullOrEmpty(r["query"]) && current?.Item3["query"] != null)
                    r.Query = new NameValueCollection(r.Query) { ["query"] = current.Item3["query"] };
            }
            var view = (JObject)ViewOf(r, area, path, resource);
            if (keep && !refresh && !path.StartsWith("massripping/"))
            {
                List<Tuple<string, string, NameValueCollection>> views;
                if (!histories.TryGetValue(key, out views)) histories[key] = views = new List<Tuple<string, string, NameValueCollection>>();
                int place = places.ContainsKey(key) ? places[key] + 1 : 0;
                views.RemoveRange(place, views.Count - place);
                views.Add(Tuple.Create(area, path, new NameValueCollection(r.Query)));
                places[key] = place;
            }
            view["isBackEnabled"] = places.ContainsKey(key) && places[key] > 0;
            view["isPinned"] = marks.ContainsKey(resource + "/pin") && (marks[resource + "/pin"].Contains(path) || marks[resource + "/pin"].Contains((string)Named(path.TrimEnd('/').Split('/').Last())?["itemID"] ?? "")) ? 1 : 0;
            view["breadcrumbs"] = Breadcrumbs(area, path, r["query"]);
            return view;
        }

        private Tuple<string, string, NameValueCollection> Current(string key)
        {
            return places.ContainsKey(key) ? histories[key][places[key]] : null;
        }

        /// <summary>The kept view step places before (-1) or after (1) the current one, now the current one; home when there is none.</summary>
        private JToken Move(Req r, int step)
        {
            string key = r.Session + "/" + r["resource"];
            if (!places.ContainsKey(key) || places[key] + step < 0 || places[key] + step >= histories[key].Count)
                return HomeView(r, r["resource"]);
            var view = histories[key][places[key] += step];
            var kept = new Req { Method = "GET", Session = r.Session, Path = "broadcast/" + view.Item1 + "/" + view.Item2, Query = view.Item3, Body = new JObject() };
            kept.M = Regex.Match(kept.Path, "^broadcast/(radio|podcast|tv|dashboard)/(.*)$");
            return BroadcastView(kept, false);
        }

        /// <summary>The station, podcast, programme, genre, country or artist with that uid, or null.</summary>
        private JToken Named(string uid)
        {
            return new[] { "stations", "podcasts", "tvprograms", "genres", "countries", "artists" }.SelectMany(set => data[set]).FirstOrDefault(i => Uid(i) == uid);
        }

        /// <summary>The labels of the path's views from the home view to this one: a view name, or the name of the item its uid names.</summary>
        private JArray Breadcrumbs(string area, string path, string query)
        {
            var crumbs = new JArray();
            string prefix = "/broadcast/" + area + "/";
            foreach (var segment in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                prefix += segment + "/";
                var item = Named(segment);
                string text = segment == "HomeView" ? "Home" : segment == "SearchView" ? query : item == null ? (favlists.ContainsKey(segment) ? (string)favlists[segment]["name"] : null)
                    : (string)(item["stream"]?["name"] ?? item["podcast"]?["podcastName"] ?? item["program"]?["programName"] ?? item["genre"] ?? item["name"] ?? item["artist"]);
                if (text != null)
                    crumbs.Add(new JObject { ["$type"] = "jData.broadcast.Label", ["itemID"] = ++nextId, ["text"] = text, ["navigationURL"] = segment == "SearchView" ? prefix + "?query=" + Uri.EscapeDataString(query ?? "") : prefix.TrimEnd('/') + (item == null ? "/" : ""),
                        ["navigationTargetType"] = "browse", ["navigationTargetArea"] = area });
            }
            return crumbs;
        }

        /// <summary>
        /// The view of broadcast/{area}/{path}: a path ending in an item's uid is that item's view (served under
        /// any base), one ending in a view name or under genre/, country/ or favlist/ is a list, others 404.
        /// </summary>
        private JToken ViewOf(Req r, string area, string path, string resource)
        {
            int cut = path.LastIndexOf('/') + 1;
            string basePath = "broadcast/" + area + "/" + path.Substring(0, cut), last = path.Substring(cut);
            var segments = path.Split('/');
            string parent = segments.Length > 1 ? segments[segments.Length - 2] : null;
            var single = ViewNames.Contains(last) ? null : Single(r, area, basePath, last);
            if (single == null && !ViewNames.Contains(last) && parent != "genre" && parent != "country" && parent != "favlist")
                return NotFound(r);
            if (single != null)
                return single;
            bool search = segments.Contains("SearchView");
            switch (area)
            {
                case "podcast":
                    var podcasts = View("jData.broadcast.podcast.BrowseListView", resource, basePath, Items("podcasts", r["query"]));
                    podcasts["query"] = r["query"];
                    return podcasts;
                case "tv":
                    return TVView(r, resource, basePath);
                case "dashboard":
                    var view = View(search ? "jData.globalsearch.ListView" : "jData.dashboard.StartView", resource, basePath,
                        new JArray(Items("stations", r["query"]).Concat(Items("podcasts", r["query"])).Concat(Items("tvprograms", r["query"])).Take(Limit(r, "broadcastItems"))));
                    view["artists"] = new JArray(Items("artists", r["query"]).Take(Limit(r, "artists")));
                    view["compilations"] = new JArray(Items("compilations", r["query"]).Take(Limit(r, "compilations")));
                    if (search)
                    {
                        view["tracks"] = new JArray(Items("tracks", r["query"]).Take(Limit(r, "artistTracks")));
                        view["tracksForAnyArtist"] = new JArray(Items("tracks", r["query"]).Take(Limit(r, "tracksForAnyArtist")));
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

        /// <summary>
        /// A TV list: the programmes of the request's country (ZZ or none: all; a programme without one is in every
        /// country) and minimal duration (a live one has none) and of the left pane's selected channels, genres or dates,
        /// in its order, with its query and the left pane of its mode (a request that names none gets the channels, the
        /// server deciding the pane; an unknown mode none).
        /// </summary>
        private JObject TVView(Req r, string resource, string basePath)
        {
            string mode = r["leftSideMode"] == null ? "channelName" : new[] { "channelName", "genreName", "date" }.Contains(r["leftSideMode"]) ? r["leftSideMode"] : null, country = r["tvCountry"];
            Func<JToken, string> side = t => mode == "genreName" ? (string)t["program"]["genreName"] : mode == "date" ? (string)t["latestEpisode"]?["displayDate"] : (string)t["program"]["channelName"];
            int min;
            int.TryParse(r["minDuration"], out min);
            var programs = Items("tvprograms", r["query"]).Where(t => (string.IsNullOrEmpty(country) || country == "ZZ" || t["country"] == null || string.Equals((string)t["country"], country, StringComparison.OrdinalIgnoreCase))
                && ((int?)t["latestEpisode"]?["durationMins"] ?? min) >= min).ToList();
            // a left pane entry's id is its place among all programmes' entries
            var entries = Items("tvprograms", null).Select(side).Where(e => e != null).Distinct().ToList();
            var selected = mode == null ? new List<string>() : (r["leftSideItems"] ?? "").Split(',').Select(id => { int i; return int.TryParse(id, out i) && i > 400 && i <= 400 + entries.Count ? entries[i - 401] : null; }).Where(e => e != null).ToList();
            var shown = programs.Where(t => selected.Count == 0 || selected.Contains(side(t)));
            shown = r["orderBy"] == "NAME" ? shown.OrderBy(t => (string)t["program"]["programName"], StringComparer.OrdinalIgnoreCase)
                : r["orderBy"] == "DATE" ? shown.OrderByDescending(t => (string)t["latestEpisode"]?["displayDate"] ?? "") : shown.OrderByDescending(t => (int?)t["ranking"] ?? 0);
            var view = View("jData.broadcast.tv.BrowseListView", resource, basePath, new JArray(shown));
            view["query"] = r["query"];
            view["leftSideMode"] = mode ?? "none";
            view["leftSideItems"] = new JArray(mode == null ? Enumerable.Empty<JObject>() : entries.Where(e => programs.Any(t => side(t) == e)).Select(e => new JObject { ["$type"] = mode == "genreName" ? "jData.broadcast.tv.Genre" : mode == "date" ? "jData.broadcast.tv.Date" : "jData.broadcast.tv.Channel",
                ["itemID"] = 401 + entries.IndexOf(e), ["text"] = e, ["count"] = programs.Count(t => side(t) == e) }));
            view["leftSideSelectedItems"] = new JArray(selected.Select(e => 401 + entries.IndexOf(e)));
            return view;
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
                    && Matches(s["stream"], r["query"]);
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
            return (data["stationLists"]?[streamUID]?["track_history"] ?? new JArray()).Select(h => Find("tracks", (string)h["trackUID"])).Where(t => t != null);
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
                case "tvtab": case "tvtabsublist": return TVView(r, resource, "broadcast/tv/browse/HomeView/");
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
            var program = new JObject { ["$type"] = "jData.broadcast.tv.ProgramListItem", ["itemID"] = id, ["navigationURL"] = "./" + uid, ["navigationTargetArea"] = "tv", ["url"] = r["url"],
                ["program"] = new JObject { ["programUID"] = uid, ["programName"] = r["name"], ["channelName"] = r["name"], ["episodeCount"] = 0 } };
            ((JArray)data["tvprograms"]).Add(program);
            Live(program);
            ListsChanged(r, "tvtab");
            return new JObject { ["itemID"] = id, ["programUID"] = uid };
        }

        /// <summary>A TV station (a programme with an address and no episode) gets its live episode, played and downloaded from its address.</summary>
        private void Live(JObject program)
        {
            string uid = Uid(program) + "-live";
            program["latestEpisode"] = new JObject { ["programEpisodeUID"] = uid, ["episodeName"] = "Live" };
            ((JArray)data["episodes"]).Add(new JObject { ["$type"] = "jData.broadcast.tv.EpisodeDownload", ["episodeUID"] = uid, ["programUID"] = Uid(program), ["programName"] = program["program"]["programName"],
                ["episodeName"] = "Live", ["url"] = program["url"], ["downloadUrl"] = program["url"] });
        }

        /// <summary>A podcast episode as the client reads it, from data.json's episode download.</summary>
        private static JObject PodcastEpisode(JToken e)
        {
            return new JObject { ["episodeUID"] = e["episodeUID"], ["episodeName"] = e["episodeName"], ["episodeDescription"] = e["episodeDescription"], ["displayPubDate"] = e["displayPubDate"] };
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

        private static int Limit(Req r, string key)
        {
            int n;
            return int.TryParse(r[key], out n) && n > 0 ? n : 100;
        }
    }
}
