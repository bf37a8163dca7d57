/*
 * Connects the base search and wishes logic to the engine through the two interfaces given to the
 * constructor. searchPlugins backs the plugin store and the background searcher. searchResults
 * carries out recording, linking to the player, extra info and previews, playing, dragging, link
 * downloads, quality choices, local player plugins and plugin settings. Each override hands its
 * arguments to a single engine call and returns the engine's answer unchanged; StartRecord is the
 * one exception, making one call per result.
 */
using System.Collections.Generic;
using IxroVex;
using ManagedInterfaces;
using SearchMusic;

namespace Wishlist
{
    /// <summary>
    /// The search and wishes tab's business logic: hands the found results to the engine's search
    /// plugins and runs the server controlled searches with them.
    /// </summary>
    public class WishesAndSearchBusinessLogic : WishesAndSearchBusinessLogicBase
    {
        private readonly ISearchPluginsManaged searchPlugins;
        private readonly ISearchResultsManaged searchResults;

        public WishesAndSearchBusinessLogic(ISearchPluginsManaged searchPlugins, ISearchResultsManaged searchResults)
        {
            this.searchPlugins = searchPlugins;
            this.searchResults = searchResults;
            // Set in the constructor, so the store exists as soon as the object does, before any
            // init method is called on it.
            PluginsStore = new EngineSearchPluginsStore(searchPlugins);
        }

        protected override IBackgroundSearcher BuildBackgroundSearcher()
        {
            // Builds a new searcher on each call, but every searcher uses the same plugin
            // interface.
            return new EngineBackgroundSearcher(searchPlugins);
        }

        /// <summary>
        /// Each result keeps the engine's item, which StopRecord cancels.
        /// </summary>
        protected override void StartRecord(IList<SearchResultData> results, bool forceEncodeAsAudio, AlternativeQualityFormat qualityFormat)
        {
            foreach (SearchResultData searchResult in results)
            {
                // Results are started one at a time in list order, and an empty list starts
                // nothing. Any earlier TormeraItem on a result is replaced by the one the engine
                // returns.
                searchResult.TormeraItem = searchResults.StartRecord(searchResult, forceEncodeAsAudio, qualityFormat);
            }
        }

        protected override void LinkSearchResultsToPlayer(IList<SearchResultData> results)
        {
            // The whole list goes to the engine in one call, not result by result.
            searchResults.LinkToPlayer(results);
        }

        protected override void DoLoadExtraInfoAndPreview(ExtraInfoBuilder extraInfoBuilder)
        {
            searchResults.LoadExtraInfoAndPreview(extraInfoBuilder);
        }

        public override bool playSearchResult(SearchResultData searchResult)
        {
            return searchResults.Play(searchResult);
        }

        public override void startDrag(IList<SearchResultData> results)
        {
            searchResults.StartDrag(results);
        }

        public override void startLinkDownload(IEnumerable<DownloadingSearchLinkData> downloadersData)
        {
            searchResults.StartLinkDownload(downloadersData);
        }

        public override List<string> retrieveQualityChoosingDataFromPlugin(SearchResultData resultData)
        {
            return searchResults.GetQualityChoosingData(resultData);
        }

        public override List<ILocalPlayerPluginManaged> GetLocalPluginsList()
        {
            return searchResults.GetLocalPlayerPlugins();
        }

        public override void SavePluginConfig(uint pluginId)
        {
            searchResults.SavePluginConfig(pluginId);
        }
    }
}
