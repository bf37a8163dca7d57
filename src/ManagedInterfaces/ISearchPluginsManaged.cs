using System.Collections.Generic;

namespace ManagedInterfaces
{
    /// <summary>
    /// One installed search plugin as the engine reports it; InfoString is "Name/Version".
    /// </summary>
    public class SearchPluginDescription
    {
        public string InfoString { get; set; }
        public bool IsAudio { get; set; }
        public bool IsSelectedForSearch { get; set; }
        public bool IsShowingResults { get; set; }
        public bool HasLocalPlayerFunctionality { get; set; }
        public bool IsLocalPlayerFunctionalityActive { get; set; }
        public bool IsFake { get; set; }
    }

    /// <summary>
    /// Engine face of the search plugins: the installed plugins and the local background search
    /// the server asks for. Plugin status texts are "running", "finished" or "canceled".
    /// </summary>
    public interface ISearchPluginsManaged
    {
        bool IsInitialized { get; }
        List<SearchPluginDescription> GetSearchPlugins();
        int StartBackgroundSearch(string searchString, List<string> plugins, int maximumSearchDuration, int maximumNumberOfResultPagesToVisit);
        void CancelBackgroundSearch(int searchHandle);
        void ReleaseBackgroundSearch(int searchHandle);
        void FetchBackgroundSearchResults(int searchHandle, List<IxroVex.TormeraServerAPI.SearchResultToSend> results, Dictionary<string, List<string>> expectedResolvingInformation);
        string GetBackgroundSearchPluginStatus(int searchHandle, string plugin);
    }
}
