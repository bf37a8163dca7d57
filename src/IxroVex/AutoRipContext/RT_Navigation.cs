/*
 * Sends radio navigation requests to the server in the background and hands successful results to
 * a callback given at construction. Each public navigation method builds a query-parameter
 * collection, mostly through the QueryBuilder and the shared SearchQuery. It then passes the
 * request handler of a BroadcastAPI or RadioAPI call to startNewWorkerAsync, which cancels any
 * running worker and starts a fresh one. When a worker completes, onNavigateDone invokes
 * actionOnNavigationDone only for a BroadcastAPI result without error. The revision helper is read
 * only for the stored radio base path in applyLeftSideRestriction.
 */
using IxroVex.TormeraServerAPI;
using IxroVex.Favorites;
using System;
using System.ComponentModel;


namespace IxroVex.AutoRipContext
{
    public class RT_Navigation
    {
        /// <summary>
        /// While non-empty, getSearchQueryParams and singleStation add it to every request they
        /// build; navigateSearch takes its text as an argument instead and does not set it.
        /// </summary>
        public string               SearchQuery {get;set;}


        /// <summary>
        /// Replaced by a new instance on each request; the one created here only serves the IsBusy
        /// check of the first call.
        /// </summary>
        private BackgroundWorker                _worker                           = new BackgroundWorker();
        private QueryBuilder                    _queryBuilder                     = null;

        private Action<BroadcastAPI>            actionOnNavigationDone            = null;

        private ServerRequestResurceRevisionHelper serverRequestResurceRevisionHelper = null;


        /// <summary>
        /// Constructor.
        /// </summary>
        public RT_Navigation(QueryBuilder _queryBuilder, ServerRequestResurceRevisionHelper serverRequestResurceRevisionHelper, Action<BroadcastAPI> actionOnNavigationDone)
        {
            this._queryBuilder = _queryBuilder;
            this.actionOnNavigationDone = actionOnNavigationDone;
            this.serverRequestResurceRevisionHelper = serverRequestResurceRevisionHelper;

            _worker.WorkerSupportsCancellation = true;
        }

        public void startNewWorkerAsync(DoWorkEventHandler eventHandler)
        {
            if(_worker.IsBusy)
            {
                // CancelAsync only sets CancellationPending on the old worker; its handler keeps
                // running unless it checks that flag, and its completion still reaches
                // onNavigateDone, which drops it only when the handler marked the work cancelled.
                _worker.CancelAsync();
            }

            // A fresh worker is needed because RunWorkerAsync throws while a worker is busy;
            // completion is raised on the synchronization context current at RunWorkerAsync, so
            // starting from the UI thread delivers the callback there.
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += eventHandler;
            _worker.RunWorkerCompleted += this.onNavigateDone;
            _worker.RunWorkerAsync();
        }


        private System.Collections.Specialized.NameValueCollection getSearchQueryParams(bool addOwnItems, string resource, string origResource)
        {
                System.Collections.Specialized.NameValueCollection navParams = null;
                // The shows-and-podcasts, suggestion and artist resources use their own parameter
                // sets and ignore addOwnItems and origResource; every other resource, radio
                // included, goes through the general filter builder.
                if (ServerRequestResurceRevisionHelper.ShowAndPodcastsResource.CompareTo(resource) == 0)
                {
                    navParams = _queryBuilder.GetFilterParamsForShowsAndPodcasts();
                }
                else if (ServerRequestResurceRevisionHelper.SuggestionStationsResource.CompareTo(resource) == 0)
                {
                    navParams = _queryBuilder.GetFilterParamsForSuggestionStations();
                }
                else if (ServerRequestResurceRevisionHelper.ArtistResource.CompareTo(resource) == 0)
                {
                    navParams = _queryBuilder.GetFilterParamsForFrequentlyPlayingArtists();
                }
                else
                {
                    navParams = _queryBuilder.GetFilterParams(false, addOwnItems, false, resource, origResource);
                }

                // The search text is added to whichever set was chosen, so a search stays applied
                // across navigation until SearchQuery is cleared.
                if (!string.IsNullOrEmpty(SearchQuery))
                {
                    navParams.Add(_queryBuilder.GetSearchParam(SearchQuery)); 
                }

                return navParams; 
        }


        /// <summary>
        /// On left side filter (or ui density) changes.
        /// </summary>
        public void applyLeftSideRestriction()
        {
                // Reuses the base path last stored for the radio resource; GetBasePath returns
                // null when the resource is not in the helper's map, and no navigation URL is
                // passed.
                var path                = ServerRequestResurceRevisionHelper.RadioResource;
                var basePath            = serverRequestResurceRevisionHelper.GetBasePath(path);
                var navParams           = getSearchQueryParams(true, path, null);
                startNewWorkerAsync(BroadcastAPI.Navigate(basePath, null, navParams).Request);
        }


