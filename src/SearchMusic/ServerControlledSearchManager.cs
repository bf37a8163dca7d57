/*
 * Runs track searches requested by the server through events and streams their results and plugin
 * states back. ServerControlledSearchManager is a singleton. Initialize must be called first to
 * store the searcher factory and subscribe to "tracksearch" events and session changes. A DoSearch
 * event starts an operation with a fresh background searcher, and a CancelSearch event cancels one
 * by ID, both through SearchOperationsManager. Each ServerControlledSearchOperation polls its
 * searcher on a BackgroundWorker, sends results in batches and reports plugins as they finish. On
 * timeout or cancellation it reports the remaining plugins and cleans up.
 */
using System;
using System.Collections.Generic;
using IxroVex.TormeraEvents;
using jData.events.Search;
using BelsaTra.Utils;
using IxroVex.TormeraSessions;
using System.Text;
using log4net;

namespace SearchMusic
{
    public class ServerControlledSearchManager
    {
        /// <summary>
        /// Created eagerly. The private constructor makes this the only instance.
        /// </summary>
        public static ServerControlledSearchManager Instance { get; } = new ServerControlledSearchManager();

        private const string SEARCH_SLAVE_EVENT_FUNCTIONALITY = "tracksearch";

        private MessageEventDelegate myEventListener = null;
        private Func<IBackgroundSearcher> backgroundSearcherFactory;
        private readonly SearchOperationsManager searchOpManager = new SearchOperationsManager();

        private ServerControlledSearchManager()
        {
        }

        /// <summary>
        /// Must run before events are handled, because OnSearchControlEvent calls the stored
        /// factory for every valid DoSearch.
        /// </summary>
        public void Initialize(Func<IBackgroundSearcher> backgroundSearcherFactory)
        {
            this.backgroundSearcherFactory = backgroundSearcherFactory;

            // Add event listener for server events
            myEventListener = new MessageEventDelegate(OnSearchControlEvent);
            TormeraEventsFacade.Instance.AddMessageListener(SEARCH_SLAVE_EVENT_FUNCTIONALITY, null, myEventListener);

            TormeraSession.Instance.TormeraSessionChanged += OnTormeraSessionChanged;
        }

        /// <summary>
        /// Any session or account change cancels every running search, passing true to
        /// cancelAllRunningSearches.
        /// </summary>
        private void OnTormeraSessionChanged(bool accountChanged)
        {
            searchOpManager.cancelAllRunningSearches(true);
        }

        /// <summary>
        /// Does nothing unless Initialize ran, since myEventListener is set only there. Otherwise
        /// it unsubscribes in the reverse order of Initialize and then cancels all searches for
        /// shutdown.
        /// </summary>
        public void Shutdown()
        {
            if (myEventListener != null)
            {
                TormeraSession.Instance.TormeraSessionChanged -= OnTormeraSessionChanged;
                TormeraEventsFacade.Instance.RemoveMessageListener(SEARCH_SLAVE_EVENT_FUNCTIONALITY, null, myEventListener);
                searchOpManager.CancelAllSearchesAtShutdown();
            }
        }

