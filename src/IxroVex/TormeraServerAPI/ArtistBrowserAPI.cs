/*
 * Static wrappers for a music-browsing server's "media/kind/music/" endpoints. Each method checks
 * its inputs, builds query parameters (or a dictionary body for POST), wraps the inherited GET or
 * POST result in a new ArtistBrowserAPI, calls Request, and casts Response to the expected result
 * type with `as`. A missing required input returns null before any request is sent, and a response
 * of another type also comes back as null. Single-item lookups reuse the list calls and take
 * element 0 of `data`. Any non-empty resource string is forwarded as a "resource" parameter.
 */
#pragma warning disable 1591, 0618

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Web;
using IxroVex.TormeraServerAPI.RequestParams;
using fastJSON;
using MOP;

namespace IxroVex.TormeraServerAPI
{
    /// <summary>
    /// Instances exist only to carry one request each; every public member is static and creates
    /// its own instance through the private constructor.
    /// </summary>
    public class ArtistBrowserAPI : TormeraServerBaseAPI
    {
        /// <summary>
        /// Fallback genre segment that getAlbumsOfArtist and getGenreCompilations put into the URL
        /// path when the caller passes a null or empty genre UID.
        /// </summary>
        public const string GENRE_ALL = "genre_all";
        public const string YEAR_ALL = "year_all";
        public const string YEAR_NOW = "year_now";
        /// <summary>
        /// Prefix of every request path in this class; endpoint names or UID segments are appended
        /// directly, so the trailing slash is required.
        /// </summary>
        const string BASE_PATH = "media/kind/music/";

        /// <summary>
        /// Every construction in this class passes one argument, so this keeps the default Others.
        /// </summary>
        ArtistRequestType artistRequestType = ArtistRequestType.Others;

        ArtistBrowserAPI(TormeraServerBaseAPI apiBase, ArtistRequestType artistRequestType = ArtistRequestType.Others) : base(apiBase)
        {
            this.artistRequestType = artistRequestType;
        }

        /// <summary>
        /// Bitwise test that all bits of flag are set in value. For value = Artists|Stations,
        /// hasType(value, Artists) is true and hasType(value, Genre) is false; a zero flag always
        /// yields true.
        /// </summary>
        static bool hasType(Proposals value, Proposals flag)
        {
            return (flag == (value & flag));
        }