        /// <summary>
        /// Navigate to the basePath with the specified resource parameter.
        /// </summary>
        /// <param name="navigationUrl"></param>
        /// <param name="basePath"></param>
        /// <param name="addOwnItems"></param>
        /// <param name="resource"></param>
        /// <param name="origResource"></param>
        public void navigateTo(string navigationUrl, string basePath, bool addOwnItems = false, string resource = ServerRequestResurceRevisionHelper.RadioResource, string origResource = null)
        {
            startNewWorkerAsync(BroadcastAPI.Navigate(basePath, navigationUrl, getSearchQueryParams(addOwnItems, resource, origResource)).Request);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="resource"></param>
        public void refreshCurrentView(string resource)
        {
            // A refresh includes own items and the current search text for the given resource.
            startNewWorkerAsync(RadioAPI.Refresh(getSearchQueryParams(true, resource, null)).Request);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="addLeftSideItems"></param>
        public void navigateHome(bool addLeftSideItems)
        {
            // Unlike navigateTo, home navigation skips getSearchQueryParams, so SearchQuery is not
            // sent.
            startNewWorkerAsync(RadioAPI.BrowseRadio(_queryBuilder.GetFilterParams(false, addLeftSideItems, false, ServerRequestResurceRevisionHelper.RadioResource, null)).Request);
        }


        /// <summary>
        /// Searches for Stations with the specified query string.
        /// </summary>
        public void navigateSearch(string txt, bool addOwnItems)
        {
            var navParams = _queryBuilder.GetFilterParams(false, addOwnItems, false, ServerRequestResurceRevisionHelper.RadioResource, null);
            // This text is sent once and not stored in SearchQuery, so later navigation does not
            // repeat it.
            navParams.Add(_queryBuilder.GetSearchParam(txt));
            startNewWorkerAsync(RadioAPI.SearchRadio(navParams).Request);
        }


        public void navigateBack()
        {
                // Back sends only resource and tile parameters, without filters or search text.
                startNewWorkerAsync(BroadcastAPI.Back(_queryBuilder.GetResourceAndTilesParams(ServerRequestResurceRevisionHelper.RadioResource)).Request);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="favlist"></param>
        public void navigateTo(FavoriteListItem favlist)
        {
            // A null favorite list passes a null UID to BrowseToFavlist rather than failing here.
            startNewWorkerAsync(RadioAPI.BrowseToFavlist(favlist?.Uid, _queryBuilder.GetFilterParams(false, false, false, ServerRequestResurceRevisionHelper.RadioResource, null)).Request);
        }


        public void singleStation(RTStreamItem streamItem, string basePath, string origResource = null)
        {
            var navParams = _queryBuilder.GetFilterParamsForSingleStation(ServerRequestResurceRevisionHelper.RadioResource, origResource, false);
            navParams.Add(_queryBuilder.GetLeftSideRestrictionParams(false, false)); 
            
            if (!string.IsNullOrEmpty(SearchQuery))
            {
                navParams.Add(_queryBuilder.GetSearchParam(SearchQuery));
            }

            var streamUID   = string.Empty;                   
            
            // The global current concept is updated before the request starts: it is set to this
            // station, or reset when no item is given, in which case an empty UID is sent.
            if (streamItem != null)
            {
                 streamUID  = streamItem.StreamUID;

                TormeraConcept.setNewTormeraConcept(new TormeraConcept_RadioStation(streamItem));
            }

            else // (streamItem == null)
            {
                TormeraConcept.resetCurrentTormeraConcept();
            }

            startNewWorkerAsync(RadioAPI.SingleStation(basePath, streamUID, navParams).Request);
        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="streamUId"></param>
        public void TrackHistory(string streamUId)
        {
            // ParseQueryString on an empty string yields an empty, writable collection; history
            // requests carry only the stream UID and the songHistory resource, without filters or
            // search text.
            var nameValueCollection     = System.Web.HttpUtility.ParseQueryString(string.Empty);
            nameValueCollection.Add("streamUID", streamUId);
            nameValueCollection.Add("resource", "songHistory");                
        
            startNewWorkerAsync(RadioAPI.TrackHistory(nameValueCollection).Request);
        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="streamUId"></param>
        public void SuggestionStations(string streamUId)
        {
            var collection = _queryBuilder.GetFilterParamsForSuggestionStations();
            // The stream UID is added to the resource-specific parameter set; ShowsAndPodcasts and
            // FrequentlyPlayingArtists follow the same pattern.
            collection.Add("streamUID", streamUId);
            
            startNewWorkerAsync(RadioAPI.SimilarStations(collection).Request);
        }


        public void ShowsAndPodcasts(string streamUId)
        {
            var collection = _queryBuilder.GetFilterParamsForShowsAndPodcasts();
            collection.Add("streamUID", streamUId);
            
            startNewWorkerAsync(RadioAPI.ShowsAndPodcasts(collection).Request);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="artistUID"></param>
        public void stationsMatchingArtist(string artistUID)
        {
            var collection = _queryBuilder.GetFilterParams(false, false, false, ServerRequestResurceRevisionHelper.RadioResource, null);
            collection.Add("artistUID", artistUID);

            startNewWorkerAsync(RadioAPI.StationsMatchingArtist(collection).Request);
        }



        public void FrequentlyPlayingArtists(string streamUId)
        {
            var collection = _queryBuilder.GetFilterParamsForFrequentlyPlayingArtists();
            collection.Add("streamUID", streamUId);
            
            startNewWorkerAsync(RadioAPI.FrequentlyPlayingArtists(collection).Request);
        }





        private void onNavigateDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled is tested first and Error before Result, because reading Result throws
            // when the work was cancelled or threw; these failures and server errors end here
            // without calling the callback.
            if (e.Cancelled)
            {
                return;
            }
            else if (e.Error == null && e.Result is BroadcastAPI)
            {
                var response = e.Result as BroadcastAPI;
                if (response.Error == null)
                {
                    actionOnNavigationDone.Invoke(response);
                }
            }
        }
    }
}
