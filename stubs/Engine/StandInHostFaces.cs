// Stands in for the engine's search-result handling, its equalizer and the community wishlist host: keeps what it is told and looks a result's album up on the server; records and plays nothing.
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

        /// <summary>
        /// The result's extra info: the album of its track on the server (name, year, cover), the
        /// result's own cover where the server has none; no lyrics or preview.
        /// </summary>
        public void LoadExtraInfoAndPreview(ExtraInfoBuilder extraInfoBuilder)
        {
            SearchResultData result = extraInfoBuilder.SearchResult;
            jData.media.Album album = IxroVex.TormeraServerAPI.ArtistBrowserAPI.getAlbumOfTrack(result.Artist, result.Title, null);
            int year;
            extraInfoBuilder.Album = album?.name ?? string.Empty;
            extraInfoBuilder.Year = int.TryParse(album?.year, out year) ? year : 0;
            string resultCover = (result.ListItemData as jData.media.TrackSearchResult)?.coverUrl ?? (result.ListItemData as jData.media.LocalTrack)?.coverUrl;
            extraInfoBuilder.SetPictureFromURL(string.IsNullOrEmpty(album?.coverUrl) ? resultCover : album.coverUrl);
            extraInfoBuilder.Success = true;
        }

        /// <summary>
        /// Taken as playing, though the stand-in plays no media.
        /// </summary>
        public bool Play(SearchResultData searchResult)
        {
            return true;
        }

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
