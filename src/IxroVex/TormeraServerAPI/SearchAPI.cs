/*
 * Reports track search results and per-plugin search status back to the server. Each static method
 * packs its arguments into a dictionary, builds a POST under the tracksearch functionality, wraps
 * it in a SearchAPI and calls Request at once. The expectsOkString flag chosen there decides
 * whether ProcessJSON parses the reply as JSON or returns it as trimmed text.
 */
using System;
using System.Collections.Generic;

namespace IxroVex.TormeraServerAPI
{
    public class SearchAPI : TormeraServerBaseAPI
    {
        private const bool ENABLE_GZIP = true;
        private const string FUNCTIONALITY = "tracksearch";

        /// <summary>
        /// Set only by the constructor, and true only for status reports, whose reply is read as
        /// text.
        /// </summary>
        readonly bool expectsOkString;

        SearchAPI(TormeraServerBaseAPI apiBase, bool expectsOkString)
            : base(apiBase)
        {
            this.expectsOkString = expectsOkString;
        }

        public static void sendSearchResults(string searchId, IList<SearchResultToSend> searchResults, Dictionary<string, List<string>> expectedResolvingInformation)
        {
            var data = new Dictionary<string, object>();
            data.Add("searchId", searchId);
            data.Add("searchResults", searchResults);
            data.Add("expectedResolvingInformation", expectedResolvingInformation);

            var post = TormeraServerBaseAPI.POST(FUNCTIONALITY, "tracksearch/foundresults", data, ENABLE_GZIP);
            var api = new SearchAPI(post, false);

            api.Request();
        }

        public static void sendSearchStatus(string searchId, IDictionary<string, string> pluginsToStatus)
        {
            var data = new Dictionary<string, object>();
            data.Add("searchId", searchId);
            data.Add("pluginsToStatus", pluginsToStatus);

            var post = TormeraServerBaseAPI.POST(FUNCTIONALITY, "tracksearch/searchstatus", data, ENABLE_GZIP);
            var api = new SearchAPI(post, true);

            api.Request();
        }

        protected override object ProcessJSON(string jsonString)
        {
            // A null or empty reply becomes string.Empty, and any other reply is returned with
            // surrounding whitespace trimmed and no JSON parsing.
            if (expectsOkString)
                return string.IsNullOrEmpty(jsonString) ? string.Empty : jsonString.Trim();
            else
                return base.ProcessJSON(jsonString);
        }
    }
}