        /// <summary>
        /// Returns null for a null or empty prefix without contacting the server; otherwise one
        /// proposals request whose categories come from the requestTypes flags.
        /// </summary>
        public static jData.media.SearchProposalResults getProposalsByName(
            string prefixString,
            int limit,
            Proposals requestTypes,
            bool onlyMatchingConcepts)
        {
            if (String.IsNullOrEmpty(prefixString))
            {
                return null;
            }

            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);
            // The prefix is URL-encoded here, before it goes into the collection handed to GET.
            parms.Add("name", HttpUtility.UrlEncode(prefixString));
            parms.Add("limit", limit.ToString());
            // bool.ToString gives "True"/"False" for these category flags; only
            // onlyMatchingConcepts below is lowercased to "true"/"false".
            parms.Add("artists", hasType(requestTypes, Proposals.Artists).ToString());
            parms.Add("tracks", hasType(requestTypes, Proposals.ArtistTracks).ToString());
            parms.Add("tracksForAnyArtist", hasType(requestTypes, Proposals.TracksForAnyArtist).ToString());
            parms.Add("compilations", hasType(requestTypes, Proposals.Compilations).ToString());
            parms.Add("stations", hasType(requestTypes, Proposals.Stations).ToString());
            parms.Add("genres", hasType(requestTypes, Proposals.Genre).ToString());
            // Super-genres are always turned off and the well-known restriction always turned on;
            // callers cannot change either.
            parms.Add("superGenres", "false");
            parms.Add("onlyMatchingConcepts", onlyMatchingConcepts.ToString().ToLower());
            parms.Add("moreThanOneOnlyIfWellKnown", "true");

            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + "proposalsbyname", null, parms));
            request.Request();

            return request.Response as jData.media.SearchProposalResults;
        }

        /// <summary>
        /// Makes a logo path absolute by prefixing the current session's server base; an empty path
        /// gives String.Empty rather than null, so the result can be assigned directly.
        /// </summary>
        public static string getStationLogo(string absolutePath)
        {
            if (String.IsNullOrEmpty(absolutePath))
            {
                return String.Empty;
            }

            return GetCurrentSession().TormeraServer + absolutePath;
        }

        /// <summary>
        /// Name search for artists; null when the name is empty, otherwise the ArtistResultSet, or
        /// null if the response has another type.
        /// </summary>
        public static jData.media.ArtistResultSet getArtistsByNameData(
            string artistName,
            int limit,
            string resource, bool onlyMatchingConcepts)
        {
            if (String.IsNullOrEmpty(artistName))
            {
                return null;
            }

            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);
            parms.Add("name", HttpUtility.UrlEncode(artistName));
            parms.Add("onlyMatchingConcepts", onlyMatchingConcepts ? "true" : "false");
            parms.Add("limit", limit.ToString());
            if (!String.IsNullOrEmpty(resource))
                parms.Add("resource", resource);

            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + "artistsbyname", null, parms));
            request.Request();

            return request.Response as jData.media.ArtistResultSet;
        }

        /// <summary>
        /// Queries albumsbynames with limit 1 and returns the first album's UID, or null when
        /// either name is empty or the server finds nothing.
        /// </summary>
        public static string getArtistAlbumUID(string artistName, string albumName, string resource)
        {
            if (String.IsNullOrEmpty(artistName) || String.IsNullOrEmpty(albumName))
            {
                return null;
            }

            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);
            parms.Add("artistname", HttpUtility.UrlEncode(artistName));
            parms.Add("albumname", HttpUtility.UrlEncode(albumName));
            parms.Add("limit", "1");
            if (!String.IsNullOrEmpty(resource))
            {
                parms.Add("resource", resource);
            }

            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + "albumsbynames", null, parms));
            request.Request();

            jData.media.AlbumResultSet response = request.Response as jData.media.AlbumResultSet;
            if (response != null && response.data != null && response.data.Count > 0)
            {
                return response.data[0].albumUID;
            }
            return null;
        }

        /// <summary>
        /// Uses the same albumsbynames endpoint as getArtistAlbumUID, but sends trackname instead
        /// of albumname, and returns the whole first Album instead of its UID.
        /// </summary>
        public static jData.media.Album getAlbumOfTrack(string artistName, string trackName, string resource)
        {
            if (String.IsNullOrEmpty(artistName) || String.IsNullOrEmpty(trackName))
            {
                return null;
            }

            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);
            parms.Add("artistname", HttpUtility.UrlEncode(artistName));
            parms.Add("trackname", HttpUtility.UrlEncode(trackName));
            parms.Add("limit", "1");
            if (!String.IsNullOrEmpty(resource))
            {
                parms.Add("resource", resource);
            }

            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + "albumsbynames", null, parms));
            request.Request();

            jData.media.AlbumResultSet response = request.Response as jData.media.AlbumResultSet;
            if (response != null && response.data != null && response.data.Count > 0)
            {
                return response.data[0];
            }
            return null;
        }

        /// <summary>
        /// Takes the first of at most one proposal, so the result is the server's best match and
        /// may differ in spelling or case from the inputs.
        /// </summary>
        public static jData.media.Track getArtistTrack(
            string artistName, string trackName, bool onlyMatchingConcepts)
        {
            jData.media.TrackResultSet trackResultSet = getArtistTrackProposals(artistName, trackName, 1, onlyMatchingConcepts);
            if (trackResultSet != null && trackResultSet.data != null && trackResultSet.data.Count > 0)
            {
                return trackResultSet.data[0];
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive equality on both artist and title; a null track never matches.
        /// </summary>
        static bool matchesExactTrackArtistAndTitle(jData.media.Track track, string artistName, string trackName)
        {
            return (track != null) &&
            String.Compare(artistName, track.artist, true) == 0 &&
            String.Compare(trackName, track.title, true) == 0;
        }

        /// <summary>
        /// Asks for two non-strict proposals and returns the first whose artist and title equal the
        /// inputs ignoring case. For "abba"/"sos", a proposal with artist "ABBA" and title "SOS" is
        /// returned; if neither proposal matches, the result is null.
        /// </summary>
        public static jData.media.Track getArtistTrack_matchEXACT(
            string artistName, string trackName)
        {
            jData.media.TrackResultSet trackResultSet = getArtistTrackProposals(artistName, trackName, 2, false);
            if (trackResultSet != null && trackResultSet.data != null && trackResultSet.data.Count > 0)
            {
                foreach (var track in trackResultSet.data)
                {
                    if (matchesExactTrackArtistAndTitle(track, artistName, trackName))
                        return track;
                }
            }
            return null;
        }


        /// <summary>
        /// Shared by both getArtistTrack variants; null when either name is empty.
        /// </summary>
        public static jData.media.TrackResultSet getArtistTrackProposals(
            string artistName, string trackName, int limit,
            bool onlyMatchingConcepts)
        {
            if (String.IsNullOrEmpty(artistName) || String.IsNullOrEmpty(trackName))
            {
                return null;
            }

            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);
            parms.Add("artistname", HttpUtility.UrlEncode(artistName));
            parms.Add("trackname", HttpUtility.UrlEncode(trackName));
            parms.Add("onlyMatchingConcepts", onlyMatchingConcepts ? "true" : "false");
            parms.Add("limit", limit.ToString());

            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + "tracksbynames", null, parms));
            request.Request();

            return request.Response as jData.media.TrackResultSet;
        }

        /// <summary>
        /// Albums of one artist, optionally narrowed to a genre; the genre is a path segment, not a
        /// query parameter.
        /// </summary>
        public static jData.media.AlbumResultSet getAlbumsOfArtist(string artistUID, string genreUID)
        {
            if (String.IsNullOrEmpty(artistUID))
            {
                return null;
            }

            // let the server deal with unknown, invalid or missung genrenUID; simply pass on
            // use "genre_all" as a fall back when none is provided

            if (string.IsNullOrEmpty(genreUID))
            {
                genreUID = GENRE_ALL;
            }

            // Path example: artistUID "a1" with no genre gives
            // "media/kind/music/genre_all/a1/albums".
            ArtistBrowserAPI request = new ArtistBrowserAPI(
                GET(string.Empty, BASE_PATH + genreUID + "/" + artistUID + "/albums"));
            request.Request();

            return request.Response as jData.media.AlbumResultSet;
        }
           
        /// <summary>
        /// Maps each TracksOrder value to its server keyword. An unknown value fails the assertion
        /// in debug builds and returns "internal failure" in release builds.
        /// </summary>
        public static string TracksOrderToString(TracksOrder order)
        {
            switch (order)
            {
                case TracksOrder.Importance:
                    return "importance";
                case TracksOrder.Alphabetical:
                    return "alphabetical";
                case TracksOrder.TrackNumber:
                    return "tracknumber";
                case TracksOrder.Recentness:
                    return "recentness";
                default:
                    Debug.Assert(false, "unknown oder " + order);
                    return "internal failure";
            }
        }

        /// <summary>
        /// A non-positive maxCount returns null without a request. genreUID is put into the path
        /// unchecked, so a null UID yields "media/kind/music//artists".
        /// </summary>
        public static jData.media.ArtistResultSet getArtistsOfGenreOrFavlist(
            string genreUID, string resource, int maxCount)
        {
            if (maxCount <= 0)
            {
                return null;
            }

            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);
            parms.Add("limit", maxCount.ToString());

            if (!String.IsNullOrEmpty(resource))
                parms.Add("resource", resource);

            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + genreUID + "/artists", null, parms));
            request.Request();

            return request.Response as jData.media.ArtistResultSet;
        }

        /// <summary>
        /// Out-of-range counts are clamped to 100: 0 or 250 becomes 100, while 50 is sent as is.
        /// </summary>
        public static jData.media.ArtistResultSet getSimilarArtists(
            string uid, string resource, string zoomLevel, int maxCount, bool includeSelf)
        {
            if (String.IsNullOrEmpty(uid))
            {
                return null;
            }

            if (maxCount <= 0 || maxCount > 100)
            {
                maxCount = 100;
            }

            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);
            parms.Add("limit", maxCount.ToString());
            // zoomLevel is sent as the "importance" parameter exactly as given, with no
            // validation.
            parms.Add("importance", zoomLevel);

            if (!String.IsNullOrEmpty(resource))
                parms.Add("resource", resource);

            // Sent as "True" or "False" via bool.ToString.
            parms.Add("includeSelf", includeSelf.ToString());

            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + uid + "/similar", null, parms));
            request.Request();

            return request.Response as jData.media.ArtistResultSet;
        }

        /// <summary>
        /// Has no early-out: the genre list is requested even without a resource.
        /// </summary>
        public static jData.media.GenreResultSet getAllGenres(string resource)
        {
            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);

            if (!String.IsNullOrEmpty(resource))
                parms.Add("resource", resource);

            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + "genres", null, parms));
            request.Request();

            return request.Response as jData.media.GenreResultSet;
        }

        /// <summary>
        /// Uploads a local collection as a list of single-entry maps from escaped artist name to
        /// escaped genre to count string, e.g. artist "X" with rock 3 gives {"X": {"rock": "3"}}.
        /// Returns true only when Request returns null and no error is set.
        /// </summary>
        public static bool useOwnCollection(List<ArtistGenreCount> artists, string resource)
        {
            var parms = new Dictionary<string, object>();
            var collection = new List<Dictionary<string, Dictionary<string, string>>>();
            foreach (var artist in artists)
            {
                var item = new Dictionary<string, Dictionary<string, string>>();
                // ToDictionary throws if two genres of one artist are equal after escaping, which
                // aborts the call before anything is posted.
                item.Add(JsonSerializerUtil.EscapeString(artist.artist),
                    artist.genreCountList.ToDictionary(
                        genreCount => JsonSerializerUtil.EscapeString(genreCount.genre),
                        genreCount => genreCount.count.ToString()));
                collection.Add(item);
            }
            // Added even when null or empty, unlike the GET methods, which skip an empty resource.
            parms.Add("resource", resource);
            parms.Add("collection", collection);
            var request = new ArtistBrowserAPI(POST(string.Empty, BASE_PATH + "usecollection", parms,
                true));

            // the request returns nothing (null) and no error is set on success - the default implementation of
            // request() tries to de-serialize nothing into null and fails with an error ...

            bool usingOwnCollection = request.Request() == null && request.Error == null;   // no error and no response ==> success
            return usingOwnCollection;
        }

        /// <summary>
        /// POSTs the artist names, resource and limit; the limit goes in as an int, not a string,
        /// and the response is cast to ArtistResultSet.
        /// </summary>
        public static jData.media.ArtistResultSet ownCollectionStartArtists(List<string> artists, string resource, 
            int limit)
        {
            var parms = new Dictionary<string, object>();
            parms.Add("resource", resource);
            parms.Add("limit", limit);
            parms.Add("collection", artists);
   
            var request = new ArtistBrowserAPI(POST(string.Empty, BASE_PATH + "startartists", parms,
                true));
            request.Request();
            return request.Response as jData.media.ArtistResultSet;
        }

        /// <summary>
        /// POSTs a list of names and expects an ArtistResultMap, not the ArtistResultSet that the
        /// single-name search returns.
        /// </summary>
        public static jData.media.ArtistResultMap getArtistsByNames(List<string> artists)
        {
            var parms = new Dictionary<string, object>();
            parms.Add("collection", artists);

            var request = new ArtistBrowserAPI(POST(string.Empty, BASE_PATH + "artistsbynames", parms,
                true));
            request.Request();
            return request.Response as jData.media.ArtistResultMap;
        }

        /// <summary>
        /// gets a list of compilations similar to the track or artist per string artistOrTrackUID
        /// </summary>
        /// <param name="artistOrTrackUID">can be a trackUID or an artistUID</param>
        /// <returns></returns>
        public static jData.media.CompilationResultSet getSimilarCompilations(
            string artistOrTrackUID, TimePeriodOrRecentness timePeriodOrRecentness, int limit = 100)
        {
            // A negative limit leaves the parameter out, so the server decides; the default is
            // 100.
            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);
            if (limit >= 0)
            {
                parms.Add("limit", String.Format("{0}", limit));
            }
            // The time-period or recentness choice is added as query parameters here, whereas the
            // genre and chart calls put the period into the path.
            timePeriodOrRecentness.addTimePeriod_OR_Recentness(parms);
            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty,
                BASE_PATH + artistOrTrackUID + "/similarcompilations", null, parms));
            request.Request();
            return request.Response as jData.media.CompilationResultSet;
        }

        /// <summary>
        /// gets a list of compilations of the genre per string genreUId
        /// </summary>
        /// <param name="genreUId">a genreUID; "genre_all" is used when none is provided</param>
        /// <returns></returns>
        public static jData.media.CompilationResultSet getGenreCompilations(
            string genreUId, TimePeriodOrRecentness timePeriodOrRecentness)
        {
            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);
            // Only recentness goes into the query; the time period or year goes into the path
            // below.
            timePeriodOrRecentness.addRecentnessToParams(parms);

            if (string.IsNullOrEmpty(genreUId))
            {
                genreUId = GENRE_ALL;
            }
            string date = timePeriodOrRecentness.getTimePeriodOrYearAll();

            // Path example: no genre and a date segment of "year_all" gives
            // "media/kind/music/genre_all/year_all/compilations".
            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + genreUId + "/" + date + "/compilations", null, parms));
            request.Request();
            return request.Response as jData.media.CompilationResultSet;
        }

        /// <summary>
        /// gets a list of compilations from the top charts
        /// </summary>
        /// <returns></returns>
        public static jData.media.CompilationResultSet getCompilations(
            TimePeriodOrRecentness timePeriodOrRecentness)
        {
            // Charts take no query parameters; only the period segment in front of "/charts"
            // selects them.
            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty,
                BASE_PATH + timePeriodOrRecentness.getTimePeriodOrYearAll() + "/charts"));
            request.Request();
            return request.Response as jData.media.CompilationResultSet;
        }

        /// <summary>
        /// gets the first compilation with the highest chart position from a list of compilations
        /// </summary>
        public static string getTopChartsFirstCompilation(TimePeriodOrRecentness timePeriodOrRecentness)
        {
            // The first entry of the chart list is taken as the highest-ranked one, so this relies
            // on the server's ordering.
            jData.media.CompilationResultSet compilations = getCompilations(timePeriodOrRecentness);
            if (compilations != null && compilations.data != null && compilations.data.Count > 0)
            {
                return compilations.data[0].compilationUID;
            }
            return null;
        }

        /// <summary>
        /// Sends the close request and discards any response or error, so callers get no signal of
        /// failure.
        /// </summary>
        public static void closeResource(string resource)
        {
            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);

            if (!String.IsNullOrEmpty(resource))
                parms.Add("resource", resource);

            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + "close", null, parms));
            request.Request();
        }

        /// <summary>
        /// returns if the player can play a track of the resource in question.
        /// if the station is a radio station, this will resolve the according track.
        /// if the station has a track limit, this will be counted down.
        /// 
        /// the thing does no longer return track tags since the player does no longer
        /// use them at all. :^)
        /// </summary>
        /// <param name="fullName">of a radio station, compilation or track</param>
        /// <param name="source">where the fullName came from - used mostly for tracks where server cannot distinguish between a custom list and the track library</param>
        /// <returns></returns>
        public static jData.media.TrackTags getMusicTrackTags(string fullName, string source)
        {
            // An empty name returns null without a request.
            if (String.IsNullOrEmpty(fullName))
            {
                return null;
            }

            NameValueCollection parms = HttpUtility.ParseQueryString(String.Empty);
            parms.Add("fullName", HttpUtility.UrlEncode(fullName));
            // source is URL-encoded like fullName but is not checked for empty before it is added.
            parms.Add("source", HttpUtility.UrlEncode(source)); // for testing purposes

            ArtistBrowserAPI request = new ArtistBrowserAPI(GET(String.Empty, BASE_PATH + "ismusic", null, parms));

            // Per the summary, this request both resolves a radio station's track and counts down
            // a station's track limit, so each call has a server-side effect and should not be
            // repeated just to read the result.
            request.Request();

            return request.Response as jData.media.TrackTags;
        }
    } // class
} // namespace
