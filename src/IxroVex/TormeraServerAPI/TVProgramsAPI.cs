/*
 * Turns the TV-programs view state held in TVProgramsAPI_ParametersData into GET requests, and
 * adds a POST for adding a broadcast by hand. Every navigation method (home, back, bound levels,
 * refresh, search, episode list) goes through navigateTo, which pairs the relative URI with
 * dataFromGUI.basePath and a query collection built by paramsToNameValueCollection. The parameters
 * class also converts the filter-mode and ordering enums to and from the strings the server uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using fastJSON;
using jData;
using jData.TVPrograms;

namespace IxroVex.TormeraServerAPI
{
    public class TVProgramsAPI_ParametersData
    {
        public string basePath = string.Empty;

        public bool useLeftFilterData = false;
        public TVPrograms.LeftViewFilterType leftFilterType = TVPrograms.LeftViewFilterType.Channels;
        public List<string> leftSelection = new List<string>();
        public TVPrograms.ItemsOrderType itemsOrderType = TVPrograms.ItemsOrderType.ranking;

        public string tvCountry { get; set; }


        private const string FILTERTYPE_CHANNEL = @"channelName";
        private const string FILTERTYPE_GENRE = @"genreName";
        private const string FILTERTYPE_DATE = @"date";
        /// <summary>
        /// Maps a filter mode to its query value; any value outside the three known modes falls
        /// back to channelName, the same as Channels.
        /// </summary>
        public static string convertFilterTypeToString(TVPrograms.LeftViewFilterType filterType)
        {
            switch (filterType)
            {
                case TVPrograms.LeftViewFilterType.Channels:
                    return FILTERTYPE_CHANNEL;
                case TVPrograms.LeftViewFilterType.Genres:
                    return FILTERTYPE_GENRE;
                case TVPrograms.LeftViewFilterType.Time:
                    return FILTERTYPE_DATE;
                default:
                    return FILTERTYPE_CHANNEL;
            }
        }
        /// <summary>
        /// Reverse of convertFilterTypeToString for the three names, giving null for any other
        /// text; text must not be null because CompareTo is called on it, and a match needs
        /// CompareTo to return 0, so date gives Time.
        /// </summary>
        public static TVPrograms.LeftViewFilterType? convertFilterStringToType(string text)
        {
            if (text.CompareTo(FILTERTYPE_DATE) == 0)
                return TVPrograms.LeftViewFilterType.Time;
            else if (text.CompareTo(FILTERTYPE_GENRE) == 0)
                return TVPrograms.LeftViewFilterType.Genres;
            else if (text.CompareTo(FILTERTYPE_CHANNEL) == 0)
                return TVPrograms.LeftViewFilterType.Channels;
            else
                return null;
        }

        /// <summary>
        /// Any order type other than the three handled ones falls back to RANK, the same as
        /// ranking.
        /// </summary>
        public string getOrderTypeString()
        {
            string orderType;
            switch (this.itemsOrderType)
            {
                case TVPrograms.ItemsOrderType.ranking:
                    orderType = @"RANK";
                    break;
                case TVPrograms.ItemsOrderType.broadcastName:
                    orderType = @"NAME";
                    break;
                case TVPrograms.ItemsOrderType.date:
                    orderType = @"DATE";
                    break;
                default:
                    orderType = @"RANK";
                    break;
            }
            return orderType;
        }

        public string query { get; set; }
        public bool isFavoritesSelected;
        /// <summary>
        /// Sent only when isFavoritesSelected is true and the id is not -1; the int default of 0 is
        /// treated as a real id.
        /// </summary>
        public int favoriteItemId;
        public int minDuration = 5;

        public int tilesColumnCount = 1;
    }

    public class TVProgramsAPI : BroadcastAPI
    {
        public static string ResourceName = @"tvtab";
        public static string ResourceName_sublists = @"tvtabsublist";

        TVProgramsAPI(TormeraServerBaseAPI apiBase)
            : base(apiBase)
        {
            // includeSublists is static, so building any instance resets it for every later
            // request; nothing here ever sets it to true.
            includeSublists = false;
        }

        // 
        // FOR UPLOADING DATA.
        // 
        public static TVProgramsAPI add(Dictionary<string, object> parameters)
        {
            // Unlike the navigation methods this posts the given parameters to a fixed path and
            // marks the request as a manual add.
            return new TVProgramsAPI(POST(FUNCTIONALITY, "broadcast/tv/add", parameters, false)) { RequestType = eRequestType.manualAddRequest };
        }

        /**
         * FROM CATALOGUE MENU
         */
        public static TVProgramsAPI navigateHome(TVProgramsAPI_ParametersData dataFromGUI)
        {
            return navigateTo("/broadcast/tv/browse/HomeView/", dataFromGUI);
        }
        public static TVProgramsAPI navigateBack(TVProgramsAPI_ParametersData dataFromGUI)
        {
            return navigateTo("/broadcast/common/back/", dataFromGUI);
        }

        /**
         * FOR navigating through BOUND levels (rather than through NAVIGATION)
         */
        public static TVProgramsAPI navigate(string uri, TVProgramsAPI_ParametersData dataFromGUI)
        {
            return navigateTo(uri, dataFromGUI);
        }

        public static TVProgramsAPI refresh(TVProgramsAPI_ParametersData dataFromGUI)
        {
            TVProgramsAPI tvPrograms = navigateTo("/broadcast/tv/browse/refresh/", dataFromGUI);
            // Same request as navigating to the refresh URI, differing only in being marked as a
            // refresh request.
            tvPrograms.RequestType = eRequestType.refreshRequest;
            return tvPrograms;
        }


        /**
         * SEARCH
         */
        public static TVProgramsAPI search(string searchText, TVProgramsAPI_ParametersData dataFromGUI)
        {
            // searchText only goes to this event; the text sent with the request is
            // dataFromGUI.query, so callers set that as well.
            UserDataEvents.TVPrograms_Search(searchText);

            return navigateTo("/broadcast/tv/browse/HomeView/SearchView/", dataFromGUI);
        }

        /**
         * Request of programs in OfflineUI
         */
        public static TVProgramsAPI programEpisodeList(string programUID, TVProgramsAPI_ParametersData dataFromGUI)
        {
            // Passing the program UID makes paramsToNameValueCollection switch to the sublist
            // resource.
            return navigateTo("/broadcast/tv/ProgramEpisodeList/", dataFromGUI, programUID);
        }


        static bool includeSublists = false; 


        private static System.Collections.Specialized.NameValueCollection paramsToNameValueCollection(TVProgramsAPI_ParametersData dataFromGUI, string programUid4EpisodesList)
        {
            System.Collections.Specialized.NameValueCollection queryparams = HttpUtility.ParseQueryString(string.Empty);
            // A null or empty UID means a normal listing with resource tvtab; otherwise resource
            // tvtabsublist plus programUID names the program whose episodes are wanted.
            if (String.IsNullOrEmpty(programUid4EpisodesList))
            {
                queryparams.Add(@"resource", ResourceName);                
            }
            else
            {
                queryparams.Add(@"resource", ResourceName_sublists);
                queryparams.Add(@"programUID", programUid4EpisodesList);
            }

            // Left-side filter values go out only when the GUI marks the filter as in use;
            // otherwise the server gets just ordering, duration, country, query and the sublist
            // and tile settings.
            if (dataFromGUI.useLeftFilterData)
            {
                queryparams.Add(@"leftSideMode", TVProgramsAPI_ParametersData.convertFilterTypeToString(dataFromGUI.leftFilterType));                
                if (dataFromGUI.leftSelection.Count > 0)
                {
                    // A selection that contains Favorites sends no item list; otherwise the items
                    // are comma-joined, so A and B give leftSideItems=A,B.
                    if (!dataFromGUI.leftSelection.Contains(@"Favorites"))
                        queryparams.Add(@"leftSideItems", string.Join(@",", dataFromGUI.leftSelection.ToArray()));
                }
                if (dataFromGUI.isFavoritesSelected && dataFromGUI.favoriteItemId != -1)
                    queryparams.Add(@"leftSideOwnItems", dataFromGUI.favoriteItemId.ToString());
            }
            string orderType = dataFromGUI.getOrderTypeString();
            queryparams.Add(@"orderBy", orderType);
            queryparams.Add(@"minDuration", dataFromGUI.minDuration.ToString()); 

            string country = dataFromGUI.tvCountry;
            // Only a null country is left out; an empty string is still sent.
            if (country != null) queryparams.Add(@"tvCountry", country);

            if (!string.IsNullOrEmpty(dataFromGUI.query))
            {
                queryparams.Add(@"query", HttpUtility.UrlEncode(dataFromGUI.query));
            }

            queryparams.Add(KEY_INCLUDE_SUBLISTS, includeSublists.ToString());
            addTilesModeToParams(queryparams, dataFromGUI.tilesColumnCount);
            
            return queryparams;
        }
        /// <summary>
        /// The query collection is built from dataFromGUI at call time, so later changes to that
        /// object do not reach a request already created here.
        /// </summary>
        private static TVProgramsAPI navigateTo(string relativeUri, TVProgramsAPI_ParametersData dataFromGUI, string programUid4EpisodesList = null)
        {
            return new TVProgramsAPI(GET(
                string.Empty, dataFromGUI.basePath,
                relativeUri,                 
                paramsToNameValueCollection(dataFromGUI, programUid4EpisodesList)
            ));
        }
    }
}
