/*
 * Builds the query string for the dashboard's start view and its global search. DashboardAPIParams
 * collects the search text, the tile counts and the current radio, podcast and TV filters, and
 * ToQuery flattens them into one collection. DashboardAPI's two factories pass that collection to
 * GET on different paths and record which view was asked for. setItemsCount has to be called
 * before ToQuery if tile counts are to be sent.
 */
using System.Collections.Specialized;
using System.Web;

namespace IxroVex.TormeraServerAPI
{
    /// <summary>
    /// What the dashboard asks for: its base path, search text, tile counts and the current filters
    /// of the radio, podcast and TV tabs, whose items it mixes.
    /// </summary>
    public class DashboardAPIParams
    {
        public string basePath = string.Empty;
        public string query;
        public NameValueCollection radioApiParams;
        public PodcastAPI_ParametersData podcastApiParams;
        public TVProgramsAPI_ParametersData tvApiParams;
        /// <summary>
        /// Holds the tile counts until ToQuery copies them in. It starts empty, so a ToQuery call
        /// made before setItemsCount sends no count keys at all.
        /// </summary>
        private readonly NameValueCollection itemsCount = HttpUtility.ParseQueryString(string.Empty);

        public void setItemsCount(Dashboard.DashboardTilesInfo tilesInfo, bool dashboard)
        {
            // Clearing first makes each call replace the earlier counts rather than add to them.
            // Without it, NameValueCollection.Add would join a second value onto the same key,
            // separated by a comma.
            itemsCount.Clear();
            itemsCount.Add("broadcastItems", tilesInfo.BroadcastItemsTilesCount.ToString());
            // This is the only count that depends on the mode flag; the other four come straight
            // from properties.
            itemsCount.Add("artists", tilesInfo.getArtistsCount(dashboard).ToString());
            itemsCount.Add("artistTracks", tilesInfo.ArtistTracksTilesCount.ToString());
            itemsCount.Add("tracksForAnyArtist", tilesInfo.TracksForAnyArtistTilesCount.ToString());
            itemsCount.Add("compilations", tilesInfo.CompilationsTilesCount.ToString());
        }

        internal NameValueCollection ToQuery()
        {
            NameValueCollection queryParams = HttpUtility.ParseQueryString(string.Empty);
            queryParams.Add("resource", DashboardAPI.Resource);
            // The counts go in before the filter keys. The duplicate check on radio keys below
            // therefore stops a radio filter from overwriting a count.
            queryParams.Add(itemsCount);
            // An empty or null search text sends no query key. Other text is URL-encoded here, for
            // example "a b" becomes "a+b".
            if (!string.IsNullOrEmpty(query)) queryParams.Add("query", HttpUtility.UrlEncode(query));
            if (radioApiParams != null)
            {
                foreach (string key in radioApiParams.AllKeys)
                {
                    // The radio tab's own "resource" key is skipped so that "dashboard" stays the
                    // resource. Any key already present, such as a count or "query", keeps its
                    // first value.
                    if (key != "resource" && queryParams[key] == null) queryParams.Add(key, radioApiParams[key]);
                }
            }
            if (podcastApiParams != null)
            {
                if (!string.IsNullOrEmpty(podcastApiParams.primaryLanguage)) queryParams.Add("primaryLanguage", podcastApiParams.primaryLanguage);
                if (!string.IsNullOrEmpty(podcastApiParams.secondaryLanguage)) queryParams.Add("secondaryLanguage", podcastApiParams.secondaryLanguage);
                // The media type is omitted when mediaTypeToString returns empty, which is the
                // case for MediaType.All.
                if (!string.IsNullOrEmpty(podcastApiParams.mediaTypeToString())) queryParams.Add("mediaType", podcastApiParams.mediaTypeToString());
            }
            // The check is only for null, so an empty country string is still sent.
            if (tvApiParams != null && tvApiParams.tvCountry != null)
            {
                queryParams.Add("tvCountry", tvApiParams.tvCountry);
            }
            return queryParams;
        }
    }

    /// <summary>
    /// Start view (jData.dashboard.StartView) and global search (jData.globalsearch.ListView) of the dashboard.
    /// </summary>
    public class DashboardAPI : BroadcastAPI
    {
        public const string Functionality = "broadcast";
        public const string Resource = "dashboard";

        public bool IsDashboardMode { get; private set; }

        private DashboardAPI(TormeraServerBaseAPI apiBase, bool dashboardMode) : base(apiBase)
        {
            IsDashboardMode = dashboardMode;
        }

        public static DashboardAPI getDashboard(DashboardAPIParams apiParams)
        {
            // Both factories build the same query and differ only in the path and in
            // IsDashboardMode: true here, false for search.
            return new DashboardAPI(GET(Functionality, apiParams.basePath, "/broadcast/dashboard/HomeView/", apiParams.ToQuery()), true);
        }

        public static DashboardAPI search(DashboardAPIParams apiParams)
        {
            return new DashboardAPI(GET(Functionality, apiParams.basePath, "/broadcast/dashboard/SearchView/", apiParams.ToQuery()), false);
        }
    }
}
