using System.Collections.Generic;
using IxroVex.TormeraServerAPI;

namespace SearchMusic
{
    /// <summary>
    /// Local plugin search run for a server controlled search (the server asks, the plugins search
    /// on this computer and the results are uploaded).
    /// </summary>
    public interface IBackgroundSearcher
    {
        void StartSearch(string searchString, List<string> plugins, int maximumSearchDuration, int maximumNumberOfResultPagesToVisit);

        void CancelSearchAsync();

        void CleanUpSearch();

        /// <summary>
        /// Moves the results found since the last call into results and fills the resolving
        /// information the server expects for them.
        /// </summary>
        void FetchResults(List<SearchResultToSend> results, Dictionary<string, List<string>> expectedResolvingInformation);

        EPluginStatus GetPluginStatus(string pluginId);
    }
}
