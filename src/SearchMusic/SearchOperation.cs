/*
 * Runs one music search against the server and keeps a shared visible list of groups and track
 * results in step with it. startServerRequest picks a SearchResultsAPI request from the current
 * proposal and hands it to a background worker. That worker first destroys the previous operation,
 * then sends the request and builds a SearchCompletedData, which onSearchFinished passes to the
 * GUI thread for the first fill of the list. Later PubSub events enter through HandleSearchEvent,
 * are filtered by resource and revision, and on the GUI thread insert, replace or update rows;
 * groups that cannot be placed yet wait in a cache. Cancellation and destruction share a lock on
 * the instance, volatile flags and two ManualResetEvents that the workers set.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Windows.Threading;
using jData;
using jData.events;
using jData.events.List;
using jData.events.Entity;
using jData.media;
using IxroVex.TormeraServerAPI;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;
using Wishlist;
using BelsaTra.BaseServices.DebugUtils;

namespace SearchMusic
{
    /// <summary>
    /// Represents a single search operation.
    /// </summary>
    class SearchOperation
    {
        /// <summary>
        /// Sentinel revision. currentRevision holds it until the first results are on screen, and
        /// events that carry no revision keep it, so those events always pass the revision check.
        /// </summary>
        private const int REVISION_NOT_SET = -9999;
        /// <summary>
        /// Milliseconds that TimedWaitForWorkerToFinish waits for a worker event before carrying on
        /// anyway.
        /// </summary>
        private const int PREV_SEARCH_WAIT_TIMEOUT = 5000;
        /// <summary>
        /// Result limit sent with a Show more request in best-only mode; in normal mode no limit is
        /// sent.
        /// </summary>
        private const int showMoreMaxResultNumber_forbestonlymode = 4;

        private readonly SearchMusicDataModel srDataModel;
        /// <summary>
        /// The caller's collection of rows. It is edited in place, from GUI-thread code paths
        /// (initial fill and event handlers).
        /// </summary>
        private TrackAndSearchResultCollection visibleListBoxItems;
        private readonly SearchMusicBusinessLogic businessLogic;
        private readonly Action<IWishableItem> actionUpdateWishedState;
        private readonly bool showArtists;
        /// <summary>
        /// Top hits callback. DestroySearch clears it and so does the timer when it fires, so it is
        /// invoked at most once.
        /// </summary>
        private volatile Action onTopHitsGroupLoaded;

        /// <summary>
        /// Set on the GUI thread only after the initial results are in the list. Until then, living
        /// events with a real revision fail the check in HandleSearchEvent.
        /// </summary>
        private volatile int currentRevision = REVISION_NOT_SET; // revision of latest received search event
        /// <summary>
        /// Assigned on the search worker from the reply; onCancelRunning passes it to the server
        /// cancel request.
        /// </summary>
        private volatile int initialRevision = REVISION_NOT_SET; // revision of events received by initial tracksearch() request

        /// <summary>
        /// Events are handled only when their resource equals this ID. It is also sent with cancel
        /// and Show more requests.
        /// </summary>
        private readonly string resourceId;
        /// <summary>
        /// Filled only when the proposal is an ArtistProposal, otherwise left empty; passed to
        /// every track group and to SearchCompletedData.
        /// </summary>
        private string artistNameFromProposal = string.Empty;
        private string artistUidFromProposal = string.Empty;
        private readonly string mySearchLogId;

        /// <summary>
        /// At most one search worker per operation: StartSearchWorkerAsync creates it only while
        /// this is null, and DestroySearch sets it back to null together with isDestroyed so no new
        /// one starts.
        /// </summary>
        private volatile BackgroundWorker searchWorker = null;
        private volatile bool isDestroyed = false;
        /// <summary>
        /// Never reset. onSearchRunning sets it once the request has been sent or skipped because
        /// of cancellation, which releases the waits in onCancelRunning and DestroySearch.
        /// </summary>
        private readonly ManualResetEvent searchRequestSent = new ManualResetEvent(false);

        /// <summary>
        /// Created at most once, by CancelSearchAsync, and only while a search worker exists.
        /// </summary>
        private volatile BackgroundWorker cancelWorker = null;
        /// <summary>
        /// Set at the end of onCancelRunning; DestroySearch waits on it when a cancel worker was
        /// running.
        /// </summary>
        private readonly ManualResetEvent cancelRequestSent = new ManualResetEvent(false);

        /// <summary>
        /// Becomes true when accumulation info reports a search state other than "ongoing"; a true
        /// value stops onCancelRunning from sending a server cancel.
        /// </summary>
        private volatile bool searchFinishedOnServer = false;
        /// <summary>
        /// Set when cancellation is seen before the request goes out, so no server cancel is sent
        /// for a search the server never got.
        /// </summary>
        private volatile bool canceledBeforeSearchrequestSent = false;
        /// <summary>
        /// Destroyed on this operation's search worker and then dropped, before this operation
        /// sends its own request.
        /// </summary>
        private SearchOperation previousSearchOperation;

        /// <summary>
        /// Groups whose position or display has to wait, each stored with its predecessor ID.
        /// InsertGroupItem adds to it, InsertSearchResult and GetGroupIndexToInsertInVisibleList
        /// read it, and the initial fill clears it.
        /// </summary>
        private List<CacheGroupItem> _cachedGroup = new List<CacheGroupItem>();
        /// <summary>
        /// Decided once in the constructor from the proposal type, and combined with best-only mode
        /// when results are built.
        /// </summary>
        private bool canBeDisplayedOnTwoLines = false;
        /// <summary>
        /// Set by startServerRequest before the worker starts, because group and result building on
        /// the worker reads it.
        /// </summary>
        private bool isBestOnlyMode = false;
        /// <summary>
        /// When true, groups with no results get the disabled empty style (see
        /// NotifyIfGroupIsEmpty).
        /// </summary>
        private bool canDisplayEmptyGroupInfo = false;
        private bool showTrackNumbersForTracks = true;
        /// <summary>
        /// One-shot timer for the top hits callback, created by StartTopHitsTimer and nulled by
        /// StopTopHitsTimer.
        /// </summary>
        private DispatcherTimer onTopHitsChangedTimer = null;

        /// <summary>
        /// Create a Search Operation object.
        /// </summary>
        /// <param name="resourceId">Search Operation ID.</param>
        /// <param name="visibleListBoxItems">Items to add Loaded Search results to.</param>
        /// <param name="srDataModel">Current datamodel for Search Music component.</param>
        /// <param name="businessLogic">The business logic which will load and fill Search Music datamodel</param>
        /// <param name="actionUpdateWishedState">A Action called when an item is loaded to determine it's wished state.</param>
        /// <param name="onTopHitsGroupLoaded">A Action called when top hits group is loaded or timed out.</param>
        /// <param name="prevSearchOp">Reference of previous search operation, will be destroyed before current search operation starts loading items.</param>
        public SearchOperation(string resourceId, TrackAndSearchResultCollection visibleListBoxItems, SearchMusicDataModel srDataModel, 
            SearchMusicBusinessLogic businessLogic, Action<IWishableItem> actionUpdateWishedState, Action onTopHitsGroupLoaded, SearchOperation prevSearchOp)
        {
            // Set search log id
            mySearchLogId = srDataModel.SearchLogId + " (search.op)";

            // Data for this search operation
            this.resourceId = resourceId;
            // The collection is kept by reference, so every insert, replace and remove below is
            // seen by whoever owns it.
            this.visibleListBoxItems = visibleListBoxItems;
            this.srDataModel = srDataModel;
            this.businessLogic = businessLogic;
            this.actionUpdateWishedState = actionUpdateWishedState;
            this.onTopHitsGroupLoaded = onTopHitsGroupLoaded;
            // Kept until onSearchRunning destroys it on the worker thread.
            this.previousSearchOperation = prevSearchOp;

            // If initial search was an Artist request then the artist name and UID is present in the request for "Top hits" compilation
            artistNameFromProposal = (srDataModel.CurrentSearchProposal as ArtistProposal)?.ArtistName ?? string.Empty;
            artistUidFromProposal = (srDataModel.CurrentSearchProposal as ArtistProposal)?.ArtistUid ?? string.Empty;

            // Both display flags come from the same proposal type test, so they always agree for a
            // given operation.
            showArtists = showArtistInTrackDisplayText(srDataModel.CurrentSearchProposal);
            canBeDisplayedOnTwoLines = canTracksBeDisplayedOnTwoLines(srDataModel.CurrentSearchProposal);  
        }

        /// <summary>
        /// Returns false for Artist, Album and ArtistTrack proposals and true for every other type;
        /// e.g. a Genre proposal gives true, so track rows include the artist.
        /// </summary>
        private static bool showArtistInTrackDisplayText(SearchProposalItem proposal)
        {
            switch(proposal.SearchProposalType)
            {
                case SearchProposals.Artist:
                case SearchProposals.Album:
                case SearchProposals.ArtistTrack:
                    return false;
                default:
                    return true;
            }

        }

        /// <summary>
        /// Same mapping as showArtistInTrackDisplayText: Artist, Album and ArtistTrack give false,
        /// anything else gives true.
        /// </summary>
        private static bool canTracksBeDisplayedOnTwoLines(SearchProposalItem proposal)
        {
            switch (proposal.SearchProposalType)
            {
                case SearchProposals.Artist:
                case SearchProposals.Album:
                case SearchProposals.ArtistTrack:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Turns the current proposal into a request. It returns null, and so makes
        /// startServerRequest return false, for MyMusic, for TopCharts when no compilation UID is
        /// found, for compilation subtypes not listed, and for any proposal type not listed.
        /// </summary>
        private TormeraServerBaseAPI createServerRequest(SearchRequestData srData, bool isNewSearch, string selectedAlbumUID)
        {
            TormeraServerBaseAPI apiOperation = null;

            SearchProposalItem proposal = srDataModel.CurrentSearchProposal;
            switch (proposal.SearchProposalType)
            {
                case SearchProposals.Artist:

                    // In list view an artist search asks for all tracks after srData has been
                    // prepared for list view; other views ask by artist and the selected album
                    // UID, which is null when no album is selected.
                    if (srDataModel.SelectedSearchView == SearchViewType.List)
                    {
                        srData.updateDataForListViewRequest();
                        apiOperation = SearchResultsAPI.searchByArtist_getAllTracks((proposal as ArtistProposal).ArtistUid, srData);
                    }
                    else
                    {
                        apiOperation = SearchResultsAPI.searchByArtist((proposal as ArtistProposal).ArtistUid, selectedAlbumUID, srData);
                    }

                    break;

                case SearchProposals.Track:
                    // A plain track proposal sends null as the artist UID; ArtistTrack below sends
                    // both UIDs.
                    apiOperation = SearchResultsAPI.searchByTrack(null, (proposal as TrackProposal).TrackUid, srData);
                    break;

                case SearchProposals.ArtistTrack:
                    apiOperation = SearchResultsAPI.searchByTrack((proposal as ArtistTrackProposal).ArtistUid, (proposal as ArtistTrackProposal).TrackUid, srData);
                    break;

                case SearchProposals.Compilation:
                    CompilationProposal compilationProposal = proposal as CompilationProposal;
                    // Similar-tracks and genre top picks use the data model's current period;
                    // radio history is always ordered by recentness; plain and top-picks
                    // compilations share the same request.
                    switch (compilationProposal.getSpecialItemType())
                    {
                        case CompilationProposal.eItemType.TopPicks_similarTo:
                            apiOperation = SearchResultsAPI.searchBySimilarTracks(srData, compilationProposal.CompilationUid, srDataModel.getCurrentTimePeriodOrRecentness());
                            break;
                        case CompilationProposal.eItemType.TopPicks_genre:
                            apiOperation = SearchResultsAPI.searchByGenre(compilationProposal.CompilationUid, srData, srDataModel.getCurrentTimePeriodOrRecentness());
                            break;
                        case CompilationProposal.eItemType.TopPicks_radioHistory:
                            apiOperation = SearchResultsAPI.searchByStationUID(compilationProposal.CompilationUid, srData, TracksOrder.Recentness);
                            break;
                        case CompilationProposal.eItemType.NormalCompilation:
                        case CompilationProposal.eItemType.TopPicks_compilation:
                            apiOperation = SearchResultsAPI.searchByCompilation(compilationProposal.CompilationUid, srData);
                            break;
                    }

                    break;

                case SearchProposals.RadioStation:
                    apiOperation = SearchResultsAPI.searchByStationUID((proposal as RadioStationProposal).StationUId, srData, TracksOrder.Recentness);
                    break;

                case SearchProposals.Genre:
                    // Genre and FavList proposals use a fixed TimePeriodOrRecentness rather than
                    // the period held in the data model.
                    apiOperation = SearchResultsAPI.searchByGenre((proposal as GenreProposal).UId, srData, new TimePeriodOrRecentness(false, "0.5"));
                    break;

                case SearchProposals.FavList:
                    apiOperation = SearchResultsAPI.searchByGenre((proposal as SpecialProposal_FavList).getMainItemUid(), srData, new TimePeriodOrRecentness(false, "0.5"));
                    break;

                case SearchProposals.TopCharts:

                    // TopCharts first looks up the current year's first chart compilation; an
                    // empty result leaves apiOperation null and no search is started.
                    string compUid = ArtistBrowserAPI.getTopChartsFirstCompilation(new TimePeriodOrRecentness(true, ArtistBrowserAPI.YEAR_NOW));

                    if (!string.IsNullOrEmpty(compUid))
                    {
                        apiOperation = SearchResultsAPI.searchByCompilation(compUid, srData);
                    }

                    break;

                // MyMusic builds no request, so startServerRequest returns false.
                case SearchProposals.MyMusic:
                    break;

            }
            return apiOperation;
        }

        /// <summary>
        /// Records the mode flags and then builds and starts the request. It returns true whenever
        /// a request object was built, even if StartSearchWorkerAsync then starts nothing because
        /// the operation is destroyed or already has a worker.
        /// </summary>
        public bool startServerRequest(SearchRequestData srData, bool isNewSearch, bool isBestOnlyMode)
        {
            string selectedAlbumUID = srDataModel.CurrentSelectedAlbum?.getAlbumUID();
            // True only for an artist proposal that is not in list tracks view and has the
            // all-albums entry selected; e.g. best-only mode with that setting still gives
            // canDisplayEmptyGroupInfo false.
            bool isArtistAllAlbumRequest = (srDataModel.CurrentSearchProposal is ArtistProposal) &&
                !srDataModel.IsArtistTracksViewMode_List && srDataModel.IsSelectedAlbum_AllAlbum;

            this.isBestOnlyMode = isBestOnlyMode;
            canDisplayEmptyGroupInfo = isBestOnlyMode && !isArtistAllAlbumRequest;
            // Always true here, so track groups built by BuildGroup get track numbers enabled.
            showTrackNumbersForTracks = true;

            // isNewSearch is passed along, but the request is chosen only from the proposal, the
            // view and the selected album.
            TormeraServerBaseAPI apiOperation = createServerRequest(srData, isNewSearch, selectedAlbumUID);
            if (apiOperation != null)
            {
                StartSearchWorkerAsync(apiOperation);
                return true;
            }

            return false;

        }

        /// <summary>
        /// Starts the search worker under the instance lock, only if the operation is not destroyed
        /// and has no worker yet, so a second call does nothing. The log line is written after the
        /// lock is released.
        /// </summary>
        private void StartSearchWorkerAsync(TormeraServerBaseAPI apiOperation)
        {
            bool startWorker = false;
            lock (this)
            {
                startWorker = !isDestroyed && (searchWorker == null);

                if (startWorker)
                {
                    searchWorker = new BackgroundWorker();
                    searchWorker.WorkerSupportsCancellation = true;
                    searchWorker.WorkerReportsProgress = false;
                    searchWorker.DoWork += new DoWorkEventHandler(onSearchRunning);
                    searchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(onSearchFinished);

                    // The request travels as the worker argument; onSearchRunning casts it to
                    // SearchResultsAPI.
                    searchWorker.RunWorkerAsync(apiOperation);
                }
            }

            if (startWorker) Logger.Instance().WriteLog(LogLevels.INFO, mySearchLogId + " Started Search Worker");
        }

        /// <summary>
        /// Marks the search worker as cancelled and starts a cancel worker to tell the server.
        /// Everything happens under the lock, and only when a search worker exists and no cancel
        /// worker has been started, so repeated calls start at most one cancel worker.
        /// </summary>
        public void CancelSearchAsync()
        {
            bool startWorker = false;
            lock(this)
            {
                startWorker = !isDestroyed && (searchWorker != null) && (cancelWorker == null);
                if (startWorker)
                {
                    // CancelAsync only raises the pending flag; onSearchRunning checks it before
                    // and after the request.
                    searchWorker.CancelAsync();

                    cancelWorker = new BackgroundWorker();
                    cancelWorker.WorkerSupportsCancellation = false;
                    cancelWorker.WorkerReportsProgress = false;
                    cancelWorker.DoWork += new DoWorkEventHandler(onCancelRunning);
                    cancelWorker.RunWorkerAsync();
                }
            }

            if (startWorker) Logger.Instance().WriteLog(LogLevels.INFO, mySearchLogId + " Started Cancel Worker");
        }

        /// <summary>
        /// Runs on the cancel worker. It blocks up to the timeout until the search request has been
        /// sent or skipped, so the server cancel cannot go out before the search itself. The cancel
        /// is skipped when the server already reported the search finished or the request was never
        /// sent; in every case cancelRequestSent is set at the end.
        /// </summary>
        void onCancelRunning(object sender, DoWorkEventArgs e)
        {
            Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + " Cancel Worker STARTED ...");

            // If the wait times out, the code below still runs with the flag values of that
            // moment.
            TimedWaitForWorkerToFinish("Search Worker (from Cancel BW)", searchRequestSent);

            if (!searchFinishedOnServer && !canceledBeforeSearchrequestSent)
                SearchResultsAPI.cancelSearch(this.resourceId, initialRevision);

            cancelRequestSent.Set();

            Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + " Cancel Worker FINISHED ...");
        }

        /// <summary>
        /// Tears down the operation once; later calls do nothing. Under the lock it marks the
        /// operation destroyed, takes the workers and clears the fields and the top hits callback,
        /// so no new worker starts and the callback can't fire. Outside the lock it cancels the
        /// search worker and waits up to the timeout for each running worker, up to 10000 ms in
        /// total. onSearchRunning of the next operation calls this on its own worker thread.
        /// </summary>
        public void DestroySearch()
        {
            BackgroundWorker srWorker = null, cncWorker = null;
            bool doDestroy = false;

            lock (this)
            {
                if (!isDestroyed)
                {
                    doDestroy = true;
                    isDestroyed = true;

                    srWorker = searchWorker;
                    cncWorker = cancelWorker;

                    searchWorker = null;
                    cancelWorker = null;
                    onTopHitsGroupLoaded = null;
                }
            }

            // Requested outside the lock; the worker sees it at its next CancellationPending
            // check.
            if (srWorker != null)
                srWorker.CancelAsync();

            if (doDestroy)
            {
                Logger.Instance().WriteLog(LogLevels.INFO, mySearchLogId + " Search operation DESTROY - Started");
                StopTopHitsTimer();

                // Waits only for workers that existed when the operation was destroyed; a null
                // worker means there is nothing to wait for.
                if (srWorker != null)
                    TimedWaitForWorkerToFinish("Search Worker (from Destroy)", searchRequestSent);

                if (cncWorker != null)
                    TimedWaitForWorkerToFinish("Cancel Worker (from Destroy)", cancelRequestSent);

                Logger.Instance().WriteLog(LogLevels.INFO, mySearchLogId + " Search operation DESTROY - Finished");
            }
        }

        /// <summary>
        /// Blocks until the event is set or PREV_SEARCH_WAIT_TIMEOUT passes. Whether it finished is
        /// only logged, so the caller goes on either way; the duration is a TickCount difference,
        /// e.g. 1000 to 1250 logs 250 ms.
        /// </summary>
        private void TimedWaitForWorkerToFinish(string workerName, ManualResetEvent workerEvent)
        {
            int waitStart = Environment.TickCount;
            bool hasFinished = workerEvent.WaitOne(PREV_SEARCH_WAIT_TIMEOUT);

            int waitDuration = Environment.TickCount - waitStart;
            Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format("{0}  DONE Waiting for {1} - finished={2}, duration={3} ms", 
                mySearchLogId, workerName, hasFinished, waitDuration));
        }

        /// <summary>
        /// Entry point for server events on any thread. Living events carry resource and revision;
        /// other events keep the sentinel revision and pass that test, but still need a matching
        /// resource. Matching events are queued to the GUI thread.
        /// </summary>
        public void HandleSearchEvent(jData.events.TormeraAPIEventBase searchEvent)
        {
            string eventRes = string.Empty;
            int eventRev = REVISION_NOT_SET;
            bool hasMatchingRevision;

            if (searchEvent is LivingAPIEventBase)
            {
                LivingAPIEventBase liveEvent = searchEvent as LivingAPIEventBase;

                // To determine whether a PubSub event should be passed for processing, we need to know its 'ress' and 'rev' attributes
                eventRes = liveEvent.resource;
                eventRev = liveEvent.revision;
            }

            // Do this check before even dispatching the
            hasMatchingRevision = (eventRev == REVISION_NOT_SET || eventRev == currentRevision);

            if (resourceId.Equals(eventRes) && hasMatchingRevision)
            {
                // This method can be called from a GUI thread or from a background thread,
                // its important that we call the handler on the GUI thread anyway 
                UIDispatcher.BeginInvoke(() =>
                {
                    HandleSearchEventFromGuiThread(searchEvent);
                });
            }
        }

        /// <summary>
        /// Logs why a reply was not a TrackSearchResults: an error object, a null response, or a
        /// response of another type (logged with its type name, and with its content at debug
        /// level).
        /// </summary>
        private void logResponseError(SearchResultsAPI searchResultsAPI)
        {
            if (searchResultsAPI.Error != null)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " tracksearchresults error response: " + searchResultsAPI.Error.Description);
            }
            else if (searchResultsAPI.Response == null)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " tracksearchresults response IS NULL (but no error response is set)");
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " tracksearchresults response IS NOT TrackSearchResults: " + searchResultsAPI.Response.GetType().FullName);
                Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + " tracksearchresults response IS: " + searchResultsAPI.Response);
            }
        }

        // Called in context of a background thread
        private void onSearchRunning(object sender, DoWorkEventArgs e)
        {
            // Background half of the search: destroy the previous operation, check for
            // cancellation, send the request (blocking), check again, then convert the reply into
            // SearchCompletedData. Both cancellation exits set e.Cancel, which onSearchFinished
            // reports as cancelled. Any other early return leaves e.Result null, which
            // onSearchFinished logs as a failure, and the visible list is left as it is.
            using (var s0 = new ScopedTraceNET("SearchOperation.SearchPluginsStore.onSearchRunning"))
            {
                BackgroundWorker bw = sender as BackgroundWorker;
                e.Result = null;

                // Destroying here, on the worker rather than the GUI thread, means the up to 10000
                // ms of waiting in DestroySearch does not block the GUI, and the old operation is
                // shut down before this request goes out.
                if (previousSearchOperation != null)
                {
                    Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + " Destroying previous search operation ...");
                    previousSearchOperation.DestroySearch();
                    previousSearchOperation = null;
                }

                // Cancelled before sending: the flag tells onCancelRunning not to cancel on the
                // server, and setting the event releases anyone waiting for the request.
                if (bw.CancellationPending)
                {
                    Logger.Instance().WriteLog(LogLevels.INFO, mySearchLogId + " Search was cancelled BEFORE performing the request");
                    e.Cancel = true;
                    canceledBeforeSearchrequestSent = true;
                    searchRequestSent.Set();
                    return;
                }

                Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + " Performing search API request ...");

                // Request() is called on this worker thread; the lines after it use its Response
                // and Error.
                SearchResultsAPI res = e.Argument as SearchResultsAPI;
                res.Request();

                // Cancelled while the request was running: the server did get the search, so
                // canceledBeforeSearchrequestSent stays false and onCancelRunning still sends the
                // server cancel.
                if (bw.CancellationPending)
                {
                    Logger.Instance().WriteLog(LogLevels.INFO, mySearchLogId + " Search was cancelled BEFORE results arrived");
                    e.Cancel = true;
                    searchRequestSent.Set();
                    return;
                }

                // Null when the server sent an error or a response of another type;
                // logResponseError below reports which case it was.
                TrackSearchResults trackSearchResultsFromServer = res.Response as TrackSearchResults;
                // Set before the reply is processed, so waiters are released as soon as the
                // request has completed.
                searchRequestSent.Set();

                Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format("{0} Performed search API request: results.ok={1}, error={2}, revision={3}",
                    mySearchLogId, trackSearchResultsFromServer != null, res.Error != null, initialRevision));

                // If there is explosion of code after this point, the common cause is most likely result==null or unexpected type of result.
                // Normally the stock of displayed items should be unchanged if internet connectivity is lost or some other temporary
                // connectivity problem arises, but if user geos logged out then the server will return an error in place of track search
                // results and in this case we most probably want the screen to be cleared out of visible results (otherwise the list
                // is stuck on pre-login results).
                if (trackSearchResultsFromServer == null)
                {
                    logResponseError(res);
                    return;
                }

                trackSearchResultsFromServer.FixNullProperties();

                // Store revision of this search reply so that we can tell if future PubSub events are related to this reply
                initialRevision = trackSearchResultsFromServer.revision;

                // BuildSearchResult is passed as a callback, so results read from the reply are
                // built into their groups on this worker thread with the current mode flags.
                SearchCompletedData scData = new SearchCompletedData(trackSearchResultsFromServer, artistNameFromProposal, artistUidFromProposal, BuildSearchResult);

                // Handle 'groups' attribute of list view groups
                List<ListItem> groups = trackSearchResultsFromServer.groups;

                Logger.Instance().WriteLog(LogLevels.INFO, string.Format("{0} Received tracksearchresults response: revision={1}, {2} groups, {3} search results, {4}",
                    mySearchLogId, trackSearchResultsFromServer.revision, groups.Count, trackSearchResultsFromServer.searchresults.Count,
                    trackSearchResultsFromServer.accumulationInformation));

                // With albums present, each album is added and then only the groups whose groupID
                // equals that album's itemID, in album order. Example: albums 5 and 9 and groups
                // with groupIDs 5, 9, 5 give album 5, its two groups, album 9, its group. Groups
                // that match no album are not added. Without albums, every group is added in
                // server order.
                List<Album> albumList = trackSearchResultsFromServer.albums.OfType<Album>().ToList();

                if (albumList.Count > 0)
                {
                    foreach (Album alb in trackSearchResultsFromServer.albums.OfType<Album>())
                    {
                        scData.addAlbumItem(alb);
                        int albumItemId = alb.itemID;
                        addAlbumTracksToResults(groups.Where(item => item.groupID == albumItemId), scData);
                    }
                }
                else
                {
                    addAlbumTracksToResults(groups, scData);
                }

                // Handed to onSearchFinished through RunWorkerCompleted.
                e.Result = scData;
            }
        }

        /// <summary>
        /// BuildGroup returns null for item types other than Track and Artist; those are skipped,
        /// so the result holds only groups that were built.
        /// </summary>
        private void addAlbumTracksToResults(IEnumerable<ListItem> listOfGroups, SearchCompletedData scData)
        {
            foreach (ListItem listGroup in listOfGroups)
            {
                SearchMusicGroupBase grp = BuildGroup(listGroup);

                if (grp != null)
                {
                    scData.addGroupItemToResults(grp);
                }
            }
        }

        /// <summary>
        /// Add Group object or items combined with group.
        /// </summary>
        /// <param name="grp"></param>
        private void addTrackGroupToGUI(SearchMusicGroupBase grp)
        {
            // Best-only mode shows a group with results as one combined row (its first result
            // carrying the group title) and an empty group as its header alone. Normal mode adds
            // the header, every result unindented, then a Show all row when more results exist and
            // the group is not expanded.
            if (isBestOnlyMode)
            {
                if (grp.SearchResults.Count > 0)
                    visibleListBoxItems.Add(GetCombinedItem(grp));
                else
                    // this group is still empty, add group item only
                    visibleListBoxItems.Add(grp);
            }
            else
            {
                visibleListBoxItems.Add(grp);

                // then add its search results
                foreach (SearchResultData sr in grp.SearchResults)
                {
                    sr.IsIndentedToLeft = false;
                    visibleListBoxItems.Add(sr);
                }

                // add also a Show all item, if there are more results available ...
                if (grp.HasMoreAvailable && !grp.WasExpanded)
                {
                    visibleListBoxItems.Add(BuildShowAllItem(grp.ListItemData));
                }
            }
        }

        /// <summary>
        /// The Show all row carries the group's ListItem data, so it has the group's itemID and
        /// groupID; RemoveShowAll and AddShowAll match on both.
        /// </summary>
        private ShowAllResultsOfGroupItem BuildShowAllItem(ListItem itemData)
        {
            return new ShowAllResultsOfGroupItem(itemData, MyShowAllHandler);
        }

        /// <summary>
        /// Builds the best-only combined row by changing the group's first result in place: it
        /// takes the group title, shows a Show more button when the group has more, shows the
        /// group's track number if there is one, and gets the Show all handler and the mixed-item
        /// mark. The group must have at least one result.
        /// </summary>
        private SearchResultData GetCombinedItem(SearchMusicGroupBase grp)
        {
            SearchResultData item = grp.SearchResults[0];

            item.ShowMoreBtnOnSameListItem = grp.HasMoreAvailable;
            item.Title = grp.Title;

            if (isBestOnlyMode && !string.IsNullOrEmpty(grp.TrackNumber))
            {
                item.IsTrackNumberVisible = true;
                item.TrackNumber = grp.TrackNumber;
            }

            item.showAllHandler = MyShowAllHandler;
            item.IsMixedItem = true;

            return item;
        }

        /// <summary>
        /// Runs when the search worker completes. Cancelled is checked first because reading Result
        /// of a cancelled run throws. A SearchCompletedData result is queued to the GUI thread; a
        /// null or other result is only logged.
        /// </summary>
        private void onSearchFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + " API search was Canceled");
            }
            else if (e.Result == null)
            {
                Logger.Instance().WriteLog(LogLevels.ERROR, mySearchLogId + " API search has FAILED (null result from BgWorker)");
            }
            else if (e.Result is SearchCompletedData)
            {
                Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + " API search has finished OK");
                UIDispatcher.BeginInvoke(() => AddInitialSearchResultsToGui(e.Result as SearchCompletedData));
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.ERROR, mySearchLogId + " unexpected result type from API search: " + e.Result.GetType().ToString());
            }
        }

        /// <summary>
        /// GUI-thread first fill. It returns at once if the operation was destroyed, clears the
        /// reused data model and the group cache, then adds every item of the reply in order and
        /// updates the wished state of each wishable item and each non-null result in a group.
        /// Album items go in as they are, and groups go through addTrackGroupToGUI.
        /// </summary>
        private void AddInitialSearchResultsToGui(SearchCompletedData scd)
        {
            Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + " Begin AddInitialSearchResultsToGui");

            lock (this)
            {
                if (isDestroyed)
                    return;
            }

            // Clear resource because it might be a reused search model
            srDataModel.clearSearchDataModel(false);
            _cachedGroup.Clear();

            foreach (SearchMusicItemBase itm in scd.getListViewResults())
            {
                if (itm is IWishableItem)
                {
                    actionUpdateWishedState((IWishableItem)itm);
                }

                if (itm is ListView_AlbumBase)
                {
                    visibleListBoxItems.Add(itm);
                }
                else if (itm is SearchMusicGroupBase)
                {
                    SearchMusicGroupBase grp = itm as SearchMusicGroupBase;

                    foreach (SearchResultData sr in grp.SearchResults)
                    {
                        if (sr != null)
                        {
                            actionUpdateWishedState(sr);
                        }
                    }

                    addTrackGroupToGUI(grp);
                }
            }

            // The revision is stored only after the rows are in the list, so events of this
            // revision are accepted from now on; earlier ones were already dropped in
            // HandleSearchEvent.
            this.currentRevision = scd.trackSearchResults.revision;

            // Applies the accumulation info from the first reply, which sets the result counts
            // and, when a search state is present, the background-running indicator.
            SetAccumulationInformationData(scd.trackSearchResults.accumulationInformation);

            if (isBestOnlyMode)
            {
                // Queued rather than called, so the one-second timer is started after this method
                // has returned.
                UIDispatcher.BeginInvoke(StartTopHitsTimer);
            }

            // Turns off the GUI busy state whether or not any rows were added.
            srDataModel.SetGuiSearchRunning(false, mySearchLogId);

            Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + string.Format(" END AddInitialSearchResultsToGui, count={0}", visibleListBoxItems.Count));
        }

        /// <summary>
        /// Builds a SearchTrackData for a Track and an ArtistDataForTrackSearch for an Artist, and
        /// sets the new group's empty style. Any other type, or null, gives null and a warning.
        /// </summary>
        private SearchMusicGroupBase BuildGroup(ListItem groupItem)
        {
            SearchMusicGroupBase grp = null;
            if (groupItem is Track)
                grp = new SearchTrackData(groupItem as Track, artistNameFromProposal, showTrackNumbersForTracks, showArtists, canBeDisplayedOnTwoLines);
            else if (groupItem is Artist)
                grp = new ArtistDataForTrackSearch(groupItem as Artist);

            if (groupItem == null)
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " NULL group item");
            else if (grp == null)
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " Unexpected group type: " + groupItem.GetType().FullName);
            else
                NotifyIfGroupIsEmpty(grp);

            return grp;
        }

        /// <summary>
        /// Builds a result row for a TrackSearchResult (with the plugin found from its source) or a
        /// LocalTrack, appends it to parentGroup.SearchResults and refreshes the group's empty
        /// style, so the group has at least one result afterwards. Other types give null and
        /// nothing is added. parentGroup must not be null for the two accepted types.
        /// </summary>
        private SearchResultData BuildSearchResult(ListItem searchResultOrLocalTrack, SearchMusicGroupBase parentGroup)
        {
            SearchResultData srDataItem = null;
            if (searchResultOrLocalTrack is TrackSearchResult)
            {
                TrackSearchResult srResult = searchResultOrLocalTrack as TrackSearchResult;
                SearchPluginInfo plugin = businessLogic.PluginsStore.FindSearchPlugin(srResult.source);

                // Two-line display needs both best-only mode and a proposal type that allows it.
                srDataItem = new SearchResultData(srResult, parentGroup, plugin, isBestOnlyMode && canBeDisplayedOnTwoLines, isBestOnlyMode);
            }
            else if (searchResultOrLocalTrack is LocalTrack)
            {
                LocalTrack lt = searchResultOrLocalTrack as LocalTrack;
                srDataItem = new SearchResultData(lt, parentGroup, isBestOnlyMode && canBeDisplayedOnTwoLines);
            }
            else
            {
                if (searchResultOrLocalTrack == null)
                {
                    Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " NULL search result item");
                }
                else
                {
                    Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " Unexpected search result type: " + searchResultOrLocalTrack.GetType().FullName);
                }
                return null;
            }

            // Results can show a wish icon only in best-only mode.
            srDataItem.CanHaveWishIcon = isBestOnlyMode;
            parentGroup.SearchResults.Add(srDataItem);

            NotifyIfGroupIsEmpty(parentGroup);

            return srDataItem;
        }

        /// <summary>
        /// Example: in best-only mode (not an artist all-albums request) a group with zero results
        /// gets the disabled style; once BuildSearchResult adds a result the style is cleared.
        /// </summary>
        private void NotifyIfGroupIsEmpty(SearchMusicGroupBase grp)
        {
            grp.UseDisabledEmptyGroupStyle = canDisplayEmptyGroupInfo && grp.SearchResults.Count == 0;
        }

        /// <summary>
        /// Applies one replaced group from an event. Normal mode only adds or removes the group's
        /// Show all row. Best-only mode either rebuilds a visible empty header, or turns a combined
        /// row back into a group with that row as its only result. The return value is the group
        /// when it was put into the list, so the caller can select it, and null otherwise.
        /// </summary>
        private object ReplaceGroupItem(ListItem groupItem, bool hasMoreAvailable)
        {
            if (groupItem == null)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " UNEXPECTED error: ReplaceGroupItem: NULL Track");
                return null;
            }

            SearchMusicGroupBase grpItem = GetGroupFromVisibleList(groupItem.itemID);
            if (isBestOnlyMode)
            {
                bool searchForCombinedSearchResult = false;

                if (grpItem != null)
                {
                    if (grpItem.SearchResults.Count == 0)
                    {
                        // The header row is found by the group's itemID; if it is gone nothing is
                        // rebuilt.
                        int idx = this.FindIndex(
                                itm => itm.ListItemData.itemID == groupItem.itemID);

                        if (idx >= 0)
                        {
                            // Replaced by a group built from the event data, so changed titles or
                            // flags are shown. The new group has no results, so it keeps the empty
                            // style where that is enabled.
                            visibleListBoxItems[idx] = BuildGroup(groupItem);
                        }
                    }
                }
                else
                {
                    // No visible header means the group is either shown as a combined row or not
                    // shown at all.
                    searchForCombinedSearchResult = true;
                }

                if (searchForCombinedSearchResult)
                {
                    // There is an existing combined search result, belonging to this group?
                    SearchMusicItemBase existingCombinedSearchItem = visibleListBoxItems.OfType<SearchMusicItemBase>().FirstOrDefault(
                        itm => itm.ListItemData.groupID == groupItem.itemID);

                    if (existingCombinedSearchItem != null && existingCombinedSearchItem is SearchResultData)
                    {
                        SearchResultData combinedSearchItem = existingCombinedSearchItem as SearchResultData;

                        // Convert old item to group + search result
                        grpItem = BuildGroup(groupItem);

                        // The Show more button stays on the row only when more results exist and
                        // the group is not expanded; Show less goes on the group only when
                        // expanded.
                        combinedSearchItem.ShowMoreBtnOnSameListItem = hasMoreAvailable && !grpItem.WasExpanded;
                        grpItem.ShowLessBtnOnSameListItem = grpItem.WasExpanded;

                        // The existing row becomes the new group's only result, so the group holds
                        // one result and its empty style is cleared.
                        grpItem.SearchResults.Add(combinedSearchItem);

                        grpItem.IsWished = combinedSearchItem.IsWished;

                        combinedSearchItem.ParentGroup_WasExtendedChanged(grpItem.WasExpanded);
                        this.NotifyIfGroupIsEmpty(grpItem);

                        // Index of the combined row, found by its own itemID.
                        int idx = FindIndex(itm => itm.ListItemData.itemID == combinedSearchItem.ListItemData.itemID);
                        
                        // Expanded: the row becomes an indented result without a track number, and
                        // the group header is inserted at the row's index, pushing the row one
                        // place down under it.
                        if (grpItem.WasExpanded)
                        {
                            combinedSearchItem.IsIndentedToLeft = true;
                            combinedSearchItem.IsTrackNumberVisible = false;

                            if (idx >= 0)
                            {
                                InsertData(grpItem, idx);

                                return grpItem;
                            }
                        }
                        else if (grpItem.HasMoreAvailable)
                        {
                            if (idx >= 0)
                            {
                                if (combinedSearchItem.ParentGroup.HasMoreAvailable)
                                {
                                    visibleListBoxItems[idx] = grpItem;
                                    return grpItem;
                                }
                                else
                                {
                                    visibleListBoxItems[idx] = this.GetCombinedItem(grpItem);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Normal mode keeps group rows and only syncs the Show all row with the event's
                // moreAvailable.
                if (hasMoreAvailable)
                    AddShowAll(groupItem);
                else
                    RemoveShowAll(groupItem);
            }

            return null;
        }

        /// <summary>
        /// Handles an insert batch that contains groups. It walks the data backwards twice, first
        /// building the groups and then attaching each result to the group with the matching
        /// itemID, then inserts the groups one by one after the same predecessor. Example: data G1,
        /// G2 after P: G2 goes in right after P, then G1 in front of it, giving P, G1, G2.
        /// </summary>
        private void BuildGroupToInsert(List<ListItem> data, int? predecessorItemID)
        {
            List<SearchMusicGroupBase> grpList = new List<SearchMusicGroupBase>();
            for (int i = data.Count - 1; i >= 0; i--)
            {
                ListItem li = data[i];
                if (li is Track || li is Artist)
                {
                    SearchMusicGroupBase grp = BuildGroup(li);
                    grpList.Add(grp);
                }
            }

            for (int i = data.Count - 1; i >= 0; i--)
            {
                ListItem li = data[i];
                if (li is TrackSearchResult || li is LocalTrack)
                {
                    SearchMusicGroupBase grp = grpList.FirstOrDefault(itm => itm.ListItemData.itemID == li.groupID);
                    BuildSearchResult(li, grp);
                }
            }

            foreach (SearchMusicGroupBase grp in grpList)
            {
                InsertGroupItem(grp, predecessorItemID);
            }
        }

        /// <summary>
        /// First cached entry for the group ID, or null.
        /// </summary>
        private CacheGroupItem GetCacheGroupFromCacheList(int groupID)
        {
           return _cachedGroup.FirstOrDefault(itm => itm.GetItemId() == groupID);
        }

        /// <summary>
        /// First visible item with this itemID, of any row type.
        /// </summary>
        private SearchMusicItemBase GetItemFromVisibleList(int itemID)
        {
           return visibleListBoxItems.OfType<SearchMusicItemBase>().FirstOrDefault(itm => itm.ListItemData.itemID == itemID);
        }

        /// <summary>
        /// Null when the item is missing or is not a group row, e.g. a group shown only as a
        /// combined row has no row with its own itemID.
        /// </summary>
        private SearchMusicGroupBase GetGroupFromVisibleList(int groupID)
        {
            SearchMusicItemBase itm = this.GetItemFromVisibleList(groupID);

            if (itm is SearchMusicGroupBase)
                return itm as SearchMusicGroupBase;

            return null;
        }

        /// <summary>
        /// Works out where a group goes. No predecessor means the top (index 0). Otherwise it finds
        /// the predecessor row, or a combined row belonging to that group, and returns the first
        /// index after it whose row is not in that group, or Count at the end. Example: rows G7,
        /// a(7), b(7), G9 with predecessor 7 give 3. If the predecessor is not visible it uses the
        /// predecessor of its cached entry; if that fails it returns -1.
        /// </summary>
        private int GetGroupIndexToInsertInVisibleList(int? predecessorItemID)
        {
            if (!predecessorItemID.HasValue)
            {
                return 0;
            }

            int predecessorIndex = this.FindIndex(itm => itm.ListItemData.itemID == predecessorItemID.Value || 
                    (itm is SearchResultData && (itm as SearchResultData).IsMixedItem && itm.ListItemData.groupID == predecessorItemID.Value));
            if (predecessorIndex >= 0)
            {
                int searchIndex = 0;
                for (searchIndex = predecessorIndex + 1; searchIndex < visibleListBoxItems.Count; searchIndex++)
                {
                    SearchMusicItemBase itm = (visibleListBoxItems[searchIndex] as SearchMusicItemBase);
                    if (!(itm.ListItemData.groupID == predecessorItemID.Value))
                    {
                        return searchIndex;
                    }
                }

                return searchIndex;
            }

            CacheGroupItem cacheGroup = GetCacheGroupFromCacheList(predecessorItemID.Value);
            if (cacheGroup != null)
            {
                // A cached predecessor is not on screen, so the group goes where that predecessor
                // would go.
                return GetGroupIndexToInsertInVisibleList(cacheGroup.predecessorID);
            }

            return -1;
        }

        private void InsertData(SearchMusicItemBase itm, int index)
        {
            visibleListBoxItems.Insert(index, itm);
        }

        //those elements are not followed by the group item
        private void InsertGroupItem(SearchMusicGroupBase groupItem, int? predecessorItemID)
        {
            // A group with no known position (-1) is cached with its predecessor. Otherwise its
            // wished state is updated, and normal mode inserts header, results and a Show all row
            // when more exist and the group is not expanded. Best-only mode caches a group with no
            // results until one arrives, inserts one result as a combined row, and inserts two or
            // more as a header with indented results.
            if (groupItem == null)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " UNEXPECTED error: InsertGroupItem: NULL Group Item");
                return;
            }

            int insertIndex = GetGroupIndexToInsertInVisibleList(predecessorItemID);

            Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + string.Format(" InsertGroupItem: Item ID: {0}, predecessorItemID= {1}, insertIndex ={2}",
                groupItem.ListItemData.itemID, predecessorItemID.HasValue ? predecessorItemID.Value : -1, insertIndex));


            // Cached groups are placed later by InsertSearchResult or used as a position anchor by
            // GetGroupIndexToInsertInVisibleList.
            if (insertIndex < 0)
            {
               _cachedGroup.Add(new CacheGroupItem(groupItem, predecessorItemID));
            }
            else
            {
                if (groupItem is IWishableItem)
                {
                    actionUpdateWishedState((IWishableItem)groupItem);
                }

                if (!isBestOnlyMode)
                {
                    InsertData(groupItem, insertIndex);
                    
                    foreach (SearchResultData item in groupItem.SearchResults)
                    {
                        insertIndex++;
                        InsertData(item, insertIndex);
                    }

                    // add also a Show all item, if there are more results available ...
                    if (groupItem.HasMoreAvailable && !groupItem.WasExpanded)
                    {
                        insertIndex++;
                        InsertData(BuildShowAllItem(groupItem.ListItemData), insertIndex);
                    }
                }
                else
                {
                    if (groupItem.SearchResults.Count == 0)
                    {
                        _cachedGroup.Add(new CacheGroupItem(groupItem, predecessorItemID));
                    }
                    else if (groupItem.SearchResults.Count == 1)
                    {
                        InsertData(GetCombinedItem(groupItem), insertIndex);
                    }
                    else
                    {
                        InsertData(groupItem, insertIndex);

                        foreach (SearchResultData item in groupItem.SearchResults)
                        {
                            insertIndex++;
                            item.IsIndentedToLeft = true;
                            InsertData(item, insertIndex);
                        }
                    }
                }
            }
        }

        //Insert search result Or first local track what ever came faster from server  
        private void InsertSearchResult(ListItem searchResultOrLocalTrack, int? predecessorItemID, bool refreshExistingItem)
        {
            // Adds one result from an insert event to its group. If the group is not visible but
            // is cached, the result is added to it and the group is placed with its cached
            // predecessor. A visible empty header in best-only mode is swapped for a combined row.
            // Otherwise the row goes in after a same-group predecessor, or right after the group
            // header, or at the end in best-only mode without a predecessor. If no group is found,
            // only a warning is written.
            if (searchResultOrLocalTrack == null)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " UNEXPECTED error: InsertSearchResult: NULL Search Result");
                return;
            }

            SearchResultData srDataItem = null;
            SearchMusicGroupBase srGroupItem = GetGroupFromVisibleList(searchResultOrLocalTrack.groupID);
            if (srGroupItem != null)
            {
                // The first result of an empty best-only group turns the header row into a
                // combined row instead of adding a second row.
                if (isBestOnlyMode && srGroupItem.SearchResults.Count == 0)
                {
                    BuildSearchResult(searchResultOrLocalTrack, srGroupItem);
                    SearchResultData sr = GetCombinedItem(srGroupItem);
                    int gIdx = FindIndex(itm => itm.ListItemData.itemID == searchResultOrLocalTrack.groupID);
                    if (gIdx != -1)
                    {
                        visibleListBoxItems[gIdx] = sr;
                    }

                    return;
                }
            }
            else
            {
                CacheGroupItem cacheGroup = GetCacheGroupFromCacheList(searchResultOrLocalTrack.groupID);

                srGroupItem = cacheGroup != null ? cacheGroup.GetGroup() : null;
                if (srGroupItem != null)
                {
                    // With its first result added, InsertGroupItem can now place a best-only group
                    // (as a combined row) that had been cached for having none.
                    BuildSearchResult(searchResultOrLocalTrack, srGroupItem);
                    InsertGroupItem(srGroupItem, cacheGroup.predecessorID);

                    return;
                }
            }

            if (srGroupItem == null)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " InsertSearchResult: SR group NOT FOUND: itemID=" + searchResultOrLocalTrack.groupID);
            }
            else
            {
                srDataItem = BuildSearchResult(searchResultOrLocalTrack, srGroupItem);
                // In best-only mode the row is indented only when the group now has more than one
                // result, matching the header-plus-indented-results layout.
                srDataItem.IsIndentedToLeft = isBestOnlyMode && srGroupItem.SearchResults.Count > 1;

                int idx = -1;
                int dataItemIdx = -1;
                SearchMusicItemBase predecessor = null;

                // Calculate position
                if (predecessorItemID.HasValue)
                {
                    predecessor = GetItemFromVisibleList(predecessorItemID.Value);
                }

                if (predecessor != null)
                {
                    // A predecessor in the same group places the new row right after it; a
                    // predecessor from another group places it right after this group's header.
                    if (predecessor.ListItemData.groupID == searchResultOrLocalTrack.groupID)
                    {
                        dataItemIdx = this.FindIndex(itm => itm.ListItemData.itemID == predecessor.ListItemData.itemID);
                    }
                    else
                    {
                        dataItemIdx = this.FindIndex(itm => itm.ListItemData.itemID == srGroupItem.ListItemData.itemID);
                    }

                    if (dataItemIdx >= 0)
                    {
                        idx = dataItemIdx + 1;
                    }
                }
                else
                {
                    if (!isBestOnlyMode)
                    {
                        dataItemIdx = this.FindIndex(itm => itm.ListItemData.itemID == srGroupItem.ListItemData.itemID);
                        if (dataItemIdx >= 0)
                        {
                            idx = dataItemIdx + 1;
                        }
                    }
                    else
                    {
                        // In best-only mode without a visible predecessor the row is appended at
                        // the end of the list.
                        idx = visibleListBoxItems.Count;
                    }
                }

                if (idx >= 0)
                {
                    // Only the first result handled for an insert event comes with
                    // refreshExistingItem true; the row at dataItemIdx is taken out and the
                    // predecessor inserted at that index before the new row goes in.
                    if (predecessor != null & refreshExistingItem)
                    {
                        visibleListBoxItems.RemoveAt(dataItemIdx);
                        visibleListBoxItems.Insert(dataItemIdx, predecessor);
                    }

                    InsertData(srDataItem, idx);
                }
            }
        }

        /// <summary>
        /// First group row after startIndex, or null if there is none up to the end of the list.
        /// </summary>
        private SearchMusicGroupBase FindNextGroup(int startIndex)
        {
            for (int idx = startIndex + 1; idx < visibleListBoxItems.Count; idx++)
            {
                SearchMusicItemBase itm = visibleListBoxItems[idx] as SearchMusicItemBase;

                if (itm is SearchMusicGroupBase)
                {
                    return itm as SearchMusicGroupBase;
                }
            }

            return null;
        }

        /// <summary>
        /// Called in context of a GUI thread queued by curling servlets by calling UIDispatcher.BeginInvoke()
        /// </summary>
        /// <param name="searchEvent"></param>
        private void HandleSearchEventFromGuiThread(jData.events.TormeraAPIEventBase searchEvent)
        {
            // Runs on the GUI thread. The destroyed flag is read again because the operation may
            // have been destroyed after the event was queued. Replace events may return an item to
            // select and do not scroll; insert events scroll; entity events do neither.
            bool wasDestroyed = false;
            lock (this)
            {
                wasDestroyed = this.isDestroyed;
            }

            if (wasDestroyed)
                return;

            object selectItem = null;
            bool scrollToItem = false;

            if (searchEvent is ReplaceItems)
            {
                selectItem = HandleReplaceEvent(searchEvent as ReplaceItems);
                scrollToItem = false;
            }
            else if (searchEvent is InsertItems)
            {
                HandleInsertEvent(searchEvent as InsertItems);
                scrollToItem = true;
            }
            else if (searchEvent is EntityAPIEventBase)
            {
                HandleEntityEvent(searchEvent as EntityAPIEventBase);
            }

            // isDestroyed is volatile, so this read sees a destroy made on another thread while
            // the event was being handled.
            if (scrollToItem && !isDestroyed)
                businessLogic.updateScrollPosition();

            if (selectItem != null && !isDestroyed)
                businessLogic.SelectItemInList(selectItem);
        }

        /// <summary>
        /// Applies every Track and Artist in the event. The returned item comes from the last one
        /// handled, so e.g. a replaced group followed by a Track that returns null gives null;
        /// items of other types are logged.
        /// </summary>
        private object HandleReplaceEvent(ReplaceItems replaceEvent)
        {
            object selectItem = null;
            foreach (ListItem itm in replaceEvent.data.OfType<ListItem>())
            {
                if (itm is Track)
                    selectItem = ReplaceGroupItem(itm, (itm as Track).moreAvailable);
                else if (itm is Artist)
                    selectItem = ReplaceGroupItem(itm, (itm as Artist).moreAvailable);
                else if (itm != null)
                {
                    Logger.Instance().WriteLog(LogLevels.ERROR, mySearchLogId + " HandleReplaceEvent: unexpected type: " + itm.GetType().FullName);
                }
            }

            return selectItem;
        }

        /// <summary>
        /// If the batch holds any Track or Artist, the whole batch goes to BuildGroupToInsert so
        /// results can join groups from the same batch. Otherwise results are inserted from the
        /// end, each after the same predecessor, which keeps data order: r1, r2 after P gives P,
        /// r1, r2.
        /// </summary>
        private void HandleInsertEvent(InsertItems insertEvent)
        {
            List<ListItem> list = insertEvent.data.OfType<ListItem>().ToList();
            if (list.Exists(itm => itm is Track || itm is Artist))
            {
                BuildGroupToInsert(list, insertEvent.predecessorItemID);
            }
            else
            {
                bool refreshExistingItem = true;
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    ListItem li = list[i];
                    //seaarchresult
                    if (li is TrackSearchResult || li is LocalTrack)
                    {
                        InsertSearchResult(li, insertEvent.predecessorItemID, refreshExistingItem);
                        // Only the first result handled (the last in the data) gets the refresh
                        // flag.
                        refreshExistingItem = false;
                    }
                    else if (li != null)
                    {
                        Logger.Instance().WriteLog(LogLevels.ERROR, mySearchLogId + " HandleInsertEvent: unexpected type: " + li.GetType().FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Only an entity event whose livingobject is "accumulationInformation" and whose data is
        /// the accumulation info type is applied; other entity events are ignored.
        /// </summary>
        private void HandleEntityEvent(EntityAPIEventBase entityEvent)
        {
            if ("accumulationInformation".Equals(entityEvent.livingobject) && entityEvent.data is TrackSearchResultsAccumulationInformationEntityItem)
            {
                TrackSearchResultsAccumulationInformationEntityItem accInfo = entityEvent.data as TrackSearchResultsAccumulationInformationEntityItem;
                Logger.Instance().WriteLog(LogLevels.DEBUG, mySearchLogId + " Accumulation Info event: " + accInfo.ToString());

                SetAccumulationInformationData(accInfo);
            }
        }

        /// <summary>
        /// Does nothing for null info or a destroyed operation. Otherwise it sets the displayed and
        /// available counts and, when a search state is given, treats any state other than
        /// "ongoing" as finished, which turns off the background indicator and stops a later cancel
        /// from going to the server. An empty state leaves both as they were.
        /// </summary>
        private void SetAccumulationInformationData(TrackSearchResultsAccumulationInformationEntityItem accInfo)
        {
            if (accInfo != null && !isDestroyed)
            {
                srDataModel.setSearchResultsCount(accInfo.resultsDisplayed, accInfo.resultsAvailable);

                if (!string.IsNullOrEmpty(accInfo.searchState))
                {
                    searchFinishedOnServer = !accInfo.searchState.Equals("ongoing");
                    srDataModel.SetBackgroundSearchRunning(!searchFinishedOnServer, mySearchLogId);
                }
            }
        }

        /// <summary>
        /// Show all and Show more handler for a group. It asks the server for more results of that
        /// group for this resource, limited to 4 in best-only mode and unlimited otherwise, and
        /// sends the request on a worker nobody waits for. Nothing here reads the response.
        /// </summary>
        private void MyShowAllHandler(int groupItemId)
        {
            int? resultLimit = null;

            if (isBestOnlyMode)
            {
                resultLimit = showMoreMaxResultNumber_forbestonlymode;
            }

            SearchResultsAPI additionalResAPIOp = SearchResultsAPI.additionalSearchResults(groupItemId, resourceId, resultLimit, null);
            Logger.Instance().WriteLog(LogLevels.INFO, mySearchLogId + " Show all clicked groupID: " + groupItemId);

            BackgroundWorker wr = new BackgroundWorker();
            wr.WorkerSupportsCancellation = false;
            wr.DoWork += new DoWorkEventHandler(additionalResAPIOp.Request);
            wr.RunWorkerAsync();
        }

        /// <summary>
        /// Adds a Show all row for the group unless one with the same itemID and groupID is already
        /// there. The row goes right before the next group row, or at the end if no group follows;
        /// e.g. rows G1, a, b, G2 put it at index 3. A missing group row is only logged.
        /// </summary>
        private void AddShowAll(ListItem groupItem)
        {
            ShowAllResultsOfGroupItem existingShowAllItem =
                visibleListBoxItems.OfType<ShowAllResultsOfGroupItem>().FirstOrDefault(
                    itm => itm.ListItemData.itemID == groupItem.itemID && itm.ListItemData.groupID == groupItem.groupID);

            if (existingShowAllItem != null)
                return;

            SearchMusicItemBase trackGroup = visibleListBoxItems.OfType<SearchMusicItemBase>().FirstOrDefault(
                    itm => itm.ListItemData.itemID == groupItem.itemID);

            if (trackGroup == null)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " AddShowAll: group not found: " + groupItem);
                return;
            }

            int trackGroupIndex = FindIndex(itm => itm.ListItemData.itemID == trackGroup.ListItemData.itemID);
            if (trackGroupIndex < 0)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " AddShowAll: group index not found: " + groupItem);
                return;
            }

            int idx = -1;
            SearchMusicGroupBase nextGroup;
            nextGroup = FindNextGroup(trackGroupIndex);
            if (nextGroup == null)
            {
                idx = visibleListBoxItems.Count;
            }
            else
            {
                idx = FindIndex(itm => itm.ListItemData.itemID == nextGroup.ListItemData.itemID);
            }

            if (idx >= 0)
            {
                existingShowAllItem = BuildShowAllItem(groupItem);
                visibleListBoxItems.Insert(idx, existingShowAllItem);
            }
        }

        /// <summary>
        /// In best-only mode it first hides the track number and Show more button on the first
        /// result row of the group. It then removes the group's Show all row, matched on itemID,
        /// groupID and row type; a missing group or row is only logged.
        /// </summary>
        private void RemoveShowAll(ListItem groupItem)
        {
            if (isBestOnlyMode)
            {
                SearchResultData combinedSearchResult = visibleListBoxItems.OfType<SearchResultData>().ToList()
                    .FirstOrDefault(i => i.ListItemData.groupID == groupItem.itemID);
                if (combinedSearchResult != null)
                {
                    combinedSearchResult.IsTrackNumberVisible = false;
                    combinedSearchResult.ShowMoreBtnOnSameListItem = false;
                }
            }

            SearchMusicItemBase groupDataItem = visibleListBoxItems.OfType<SearchMusicItemBase>()
                .FirstOrDefault(itm => itm.ListItemData.groupID == groupItem.itemID);
            if (groupDataItem == null)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " RemoveShowAll: group not found: " + groupItem);
                return;
            }

            int showAllDataItemIdx = FindIndex(itm =>
                itm.ListItemData.itemID == groupItem.itemID &&
                itm.ListItemData.groupID == groupItem.groupID &&
                itm is ShowAllResultsOfGroupItem);

            if (showAllDataItemIdx >= 0)
            {
                visibleListBoxItems.RemoveAt(showAllDataItemIdx);
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, mySearchLogId + " RemoveShowAll: button not found for group: " + groupItem);
            }
        }

        /// <summary>
        /// Restarts the one-second top hits timer, but only while a callback is still set and the
        /// operation is not destroyed.
        /// </summary>
        private void StartTopHitsTimer()
        {
            StopTopHitsTimer();

            bool doLoadTopHits = false;
            lock (this)
            {
                doLoadTopHits = onTopHitsGroupLoaded != null && !isDestroyed;
            }

            if (doLoadTopHits)
            {
                onTopHitsChangedTimer = new DispatcherTimer();
                onTopHitsChangedTimer.Interval = new TimeSpan(0, 0, 1); // 1 second fixed delay
                onTopHitsChangedTimer.Tick += OnTopHitsChangedTimerFired;
                onTopHitsChangedTimer.Start();
            }
        }

        private void StopTopHitsTimer()
        {
            if (onTopHitsChangedTimer != null)
            {
                onTopHitsChangedTimer.Stop();
                onTopHitsChangedTimer = null;
            }
        }

        /// <summary>
        /// One-shot: the timer is stopped and the callback is taken and cleared under the lock, so
        /// it runs at most once and never after destruction. It is queued on the dispatcher rather
        /// than called directly.
        /// </summary>
        private void OnTopHitsChangedTimerFired(object sender, EventArgs e)
        {
            StopTopHitsTimer();

            Action action = null;
            lock (this)
            {
                if (!isDestroyed)
                    action = onTopHitsGroupLoaded;

                onTopHitsGroupLoaded = null;
            }

            if (action != null)
                UIDispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Searches a snapshot of the list, skipping rows that are not SearchMusicItemBase. The
        /// index refers to the same position in visibleListBoxItems, and -1 means no match.
        /// </summary>
        private int FindIndex(Predicate<SearchMusicItemBase> match)
        {
            return visibleListBoxItems.ToList<object>().FindIndex(i => i is SearchMusicItemBase && match(i as SearchMusicItemBase));
        }
    }
}
