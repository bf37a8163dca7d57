/*
 * Runs one search at a time against the server API. It listens for "media" events under a fixed
 * resource id, keeps the current SearchOperation behind a lock and forwards each event to it.
 * PerformSearchOrRefresh replaces the operation, handing the old one to the new one, clears the
 * shared result collection, builds request data from the data model and starts the server request.
 * RefreshSearch can debounce through a one-second DispatcherTimer. Cancelling also updates the
 * data model's search flags, and autoplay starts once per new search on the first TopHits group.
 */
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using jData.events;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;
using System;
using System.Linq;
using System.Windows.Threading;


namespace SearchMusic
{
    internal sealed class SearchOperationController
    {
        /// <summary>
        /// Used as the listener id for media events and passed into every SearchOperation and
        /// search request.
        /// </summary>
        private const string SEARCH_RESOURCE_ID = "SEARCH_RESOURCE_ID";
            
        private readonly SearchMusicBusinessLogic businessLogic;
        private readonly SearchMusicDataModel     srDataModel;
        private readonly Action<Wishlist.IWishableItem> actionUpdateWishedState;

        /// <summary>
        /// currentSearchOperation may be used only with the lock
        /// </summary>
        private SearchOperation currentSearchOperation = null;

        /// <summary>
        /// Used to avoid successive search start requests
        /// </summary>
        private DispatcherTimer refreshTimer = null;

        /// <summary>
        /// Autoplay is to be started when TopHits block is added as the first response
        /// </summary>
        private bool topHitsWasAdded = false;


        public SearchOperationController(SearchMusicBusinessLogic businessLogic, SearchMusicDataModel srDataModel, Action<Wishlist.IWishableItem> actionUpdateWishedState)
        {
            this.businessLogic = businessLogic;
            this.srDataModel = srDataModel;
            this.actionUpdateWishedState = actionUpdateWishedState;
            // Registers for media events under that id; OnSearchEvent passes them to whichever
            // operation is current.
            TormeraEventsFacade.Instance.AddMessageListener("media", SEARCH_RESOURCE_ID, OnSearchEvent);
        }


        /// <param name="useTimerToAvoidSuccesiveRequests">
        /// true: modification series will initiate REFRESH AFTER LAST MODIFICATION (e.g. used by the income type filtering)
        /// false: search will be restarted immediately
        /// </param>
        public void RefreshSearch(bool useTimerToAvoidSuccesiveRequests = false)
        {
            // Debounce: each call drops the pending timer and starts a new one-second timer, so a
            // burst of calls ends in a single search one second after the last call. Both paths
            // start a new search.
            if (useTimerToAvoidSuccesiveRequests)
            {
                StopRefreshTimer();
                this.refreshTimer = new DispatcherTimer();
                this.refreshTimer.Interval = new TimeSpan(0,0,0,1);
                this.refreshTimer.Tick += (sender, args) => this.PerformSearchOrRefresh(true);
                this.refreshTimer.Start();
            }
            else
            {
                PerformSearchOrRefresh(true);
            }
        }

        public void CancelCurrentSearch()
        {
            CancelSearch(false);
        }

        public void CancelSearchAtShutdown()
        {
            CancelSearch(true);
        }

        private void CancelSearch(bool isShuttingDown)
        {
            // The lock only guards reading and clearing the field; cancelling runs outside it. On
            // a normal cancel the operation stays current, so OnSearchEvent still forwards events
            // to it; at shutdown it is cleared and destroyed. The data model flags change only
            // when an operation existed.
            this.StopRefreshTimer();

            SearchOperation searchToBeCancelled = null;
            lock (this)
            {
                searchToBeCancelled = this.currentSearchOperation;
                if (isShuttingDown) this.currentSearchOperation = null;
            }
            if (searchToBeCancelled != null)
            {
                searchToBeCancelled.CancelSearchAsync();
                if (isShuttingDown) searchToBeCancelled.DestroySearch();
                srDataModel.SetSearchCancelledByTheUser(true, srDataModel.SearchLogId);
                srDataModel.SetGuiSearchRunning(false, srDataModel.SearchLogId);
            }
        }

