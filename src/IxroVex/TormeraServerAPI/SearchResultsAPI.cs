/*
 * Builds track-search result requests against routes of the form media/kind/music/<uid>/<action>.
 * Each factory turns a SearchRequestData or a small hand-built dictionary into a POST body and may
 * add or override keys. It then wraps the POST in a SearchResultsAPI and returns it without
 * calling Request, and only cancelSearch sends its own request. The expectsStringResponse flag,
 * fixed at construction, makes ProcessJSON return the trimmed raw reply for cancelSearch and defer
 * to base JSON handling for the factories.
 */
using System;
using System.Collections.Generic;
using System.Web;


namespace IxroVex.TormeraServerAPI
{
    public class SearchResultsAPI : TormeraServerBaseAPI
    {
        /// <summary>
        /// Placeholders put into the path when no artist, album or genre uid is given.
        /// </summary>
        const string ARTIST_ALL = "artist_all";
        const string ALBUM_ALL = "album_all";
        const string GENRE_ALL = "genre_all";

        const string BASE_PATH = "media/kind/music/";

        /// <summary>
        /// True only for cancelSearch, whose reply is taken as plain text.
        /// </summary>
        readonly bool expectsStringResponse;

        SearchResultsAPI(TormeraServerBaseAPI apiBase, bool expectsStringResponse)
            :
            base(apiBase)
        {
            this.expectsStringResponse = expectsStringResponse;
        }


        public static SearchResultsAPI searchByArtist(string artistUID, string albumUID, SearchRequestData srData)
        {
            if (String.IsNullOrEmpty(albumUID))
            {
                albumUID = ALBUM_ALL;
            }

            // Both uids are URL-encoded, so an artist uid 'a b' with no album gives
            // media/kind/music/a+b/album_all/tracksearchresults.
            String requestPath = BuildPath(HttpUtility.UrlEncode(artistUID) + "/" + HttpUtility.UrlEncode(albumUID), "tracksearchresults");
            TormeraServerBaseAPI apiBase = POST("", requestPath, srData.ToJsonDictionary(), true);

            SearchResultsAPI api = new SearchResultsAPI(apiBase, false);

            return api;
        }

        public static SearchResultsAPI searchByArtist_getAllTracks(string artistUID, SearchRequestData srData)
        {
            // There is no album segment here: the path is
            // media/kind/music/<artist>/albumtracksearchresults.
            String requestPath = BuildPath(HttpUtility.UrlEncode(artistUID), "albumtracksearchresults");
            TormeraServerBaseAPI apiBase = POST("", requestPath, srData.ToJsonDictionary(), true);

            SearchResultsAPI api = new SearchResultsAPI(apiBase, false);

            return api;
        }

        public static SearchResultsAPI additionalSearchResults(int groupItemID, string resourceId, int? limitPerSource = null, int? limit = null)
        {
            // The body is built by hand instead of from SearchRequestData, and the limit keys
            // appear only when a value is given. For example, groupItemID 7 with limit 5 posts
            // {resource, limit: 5} to media/kind/music/item_7/additionaltracksearchresults.
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["resource"] = resourceId;
            if (limitPerSource.HasValue)
            {
                data["limitPerSource"] = limitPerSource.Value;
            }
            if (limit.HasValue)
            {
                data["limit"] = limit.Value;
            }

            String requestPath = BuildPath("item_" + groupItemID, "additionaltracksearchresults");
            TormeraServerBaseAPI apiBase = POST("", requestPath, data, true);
            SearchResultsAPI api = new SearchResultsAPI(apiBase, false);

            return api;
        }

        public static SearchResultsAPI searchByGenre(string genreUId, SearchRequestData srData, TimePeriodOrRecentness timePeriodOrRecentness)
        {
            // timePeriodOrRecentness adds its entries to this dictionary in place before it
            // becomes the body. genreUId goes into the path unencoded, with genre_all when empty.
            Dictionary<string, Object> param = srData.ToJsonDictionary();

            if (string.IsNullOrEmpty(genreUId))
            {
                genreUId = GENRE_ALL;
            }

            timePeriodOrRecentness.addTimePeriod_OR_Recentness(param);

            String requestPath = BuildPath(genreUId, "tracksearchresults");
            TormeraServerBaseAPI apiBase = POST("", requestPath, param, true);

            SearchResultsAPI api = new SearchResultsAPI(apiBase, false);

            return api;
        }


