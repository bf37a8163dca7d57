using jData.events.Search;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SearchMusic
{
    /// <summary>
    /// This class contains lists of running and canceled searches and methods to manage them.
    /// </summary> 
    class SearchOperationsManager
    {
        /// <summary>
        /// Used to request new search asynchronously.
        /// </summary>
        /// <param name="doSearchEvent">Subject of the search.</param>
        /// <param name="backgroundSearcher">Search reporter.</param>
        public void StartNewSearch(DoSearch doSearchEvent, IBackgroundSearcher backgroundSearcher)
        {
            // After shutdown has begun, new searches are ignored.
            if (isSearchFinished) return;

            // register the new ServerControlledSearchOperation
            ServerControlledSearchOperation searchOp = null;
            searchOp = new ServerControlledSearchOperation(doSearchEvent, id => OnSearchOpFinished(searchOp, id), backgroundSearcher);
            Logger.Instance().WriteLog(LogLevels.eOperationalData, $"ServerSearch.DoSearch - Starting search: {searchOp}");
            // Registered before the start so a quick finish callback finds it in runningSearches.
            var existingSearchOp = syncAddSearchOp(searchOp, runningSearches);

            // start concurrent search
            searchOp.StartSearchAsync();

            // The old operation with the same id was replaced in the dictionary and is cancelled
            // without being moved to canceledSearches, so its finish callback only logs that
            // it was replaced.
            if (existingSearchOp != null)
            {
                // detected duplicate searchID
                Logger.Instance().WriteLog(LogLevels.eWarning, $"ServerSearch.DoSearch - Found duplicate search ID: {existingSearchOp} -> {searchOp}");
                existingSearchOp.CancelSearchAsync(false);
            }
        }

        /// <summary>
        /// Registers search cancelation and starts asynchronous search cancelation.
        /// </summary>
        /// <param name="searchId"></param>
        public void cancelSearchOperation(string searchId)
        {
            // The operation moves from running to canceled, so the finish callback of a cancelled
            // search is still matched and logged.
            var searchOp = syncRemoveSearchOp(searchId, runningSearches);
            if (searchOp != null)
            {
                Logger.Instance().WriteLog(LogLevels.eOperationalData, $"ServerSearch.CancelSearch - Canceled search: {searchOp}");
                syncAddSearchOp(searchOp, canceledSearches);
                searchOp.CancelSearchAsync(false);
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.eWarning, "ServerSearch.CancelSearch - Search ID not found: " + searchId);
            }
        }

        /// <summary>
        /// Cancels all running searches
        /// </summary>
        /// <param name="stopSendingReports">True means that the searches are canceled because of exiting the search view, which means that such operations shouldn't be performed any more.</param>
        public void cancelAllRunningSearches(bool stopSendingReports)
        {
            // make copy of all running searches and clear the running searches collection
            List<ServerControlledSearchOperation> allSearches;
            // The copy is taken under the lock so cancel calls run outside it and new finish
            // callbacks are not blocked.
            lock (runningSearches)
            {
                allSearches = new List<ServerControlledSearchOperation>(runningSearches.Values);
                runningSearches.Clear();
            }

            // register and cancel all running searches
            foreach (var searchOp in allSearches)
            {
                syncAddSearchOp(searchOp, canceledSearches);
                searchOp.CancelSearchAsync(stopSendingReports);
            }
        }

        /// <summary>
        /// Cancels all canceled and running searches.
        /// </summary>
        public void CancelAllSearchesAtShutdown()
        {   //isSearchFinished is asserted because no new searches should be launched after starting to cancel all the searches
            // Set first so no search started during the wait can add new running entries.
            isSearchFinished = true;
            Logger.Instance().WriteLog(LogLevels.eOperationalData, $"ServerSearch - Canceling ALL searches: cnt.running={runningSearches.Count}, cnt.canceling={canceledSearches.Count}");

            var searchCancelTimeout = 2000; // in milliseconds
            int searchCancelStart = Environment.TickCount; // tick count when canceling all searches has started
            int cntCanceling = 0;
            int searchCancelDuration = 0;
            // Repeats the cancel each round and polls every 200 ms until no cancelled search
            // remains or about 2 seconds pass; it blocks the calling thread.
            while (true)
            {
                // cancel all running searches and wait for completion of canceled ones
                cancelAllRunningSearches(true);
                lock (canceledSearches)
                {
                    cntCanceling = canceledSearches.Count;
                }
                // TickCount subtraction stays correct across the wrap of the int counter.
                searchCancelDuration = Environment.TickCount - searchCancelStart;
                if (cntCanceling == 0 || searchCancelDuration > searchCancelTimeout)
                    break;
                Logger.Instance().WriteLog(LogLevels.eDebugDetail, $"ServerSearch - Canceling all searches, waiting: cnt.canceling={cntCanceling}, duration={searchCancelDuration} ms");
                Thread.Sleep(200);
            }

            if (cntCanceling == 0)
            {
                Logger.Instance().WriteLog(LogLevels.eOperationalData, $"ServerSearch - DONE Canceling all searches: duration={searchCancelDuration} ms");
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.eWarning, $"ServerSearch - TIMED OUT Canceling all searches: cnt.canceling={cntCanceling}, duration={searchCancelDuration} ms");
            }
        }

        /// <summary>
        /// A search id is looked up in running first, then in canceled; when in neither, only a
        /// warning is logged.
        /// </summary>
        private void OnSearchFinished(string searchId)
        {
            // remove from running searches
            var searchOp = syncRemoveSearchOp(searchId, runningSearches);
            if (searchOp != null)
            {
                Logger.Instance().WriteLog(LogLevels.eOperationalData, "ServerSearch - Finished RUNNING search: " + searchOp);
            }
            else
            {
                // remove from canceled searches
                searchOp = syncRemoveSearchOp(searchId, canceledSearches);
                if (searchOp != null)
                {
                    Logger.Instance().WriteLog(LogLevels.eOperationalData, "ServerSearch - Finished CANCELED search: " + searchOp);
                }
                else
                    Logger.Instance().WriteLog(LogLevels.eWarning, "ServerSearch - Finished search, but search ID not found: " + searchId);
            }
        }

        private void OnSearchOpFinished(ServerControlledSearchOperation searchOp, string searchId)
        {
            lock (runningSearches)
            {
                ServerControlledSearchOperation current;
                if (runningSearches.TryGetValue(searchId, out current) && !ReferenceEquals(current, searchOp))
                {
                    Logger.Instance().WriteLog(LogLevels.eOperationalData, "ServerSearch - Finished REPLACED search: " + searchOp);
                    return;
                }
                OnSearchFinished(searchId);
            }
        }

        /// <summary>
        /// Replaces any entry with the same id and returns the replaced one, or null.
        /// </summary>
        private ServerControlledSearchOperation syncAddSearchOp(ServerControlledSearchOperation searchOp, Dictionary<string, ServerControlledSearchOperation> dictSearches)
        {
            string searchId = searchOp.SearchID;
            ServerControlledSearchOperation existingSearchOp = null;
            lock (dictSearches)
            {
                if (dictSearches.ContainsKey(searchId))
                    existingSearchOp = dictSearches[searchId];

                dictSearches[searchId] = searchOp;
            }
            return existingSearchOp;
        }
        private ServerControlledSearchOperation syncRemoveSearchOp(string searchId, Dictionary<string, ServerControlledSearchOperation> dictSearches)
        {
            ServerControlledSearchOperation searchOp = null;
            lock (dictSearches)
            {
                if (dictSearches.ContainsKey(searchId))
                {
                    searchOp = dictSearches[searchId];
                    dictSearches.Remove(searchId);
                }
            }
            return searchOp;
        }

        private readonly Dictionary<string, ServerControlledSearchOperation> runningSearches = new Dictionary<string, ServerControlledSearchOperation>();
        private readonly Dictionary<string, ServerControlledSearchOperation> canceledSearches = new Dictionary<string, ServerControlledSearchOperation>();
        /// <summary>
        /// volatile because the flag is read by callers on other threads while shutdown writes it.
        /// </summary>
        private volatile bool isSearchFinished = false;
    }
}
