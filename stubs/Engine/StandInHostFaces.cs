// Stands in for the engine's search-result handling, its equalizer and the community wishlist host: keeps what it is told, records and plays nothing.
using System.Collections.Generic;
using ManagedInterfaces;
using SearchMusic;
using SolneTor;

namespace EngineStandIn
{
    public class StandInSearchResults : ISearchResultsManaged
    {
        public List<SearchResultData> Recording { get; } = new List<SearchResultData>();

        /// <summary>
        /// The engine's item for the result: processing until the user cancels it.
        /// </summary>
        public ManagedSolneTortate StartRecord(SearchResultData searchResult, bool forceEncodeAsAudio, IxroVex.AlternativeQualityFormat qualityFormat)
        {
            var item = new ManagedSolneTortate { IsProcessing = true };
            item.ActionRequested += action =>
            {
                item.IsProcessing = false;
                Recording.Remove(searchResult);
            };
            Recording.Add(searchResult);
            return item;
        }

        public void LinkToPlayer(IList<SearchResultData> searchResults) { }
        public void LoadExtraInfoAndPreview(ExtraInfoBuilder extraInfoBuilder) { }
        public bool Play(SearchResultData searchResult) { return false; }
        public void StartDrag(IList<SearchResultData> searchResults) { }
        public void StartLinkDownload(IEnumerable<DownloadingSearchLinkData> downloadersData) { }
        public List<string> GetQualityChoosingData(SearchResultData searchResult) { return new List<string>(); }
        public List<ILocalPlayerPluginManaged> GetLocalPlayerPlugins() { return new List<ILocalPlayerPluginManaged>(); }
        public void SavePluginConfig(uint pluginId) { }
    }

    /// <summary>
    /// The engine's equalizer: it takes the settings and, playing no media, is used by no item.
    /// </summary>
    public class StandInEqualizer : IxroVex.IEqualizerBusinessLogic
    {
        public void onActiveStatusChanged() { }
        public void onVolumeValuesChanged() { }
        public bool isEqualizerUsedByCurrentPlayingItem() { return false; }
    }

    /// <summary>
    /// The community wishlist host: opens its pages in the browser; the upload and the old wishes
    /// file format are the host's and are not rebuilt (no name is read from such a file).
    /// </summary>
    public class StandInWishlistComponent : Wishlist.IWishlistComponent
    {
        public void openCommunityUrl(string url) { BelsaTra.Utils.BrowserHelper.OpenUrl(url); }
        public void uploadWishesFileToCommunity(string filePath) { }
        public string getWishlistNameFromA1wishFile(string filePath) { return null; }
    }
}