        private void StopRefreshTimer()
        {
            if (refreshTimer != null)
            {
                refreshTimer.Stop();
                refreshTimer = null;
            }
        }


        public  void PerformSearchOrRefresh(bool isNewSearch)
        {
            StopRefreshTimer();

            // Nothing starts without a real proposal or before plugins are ready; any pending
            // timer has already been stopped.
            if (!srDataModel.hasValidSearchProposal() || srDataModel.WaitingForPluginsInitialization)
            {
                return;
            }
            Logger.Instance().WriteLog(LogLevels.INFO, srDataModel.SearchLogId + (isNewSearch ? " NEW " : " SAME ") + "Search is starting ...");

            if (isNewSearch)
            {
                // A new search resets the flags to GUI running, background idle and no cancel.
                srDataModel.SetGuiSearchRunning(true, srDataModel.SearchLogId);
                srDataModel.SetBackgroundSearchRunning(false, srDataModel.SearchLogId);
                srDataModel.SetSearchCancelledByTheUser(false, srDataModel.SearchLogId);
            }
            else
            {
                // A refresh needs an existing operation.
                if (this.currentSearchOperation == null) return;
            }

            bool useBestResultsRequest;
            SearchRequestData searchData;
            lock (this)
            {
                // Autoplay can fire again only for a new search.
                if (isNewSearch) this.topHitsWasAdded = false;
                SearchOperation old = this.currentSearchOperation;  // lock protects from repeated expensive redundant Cancels
                // The new operation receives the old one, and the lock keeps two concurrent starts
                // from swapping the field at the same time.
                this.currentSearchOperation = new SearchOperation(SEARCH_RESOURCE_ID, srDataModel.TracksAndSearchResults, srDataModel, businessLogic, this.actionUpdateWishedState, OnTopHitsGroupAdded, old);
            }
            srDataModel.clearSearchDataModel(false);

            // Top Songs follows its best-only setting, and other tabs request best results in list
            // view or best-result album view. Track proposals always request all results. Example:
            // an artist on the Search tab in Albums_MoreResults view asks for all results.
            useBestResultsRequest = srDataModel.IsTopSongsTabSelected ? srDataModel.TopSongs_InitiallyShowBestResults : (srDataModel.IsArtistTracksViewMode_List || srDataModel.IsArtistTracksViewMode_Albums_ShowBestResult);
            if (srDataModel.CurrentSearchProposal is ArtistTrackProposal || srDataModel.CurrentSearchProposal is TrackProposal)
            {
                useBestResultsRequest = false;
            }
            searchData = SearchOperationFilterData.BuildSearchRequestData(srDataModel, businessLogic.PluginsStore, SEARCH_RESOURCE_ID, isNewSearch, useBestResultsRequest);
            srDataModel.TracksAndSearchResults.Clear();

            // On failure, only the GUI flag is cleared and the error is logged.
            if (!this.currentSearchOperation.startServerRequest(searchData, isNewSearch, useBestResultsRequest))
            {
                string proposalName = (srDataModel.CurrentSearchProposal == null) ? "NULL proposal" : srDataModel.CurrentSearchProposal.GetType().FullName;
                Logger.Instance().WriteLog(LogLevels.ERROR, srDataModel.SearchLogId + " PerformSearch: Invalid search proposal (search will STOP): " + proposalName);
                srDataModel.SetGuiSearchRunning(false, srDataModel.SearchLogId);
            }
        }


        private void OnSearchEvent(TormeraAPIEventBase tormeraEvent)
        {
            SearchOperation search = null;
            // The reference is copied under the lock and the event is handled outside it.
            lock (this)
            {
                search = this.currentSearchOperation;
            }
            if (search != null  &&  tormeraEvent != null)
            {
                search.HandleSearchEvent(tormeraEvent);
            }
        }

        private void OnTopHitsGroupAdded()
        {
            // Starts autoplay once per new search, on the first TopHits group; the flag is reset
            // only for new searches.
            if (!topHitsWasAdded)
            {
                topHitsWasAdded = true;
                businessLogic.StartAutoplay();
            }
        }
    }
}