        public static SearchResultsAPI searchByTrack(string artistUID, string trackUID, SearchRequestData srData)
        {
            if (String.IsNullOrEmpty(artistUID))
            {
                artistUID = ARTIST_ALL;
            }

            // Unlike searchByArtist, the uids are joined unencoded. An empty artistUID becomes
            // artist_all, giving media/kind/music/artist_all/<track>/tracksearchresults.
            String requestPath = BuildPath(artistUID + "/" + trackUID, "tracksearchresults");
            TormeraServerBaseAPI apiBase = POST("", requestPath, srData.ToJsonDictionary(), true);

            SearchResultsAPI api = new SearchResultsAPI(apiBase, false);

            return api;
        }

        public static SearchResultsAPI searchByCompilation(string compilationUID, SearchRequestData srData)
        {
            String requestPath = BuildPath(compilationUID, "tracksearchresults");
            TormeraServerBaseAPI apiBase = POST("", requestPath, srData.ToJsonDictionary(), true);

            SearchResultsAPI api = new SearchResultsAPI(apiBase, false);

            return api;
        }

        public static SearchResultsAPI searchByStationUID(string stationUID, SearchRequestData srData, TracksOrder order)
        {
            Dictionary<string, Object> param = srData.ToJsonDictionary();
            // Overrides the order from srData with the string form of the given TracksOrder. This
            // factory also passes false as POST's fourth argument where the others pass true.
            param["order"] = ArtistBrowserAPI.TracksOrderToString(order);

            String requestPath = BuildPath(stationUID, "tracksearchresults");
            TormeraServerBaseAPI apiBase = POST("", requestPath, param, false);

            SearchResultsAPI api = new SearchResultsAPI(apiBase, false);

            return api;
        }

        public static SearchResultsAPI searchBySimilarTracks(SearchRequestData srData, String artistOrTrackUID, TimePeriodOrRecentness timePeriodOrRecentness)
        {
            Dictionary<string, Object> param = srData.ToJsonDictionary();

            // One uid segment serves for either an artist or a track, and time filter entries are
            // merged into the body as in searchByGenre.
            String requestPath = BuildPath(artistOrTrackUID, "similartracksearchresults");
            timePeriodOrRecentness.addTimePeriod_OR_Recentness(param);

            TormeraServerBaseAPI apiBase = POST("", requestPath, param, true);
            SearchResultsAPI api = new SearchResultsAPI(apiBase, false);

            return api;
        }

        public static void cancelSearch(string resourceId, int initialRevisionNr)
        {
            // Posts resource and revision to media/kind/music/cancelsearch, which has no uid
            // segment and so skips BuildPath, and sends it at once.
            Dictionary<string, Object> param = new Dictionary<string, Object>();
            param.Add("resource", resourceId);
            param.Add("revision", initialRevisionNr);

            String requestPath = BASE_PATH + "cancelsearch";
            TormeraServerBaseAPI apiBase = TormeraServerBaseAPI.POST("", requestPath, param, true);
            SearchResultsAPI api = new SearchResultsAPI(apiBase, true);

            api.Request();
        }


        protected override object ProcessJSON(String jsonString)
        {
            // Null or empty text becomes string.Empty, and anything else is returned trimmed
            // without JSON parsing.
            if (expectsStringResponse)
                return string.IsNullOrEmpty(jsonString) ? string.Empty : jsonString.Trim();
            else
                return base.ProcessJSON(jsonString);
        }

        static string BuildPath(string uid, string path)
        {
            // Plain concatenation with no encoding: BuildPath("x", "tracksearchresults") gives
            // media/kind/music/x/tracksearchresults.
            return BASE_PATH + uid + "/" + path;
        }
    }
}