        private void OnSearchControlEvent(jData.events.TormeraAPIEventBase searchControlEvent)
        {
            if (searchControlEvent is DoSearch)
            {
                DoSearch doSearch = searchControlEvent as DoSearch;
                // A DoSearch is ignored unless it has an ID, a search string and at least one
                // plugin. For example, an empty plugin list starts nothing and sends nothing back.
                if (!string.IsNullOrEmpty(doSearch.searchId)
                    && !string.IsNullOrEmpty(doSearch.searchString)
                    && doSearch.plugins.Count > 0)
                {
                    searchOpManager.StartNewSearch(doSearch, backgroundSearcherFactory.Invoke());
                }
            }
            else if (searchControlEvent is CancelSearch)
            {
                CancelSearch cancelSearch = searchControlEvent as CancelSearch;
                if (!string.IsNullOrEmpty(cancelSearch.searchId))
                {
                    searchOpManager.cancelSearchOperation(cancelSearch.searchId);
                }
            }
            else if (searchControlEvent != null)
            {
                // Null events fall through silently; any other unknown type is only logged.
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "ServerSearch - unknown event type: " + searchControlEvent.GetType().FullName);
            }
        }
    }

    internal class ServerControlledSearchOperation
    {
        /// <summary>
        /// maximumSearchDuration counts in units of this value. Results go out at the latest every
        /// 5000 ms or as soon as 200 are buffered, and at most 1000 per send unless the send is
        /// forced.
        /// </summary>
        private const int MAX_DURATION_PER_PLUGIN_MS = 1000;
        private const int MIN_DURATION_FOR_SEND_RESULTS = 5 * MAX_DURATION_PER_PLUGIN_MS;
        private const int MIN_COUNT_FOR_SEND_RESULTS = 200;
        private const int MAX_COUNT_FOR_SEND_RESULTS = 1000;

        /// <summary>
        /// Each of these states is sent for all still-running plugins at once through
        /// SendFixedPluginStates.
        /// </summary>
        private const string PLUGIN_SEARCH_STATUS_STARTED = "started";
        private const string PLUGIN_SEARCH_STATUS_CANCELING = "canceling";
        private const string PLUGIN_SEARCH_STATUS_CANCELED = "canceled";
        

        private readonly jData.events.Search.DoSearch doSearchEvent;
        public string SearchID {  get { return doSearchEvent.searchId; } }

        /// <summary>
        /// Both flags are volatile and also written under lock(this), because cancelling runs on
        /// its own worker while the search loop checks stopSendingReports before every send.
        /// </summary>
        private volatile bool isCanceled = false;
        private volatile bool stopSendingReports = false;

        private readonly string myToString;
        private System.ComponentModel.BackgroundWorker searchWorkerThread;
        /// <summary>
        /// Plugin IDs still expected to report. The set is filled from the DoSearch at start and
        /// shrinks as plugins finish; the sections that send states lock it.
        /// </summary>
        private System.Collections.Generic.HashSet<string> runningPlugins = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Results fetched from the searcher but not yet sent. Only the search worker thread uses
        /// this list.
        /// </summary>
        private System.Collections.Generic.List<IxroVex.TormeraServerAPI.SearchResultToSend> resultsToSend = new System.Collections.Generic.List<IxroVex.TormeraServerAPI.SearchResultToSend>();
        /// <summary>
        /// Filled by FetchResults and passed along with every batch of results sent.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> expectedResolvingInformation = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();

        /// <summary>
        /// Start of the 5000 ms send timer, reset after each batch.
        /// </summary>
        private int tickCountSinceLastSend = 0;
        private int cntTotalResultsSent = 0;

        private readonly Action<string> onFinishedAction;
        private readonly IBackgroundSearcher backgroundSearcher;

        public ServerControlledSearchOperation(jData.events.Search.DoSearch doSearchEvent, Action<string> onFinishedAction, IBackgroundSearcher backgroundSearcher)
        {
            this.doSearchEvent = doSearchEvent;
            this.myToString = "ServerSearchOp[" + doSearchEvent.searchId + "/" + doSearchEvent.searchString + "]";
            this.onFinishedAction = onFinishedAction;
            this.backgroundSearcher = backgroundSearcher;
        }

        public void StartSearchAsync()
        {
            searchWorkerThread = new System.ComponentModel.BackgroundWorker();
            searchWorkerThread.WorkerSupportsCancellation = true;
            searchWorkerThread.DoWork += onSearchRunning;
            searchWorkerThread.RunWorkerAsync();
        }
        /// <summary>
        /// When stopSendingReports is true, all later result and state sends are silenced,
        /// including the "canceling" state sent by the cancel worker.
        /// </summary>
        public void CancelSearchAsync(bool stopSendingReports)
        {
            lock (this)
            {
                this.stopSendingReports = stopSendingReports;
            }
            // do this in non-canceled thread => we must not break the coupling to the player
            // => otherwise the first playing song interrupts, alter next song will start normally
            System.ComponentModel.BackgroundWorker cancelAsapThread = new System.ComponentModel.BackgroundWorker();
            cancelAsapThread.WorkerSupportsCancellation = false; // there is nothing to stop; this MUST ALWAYS run now!
            cancelAsapThread.DoWork += onCancelingBackgroundWorker;
            cancelAsapThread.RunWorkerAsync();
        }
        private void onCancelingBackgroundWorker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Only the first cancel goes on. The flag is tested and set together under the lock,
            // so two concurrent cancels cannot both run the steps below.
            bool isAlreadyCanceled = false;
            lock (this)
            {
                isAlreadyCanceled = isCanceled;
                isCanceled = true;
            }

            if (isAlreadyCanceled)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_INFO, myToString + " Already canceled native search worker");
                return;
            }

            Logger.Instance().WriteLog(LogLevels.LOG_WARN, myToString + " Canceling native search worker ...");

            // stop now - gracefully, please
            backgroundSearcher.CancelSearchAsync();

            // another remark: Keep the logic by sending the status FIRST 
            // before sending leftover searchItems later on!
            SendFixedPluginStates(PLUGIN_SEARCH_STATUS_CANCELING);

            // the searchWorkerThread is still allowed to send leftover results
            // to force sending => call this:
            searchWorkerThread.CancelAsync();
        }
        /// <summary>
        /// Both send helpers read stopSendingReports under the lock but call the server outside it,
        /// so a cancel that lands right after the check does not stop that one send.
        /// </summary>
        private void sendSearchResultsToServer(List<IxroVex.TormeraServerAPI.SearchResultToSend> results, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> expectedResolvingInformation)
        {
            bool sendReport = true;
            lock (this) { if(stopSendingReports) sendReport = false; }
            if(sendReport) IxroVex.TormeraServerAPI.SearchAPI.sendSearchResults(SearchID, results, expectedResolvingInformation);
        }

        private void sendStatusToServer(System.Collections.Generic.Dictionary<string, string> status)
        {
            bool sendReport = true;
            lock (this) { if (stopSendingReports) sendReport = false; }
            if (sendReport) IxroVex.TormeraServerAPI.SearchAPI.sendSearchStatus(SearchID, status);
        }

        public override string ToString()
        {
            return myToString;
        }

        
        /// <summary>
        /// Runs on the worker thread for the whole search. It registers the plugins, starts the
        /// searcher and sends "started", then polls until the buffer is empty and no plugin runs, a
        /// cancel is pending, or the time budget is spent. Afterwards it sends leftovers, reports
        /// unfinished plugins as "canceled", clears its state and calls onFinishedAction with the
        /// search ID.
        /// </summary>
        private void onSearchRunning(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Logger.Instance().WriteLog(LogLevels.LOG_INFO, string.Format("{0} -  Search worker STARTED: maxDuration={1}, maxPages={2}", 
                myToString, doSearchEvent.maximumSearchDuration, doSearchEvent.maximumNumberOfResultPagesToVisit));
            int searchWorkerStartTick = Environment.TickCount;
            var myWorker = sender as System.ComponentModel.BackgroundWorker;

            // Plugins must be registered before "started" is sent, because SendFixedPluginStates
            // reports only what runningPlugins holds.
            runningPlugins.UnionWith(doSearchEvent.plugins);
            backgroundSearcher.StartSearch(doSearchEvent.searchString, doSearchEvent.plugins, doSearchEvent.maximumSearchDuration, doSearchEvent.maximumNumberOfResultPagesToVisit);

            // Important - send first packet to get track search dialog flying:
            SendFixedPluginStates(PLUGIN_SEARCH_STATUS_STARTED);
            tickCountSinceLastSend = Environment.TickCount;

            bool canStopWorker = false;
            // The budget adds 3000 ms of grace to the requested duration. For example,
            // maximumSearchDuration 10 allows 10 * 1000 + 3000 = 13000 ms.
            int totalDuration = MAX_DURATION_PER_PLUGIN_MS * doSearchEvent.maximumSearchDuration + 3000;
            int deltaTick = 0;
            while (!canStopWorker
                && !myWorker.CancellationPending
                && deltaTick <= totalDuration)
            {
                PeriodicSendResultsToSearchAPI(myWorker, false);
                // Done only when nothing is buffered and no plugin is left.
                canStopWorker = resultsToSend.Count == 0 && runningPlugins.Count == 0;
                deltaTick = Environment.TickCount - searchWorkerStartTick;
            }

            // send leftover searchResults
            if (resultsToSend.Count > 0)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_WARN, string.Format("{0} Search worker - sending {1} leftover results", myToString, resultsToSend.Count));
                // A forced send ignores the 1000 cap, so all buffered results go out in one call.
                PeriodicSendResultsToSearchAPI(myWorker, true);
            }

            // Only the timeout case stops the searcher here; a cancel already stopped it in
            // onCancelingBackgroundWorker.
            if (deltaTick >= totalDuration)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_WARN, string.Format("{0} Search worker - EXCEEDED duration: {1} >= {2} ms)", 
                    myToString, deltaTick, totalDuration));
                CheckAndLogPluginsWhichAreNotFinished();

                backgroundSearcher.CancelSearchAsync();
            }
            // How far the loop ran past the requested duration. For example, 13000 - 10 * 1000 =
            // 3000 ms when the full grace was used.
            int durationTooMuch = deltaTick - doSearchEvent.maximumSearchDuration * MAX_DURATION_PER_PLUGIN_MS;
            Logger.Instance().WriteLog(LogLevels.LOG_WARN, string.Format("{0} Search worker - finished loop: duration={1} ms (delta={2} ms)",
                myToString, deltaTick, durationTooMuch));

            // Reached after a cancel, a timeout, or an exit with results still buffered or plugins
            // still running. Every plugin still listed is reported "canceled".
            if (!canStopWorker)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_WARN, string.Format("{0} Search worker - cancel leftovers: {1} results still buffered, {2} plugins still running", myToString, resultsToSend.Count, runningPlugins.Count));
                SendFixedPluginStates(PLUGIN_SEARCH_STATUS_CANCELED);
                CheckAndLogPluginsWhichAreNotFinished();
                // turning off search bar can be done in Search Manager - not here
            }

            // State is cleared and the searcher cleaned up before the finish callback runs.
            runningPlugins.Clear();
            resultsToSend.Clear();
            backgroundSearcher.CleanUpSearch();

            if (onFinishedAction != null) onFinishedAction.Invoke(SearchID);
            Logger.Instance().WriteLog(LogLevels.LOG_WARN, string.Format("{0} Search worker FINISHED: sent {1} results", myToString, cntTotalResultsSent));
        }

        /// <summary>
        /// Sends one state map that gives the same state to every plugin still running. Nothing is
        /// sent when none run, so a cancel after all plugins finished sends no "canceling". The
        /// lock keeps the set from changing while it is copied and sent.
        /// </summary>
        private void SendFixedPluginStates(string pluginStateForAllPlugins)
        {
            int initialRunningPluginsCnt = 0;
            lock (runningPlugins)
            {
                initialRunningPluginsCnt = runningPlugins.Count;
                if (initialRunningPluginsCnt > 0)
                {
                    // copy all plugins and submit the same status
                    Dictionary<string, string> everyPluginHasSameStatus = new Dictionary<string, string>();
                    foreach (string pluginId in runningPlugins)
                    {
                        everyPluginHasSameStatus[pluginId] = pluginStateForAllPlugins;
                    }
                    sendStatusToServer(everyPluginHasSameStatus);
                }
            }
            if (initialRunningPluginsCnt > 0)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_INFO, string.Format("{0} Sent fixed plugin states: {1}, cnt.running.plugins={2}", myToString, pluginStateForAllPlugins.ToUpper(), initialRunningPluginsCnt));
            }
        }

        /// <summary>
        /// One polling step: pull new results, find finished plugins, send a batch if one is due,
        /// then send finished states only once the buffer is empty. It sleeps 100 ms when nothing
        /// went out.
        /// </summary>
        private void PeriodicSendResultsToSearchAPI(System.ComponentModel.BackgroundWorker myWorker, bool forceSendAllResults)
        {
            bool sentSomething = false;

            // at first fetch all new results
            backgroundSearcher.FetchResults(resultsToSend, expectedResolvingInformation);

            // remove any plugin from runningPlugins which is finished OR canceled+cleaned
            Dictionary<string, string> newlyFinishedPlugins = new Dictionary<string, string>();
            collectFinishedPlugins(newlyFinishedPlugins);

            // send all results if either the enough_results-limit or the timeout for sending is reached
            bool enough_results = resultsToSend.Count >= MIN_COUNT_FOR_SEND_RESULTS;
            bool enough_time = (Environment.TickCount - tickCountSinceLastSend >= MIN_DURATION_FOR_SEND_RESULTS);

            // A batch is due when forced, at 200 buffered, 5000 ms after the last send, or when a
            // plugin just finished, but only if something is buffered. For example, 1500 buffered
            // and not forced sends 1000 now and keeps 500 for the next step.
            if ((forceSendAllResults || enough_results || enough_time || newlyFinishedPlugins.Count > 0) && resultsToSend.Count > 0)
            {
                // the search API can not handle more than XXX-results at once, so we send it in chunks
                var sendSearchResults = new List<IxroVex.TormeraServerAPI.SearchResultToSend>();
                if (forceSendAllResults || resultsToSend.Count <= MAX_COUNT_FOR_SEND_RESULTS)
                {
                    sendSearchResults.AddRange(resultsToSend);
                    resultsToSend.Clear();
                }
                else
                {
                    sendSearchResults.AddRange(resultsToSend.GetRange(0, MAX_COUNT_FOR_SEND_RESULTS));
                    resultsToSend.RemoveRange(0, MAX_COUNT_FOR_SEND_RESULTS);
                }

                int sendResStart = Environment.TickCount;
                sendSearchResultsToServer(sendSearchResults, expectedResolvingInformation);

                int sendResEnd = Environment.TickCount;
                // sendResStart now holds the elapsed milliseconds of the send, used only in the
                // log below.
                sendResStart = sendResEnd - sendResStart;
                sentSomething = true;
                cntTotalResultsSent += sendSearchResults.Count;
                tickCountSinceLastSend = System.Environment.TickCount;

                Logger.Instance().WriteLog(LogLevels.LOG_DEBUG, string.Format("{0} Sent results: duration={1} ms, cnt.sent={2}, total.sent={3}, cnt.buffered={4}, cnt.running.plugins={5}"
                    , myToString, sendResStart, sendSearchResults.Count, cntTotalResultsSent, resultsToSend.Count, runningPlugins.Count));

            }

            // we must send the state as last action after results to keep the timeline perfect
            // ensure - DO NOT send any status update without having results (search results - success states) ready
            // => this is an GUI-refresh optimization - keep track dialog equal to visible party search dialog
            if (resultsToSend.Count == 0 && newlyFinishedPlugins.Count > 0)
            {
                // check if there is something left in the system
                Dictionary<string, string> leftoverFinishedPlugins = new Dictionary<string, string>();
                // Checks states and fetches once more. If no new results arrive, the fresher state
                // set replaces the first, so plugins that finished meanwhile are reported too. If
                // results do arrive, the first set is sent now and those results follow on a later
                // step.
                collectFinishedPlugins(leftoverFinishedPlugins);
                backgroundSearcher.FetchResults(resultsToSend, expectedResolvingInformation);

                // then any further staying searches are still "running"
                if (resultsToSend.Count == 0) newlyFinishedPlugins = leftoverFinishedPlugins;

                int runningPluginsBefore = 0;
                int runningPluginsAfter = 0;
                lock (runningPlugins)
                {
                    runningPluginsBefore = runningPlugins.Count;

                    // The states are sent before the plugins are removed, inside the lock, so
                    // SendFixedPluginStates cannot report the same plugins with another state in
                    // between.
                    sendStatusToServer(newlyFinishedPlugins);

                    // Lock is needed to lower the likelihood for wrong running plugin statistics
                    runningPlugins.ExceptWith(newlyFinishedPlugins.Keys);

                    runningPluginsAfter = runningPlugins.Count;
                }
                // log the fetched plugins states along with the number of result...
                
                sentSomething = true;

                Logger.Instance().WriteLog(LogLevels.LOG_INFO, string.Format("{0} Sent {1} finished plugin states: running.BEFORE={2}, running.AFTER={3}, sent.results={4}",
                    myToString, newlyFinishedPlugins.Count, runningPluginsBefore, runningPluginsAfter, cntTotalResultsSent));
            }

            // Skips the pause when something was sent or a cancel is pending, so leftovers go out
            // without delay.
            if (!sentSomething && !myWorker.CancellationPending)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Adds every plugin whose status is not RUNNING, keyed by ID, with the lower-case enum
        /// name as the state sent to the server.
        /// </summary>
        private void collectFinishedPlugins(Dictionary<string, string> pluginsFinishedStates)
        {
            // basically we need to test if they are really finished 
            // - because of the TotalRadio live-switching plugin causing search outbursts (100+ results per search)  
            foreach (string pluginId in runningPlugins)
            {
                EPluginStatus status = backgroundSearcher.GetPluginStatus(pluginId);
                if (status != EPluginStatus.RUNNING) pluginsFinishedStates[pluginId] = Enum.GetName(typeof(EPluginStatus), status).ToLower();
            }
        }

        /// <summary>
        /// Lists only plugins the searcher still reports as RUNNING. Others left in runningPlugins
        /// are counted in the total but not named.
        /// </summary>
        private void CheckAndLogPluginsWhichAreNotFinished()
        {
            if (runningPlugins.Count == 0) return;
            StringBuilder pluginsNotFinished = new StringBuilder();
            int cntPluginsNotFinished = 0;
            foreach (string pluginId in runningPlugins)
            {
                EPluginStatus status = backgroundSearcher.GetPluginStatus(pluginId);
                if (status == EPluginStatus.RUNNING)
                {
                    pluginsNotFinished.Append(" ").Append(pluginId);
                    cntPluginsNotFinished++;
                }
            }

            if (cntPluginsNotFinished > 0)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_WARN, 
                    string.Format("{0} NOT finished plugins: cnt.running={1}, not.finished={2} :{3}", 
                        myToString, runningPlugins.Count, cntPluginsNotFinished, pluginsNotFinished.ToString()));
            }
        }
    }
}
