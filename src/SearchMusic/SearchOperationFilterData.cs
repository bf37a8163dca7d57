/*
 * Builds the search request for a music search from the current data model, the plugin store and
 * user preferences, and picks the result ordering from the current search proposal.
 * BuildSearchRequestData first sets the fixed fields and copies every plugin in PluginsToSearch as
 * a search source. It adds filter sources only when the current music tab's "Use Plugins"
 * preference is on, then sets the filter text, the local-results flag and a minimum star rating.
 * The rating comes from the toolbar while it is visible, truncated to an int (3.5 becomes 3), and
 * from the configured minimum otherwise.
 */
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using BelsaTra.ArtistBrowser;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;

namespace SearchMusic
{
    internal sealed class SearchOperationFilterData
    {
        public static SearchRequestData BuildSearchRequestData(SearchMusicDataModel srDataModel, SearchPluginsStore pluginsStore, string resourceId, bool isNewSearch, bool bestResultOnly)
        {
            SearchRequestData searchRequestData = new SearchRequestData();
            searchRequestData.resource = resourceId;
            searchRequestData.searchKind = "manual";
            searchRequestData.order = ArtistBrowserAPI.TracksOrderToString(computeResultOrdering(srDataModel));
            // Artist-track proposals get no per-source cap, and every other proposal asks for 4
            // results per source.
            searchRequestData.limitPerSource = (srDataModel.CurrentSearchProposal is ArtistTrackProposal) ? int.MaxValue : 4; // to get results page n+1 when scroll down
            searchRequestData.searchSources.AddRange(pluginsStore.PluginsToSearch);
            searchRequestData.letsearchasneeded = true;
            // isNewSearch is passed through unchanged as dosearch, and every other field is set
            // the same way in both cases.
            searchRequestData.dosearch = isNewSearch;
            searchRequestData.targetSessionId = null;
            // With bestResultOnly the total limit is 1, and without it the total is unlimited.
            searchRequestData.limit = bestResultOnly ? 1 : int.MaxValue;
            searchRequestData.WithTopHits = false;
            searchRequestData.setTarget(srDataModel.SearchMediaType);

            // If the "Use Plugins" preference is selected then we need to pass back the currently selected search able plugins
            if (IxroVex.MainWndStatus.Instance.UsePluginsInCurrentMusicTab)
            {
                // The media type decides whether audio plugins may pass GetPluginToFilter.
                // AddRange enumerates that lazy query at this point, so the plugin flags are read
                // now.
                searchRequestData.filter.sources.AddRange(pluginsStore.GetPluginToFilter(srDataModel.selectedMediaTypeAllowsAudioPlugins()));
            }

            // filter text
            searchRequestData.filter.text = srDataModel.Filter.FilterText;

            // local results flag
            searchRequestData.filter.flags.localresults = srDataModel.Filter.ShowTracksFromMusicCollection;

            // minimumStarRating 
            searchRequestData.filter.minimumStarRating = srDataModel.IsFilterToolbarVisible ? (int)srDataModel.Filter.SearchToolbarStarsRating : ManagedConfig.CSearchMusicConfig.Instance.MinimumStarsRating;

            return searchRequestData;
        }

        /// <summary>
        /// Reads CurrentSearchProposal without a null check, so a proposal must be set before a
        /// request is built.
        /// </summary>
        private static TracksOrder computeResultOrdering(SearchMusicDataModel srDataModel)
        {
            SearchProposalItem searchProposal = srDataModel.CurrentSearchProposal;
            switch (searchProposal.SearchProposalType)
            {
                case SearchProposals.Artist:
                    // True when no album is selected or the selected one is the all-albums entry.
                    // A specific album always yields track-number order.
                    bool isAlbumTabViewActive = (srDataModel.CurrentSelectedAlbum == null || srDataModel.CurrentSelectedAlbum.IsAllAlbum);
                    if (!isAlbumTabViewActive)
                    {
                        return TracksOrder.TrackNumber;
                    }

                    // In the all-albums case, sorting by popularity gives Importance and any other
                    // sort method gives Alphabetical.
                    if (srDataModel.CurrentSearchResultsSortMethod == SearchResultsSortMethod.byPopularity)
                        return TracksOrder.Importance;
                    return TracksOrder.Alphabetical;
                case SearchProposals.Track:
                case SearchProposals.ArtistTrack:
                    return TracksOrder.Importance;
                case SearchProposals.Compilation:
                    CompilationProposal compilationProposal = searchProposal as CompilationProposal;
                    // Only the two top-picks kinds order by importance, and every other
                    // compilation keeps track-number order.
                    if (
                        compilationProposal.getSpecialItemType() == CompilationProposal.eItemType.TopPicks_similarTo ||
                        compilationProposal.getSpecialItemType() == CompilationProposal.eItemType.TopPicks_genre)
                    {
                        return TracksOrder.Importance;
                    }
                    return TracksOrder.TrackNumber;
                case SearchProposals.TopCharts:
                    return TracksOrder.TrackNumber;
                // MyMusic, NoMatchesFound and any proposal type not listed above all fall back to
                // Importance.
                case SearchProposals.MyMusic:
                case SearchProposals.NoMatchesFound:
                default:
                    return TracksOrder.Importance;
            }
        }
    }
}
