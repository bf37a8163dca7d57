/*
 * Turns the podcast tab's filter and paging state into GET requests for the browse views.
 * PodcastAPI_ParametersData holds that state. paramsToNameValueCollection converts it into query
 * parameters, and navigateTo joins those with a relative path under the "broadcast" functionality.
 * Each public entry point picks a path. search also writes its text into the shared parameters
 * object, and setPinningState sends the same parameters to the inherited pin and unpin calls.
 */
using System.Collections.Specialized;
using System.Web;

namespace IxroVex.TormeraServerAPI
{
    /// <summary>
    /// Language, media and paging state of the podcast tab, sent as query parameters with each request.
    /// </summary>
    public class PodcastAPI_ParametersData
    {
        public enum MediaType { All, Audio, Video }

        public string basePath = string.Empty;
        public string primaryLanguage = string.Empty;
        public string secondaryLanguage = string.Empty;
        public MediaType mediaType = MediaType.All;
        public string query { get; set; }
        /// <summary>
        /// Passed to addTilesModeToParams with every request. It starts at one column.
        /// </summary>
        public int tilesColumnCount = 1;

        /// <summary>
        /// All gives an empty string: no media filter is sent.
        /// </summary>
        public string mediaTypeToString()
        {
            switch (mediaType)
            {
                case MediaType.Audio:
                    return "audio";
                case MediaType.Video:
                    return "video";
                default:
                    return string.Empty;
            }
        }
    }

    public class PodcastAPI : BroadcastAPI
    {
        public static string ResourceName = @"podcast";
        public static string ResourceName_sublists = @"podcastsublist";

        PodcastAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
        {
        }

        public static PodcastAPI navigateHome(PodcastAPI_ParametersData dataFromGUI)
        {
            return navigateTo("/broadcast/podcast/browse/HomeView/", dataFromGUI);
        }

        public static PodcastAPI navigate(string uri, PodcastAPI_ParametersData dataFromGUI)
        {
            return navigateTo(uri, dataFromGUI);
        }

        public static PodcastAPI refresh(PodcastAPI_ParametersData dataFromGUI)
        {
            PodcastAPI api = navigateTo("/broadcast/podcast/browse/refresh/", dataFromGUI);
            // The request type is set after construction. The refresh path therefore carries the
            // same parameters as a normal navigation and differs only in this marker.
            api.RequestType = eRequestType.refreshRequest;
            return api;
        }

        public static PodcastAPI search(string searchText, PodcastAPI_ParametersData dataFromGUI)
        {
            // The text is stored on the caller's parameters object rather than on a copy. Later
            // requests made with the same object also send it as "query" until it is cleared.
            dataFromGUI.query = searchText;
            return navigateTo("/broadcast/podcast/browse/HomeView/SearchView/", dataFromGUI);
        }

        public static PodcastAPI podcastEpisodeList(string podcastUID, PodcastAPI_ParametersData dataFromGUI)
        {
            // Passing a uid switches the resource to the sublist one and adds "podcastUID". See
            // paramsToNameValueCollection.
            return navigateTo("/broadcast/podcast/PodcastEpisodeList/", dataFromGUI, podcastUID);
        }

        /// <summary>
        /// Pins or unpins an item (or, without an id, the current view); true when the server accepted it.
        /// </summary>
        public static bool setPinningState(int? itemID, bool pinState, PodcastAPI_ParametersData dataFromGUI)
        {
            // A null uid builds the main "podcast" resource parameters, which are the same ones a
            // navigation would send.
            NameValueCollection queryParams = paramsToNameValueCollection(dataFromGUI, null);
            BroadcastAPI api = pinState ? PinItem(itemID, queryParams) : UnPinItem(itemID, queryParams);
            api.Request();
            return api.Error == null;
        }

        private static NameValueCollection paramsToNameValueCollection(PodcastAPI_ParametersData dataFromGUI, string podcastUid4EpisodesList)
        {
            NameValueCollection queryparams = HttpUtility.ParseQueryString(string.Empty);
            // A null or empty uid selects "podcast". Any other value selects "podcastsublist" and
            // also sends that uid.
            if (string.IsNullOrEmpty(podcastUid4EpisodesList))
            {
                queryparams.Add(@"resource", ResourceName);
            }
            else
            {
                queryparams.Add(@"resource", ResourceName_sublists);
                queryparams.Add(@"podcastUID", podcastUid4EpisodesList);
            }
            // Empty language strings are left out. With the default field values only the
            // resource, the sublist flag and the tile mode are sent.
            if (!string.IsNullOrEmpty(dataFromGUI.primaryLanguage)) queryparams.Add("primaryLanguage", dataFromGUI.primaryLanguage);
            if (!string.IsNullOrEmpty(dataFromGUI.secondaryLanguage)) queryparams.Add("secondaryLanguage", dataFromGUI.secondaryLanguage);
            string mediaType = dataFromGUI.mediaTypeToString();
            if (!string.IsNullOrEmpty(mediaType)) queryparams.Add("mediaType", mediaType);
            if (!string.IsNullOrEmpty(dataFromGUI.query)) queryparams.Add(@"query", HttpUtility.UrlEncode(dataFromGUI.query));
            // bool.ToString gives "False", so every podcast request explicitly asks for no
            // sublists.
            queryparams.Add(KEY_INCLUDE_SUBLISTS, false.ToString());
            addTilesModeToParams(queryparams, dataFromGUI.tilesColumnCount);
            return queryparams;
        }

        private static PodcastAPI navigateTo(string relativeUri, PodcastAPI_ParametersData dataFromGUI, string podcastUid4EpisodesList = null)
        {
            // Builds the query on each call from the current state of dataFromGUI, so any change
            // to that object shows up in the next request.
            return new PodcastAPI(GET(FUNCTIONALITY, dataFromGUI.basePath, relativeUri, paramsToNameValueCollection(dataFromGUI, podcastUid4EpisodesList)));
        }
    }
}
