using System.Collections.Generic;

namespace ManagedInterfaces
{
    /// <summary>
    /// Engine face of the found search results: the search plugins record, play, preview, drag and
    /// download them, and keep the plugins' own settings.
    /// </summary>
    public interface ISearchResultsManaged
    {
        /// <summary>
        /// Starts recording one result; returns the engine's processing state of the new item.
        /// </summary>
        SolneTor.ManagedSolneTortate StartRecord(SearchMusic.SearchResultData searchResult, bool forceEncodeAsAudio, IxroVex.AlternativeQualityFormat qualityFormat);
        void LinkToPlayer(IList<SearchMusic.SearchResultData> searchResults);
        void LoadExtraInfoAndPreview(SearchMusic.ExtraInfoBuilder extraInfoBuilder);
        bool Play(SearchMusic.SearchResultData searchResult);
        void StartDrag(IList<SearchMusic.SearchResultData> searchResults);
        void StartLinkDownload(IEnumerable<DownloadingSearchLinkData> downloadersData);
        List<string> GetQualityChoosingData(SearchMusic.SearchResultData searchResult);
        List<ILocalPlayerPluginManaged> GetLocalPlayerPlugins();
        void SavePluginConfig(uint pluginId);
    }
}
