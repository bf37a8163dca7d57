/*
 * Drives the TV programs tab. It builds request parameters from the data model's current filters,
 * runs each server request on a BackgroundWorker, and turns the response into list items,
 * left-side filter items, breadcrumbs and a selected item in TVProgramsDataModel. Every request
 * goes through startNewWorkerAsync, which replaces the current worker, and results from a replaced
 * worker are dropped before they reach updateData on the UI dispatcher. Refresh calls that arrive
 * while a refresh is in flight collapse into a single follow-up refresh through two flags. It also
 * starts and stops downloads and imports user stations one by one from an XML file, with optional
 * URL checks and cooperative cancellation.
 */
using IxroVex;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using SolneTor;
using Dialog_API;
using jData;
using jData.broadcast;
using jData.broadcast.tv;
using jData.events;
using ManagedTormeraPlayer;
using ManagedConfig;
using ManagedInterfaces;
using PostProcessing;
using BelsaTra.RSControls;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace TVPrograms
{
    /// <summary>
    /// setItemDisplay(Object) and setItemPlay(Object) push the display and play state they receive
    /// onto the TVProgramItem objects in dataModel.CurrentListData whose BroadcastUID matches.
    /// </summary>
    public class TVProgramsBusinessLogic : ItemDisplaySetterInterface
    {
        private TVProgramsDataModel dataModel = null;
        private IBroadcastTabView tabView;
        private IPostProcessing postProcessing;
        public UserTVImporterDataModel UserTVImporterDataModel { get; } = new UserTVImporterDataModel();

        /// <summary>
        /// Set by CancelAsync and polled by ImportAsync before each station. ImportAsync clears it
        /// when it starts and again when it honours it, so a cancel issued before an import begins
        /// is discarded.
        /// </summary>
        private bool cancellingImport;

        /// <summary>
        /// Holds the episode of the last single view, or null after a single program view.
        /// updateEpisodeListView uses it to preselect the matching episode row.
        /// </summary>
        private ProgramLiveEpisode singleEpisode = null;

        private IFeaturesValidator featureValidator = null;

        /// <summary>
        /// Loads the minimal-duration settings from TVProgramsConfig, which
        /// setMinimalDurationValues later writes back. It also subscribes to broadcast messages for
        /// this resource so that server-side list refresh events reach refreshCurrentView.
        /// </summary>
        public TVProgramsBusinessLogic(ITormeraInterfaces tormeraInterfaces)
        {
            dataModel = new TVProgramsDataModel();
            postProcessing = tormeraInterfaces.getPostProcessing();
            featureValidator = tormeraInterfaces.getFeaturesValidator();
            minimalDuration = TVProgramsConfig.Instance.MinimalDuration;
            useMinimalDurationFilter = TVProgramsConfig.Instance.UseMinimalDurationFilter;

            // Field initializers run before this body, so _worker already exists here.
            // BackgroundWorker.CancelAsync throws unless WorkerSupportsCancellation is true, and
            // startNewWorkerAsync sets the same flag on every replacement.
            _worker.WorkerSupportsCancellation = true;

            TormeraEventsFacade.Instance.AddMessageListener("broadcast",
                TVProgramsAPI.ResourceName, TormeraMessageEventsHandler);
        }

        /// <summary>
        /// updateEpisodeListView calls tabView when it finds a selected episode, so this must be
        /// set before such a response arrives.
        /// </summary>
        public void setTabView(IBroadcastTabView tabView)
        {
            this.tabView = tabView;
        }

        public TVProgramsDataModel DataModel { get { return dataModel; } }


        private BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Set only by refreshCurrentView, but cleared by updateData after any request the current
        /// worker completes, including navigations and failed requests.
        /// </summary>
        private bool isRefreshRequestInProgress = false;
        /// <summary>
        /// Records that refreshCurrentView was called while a refresh was running. Several such
        /// calls still yield only one follow-up refresh, because this is a flag and not a count.
        /// </summary>
        private bool launchNewRefreshRequestAfterPreviousRequestIsAnswered = false;

        public void startNewWorkerAsync(DoWorkEventHandler eventHandler)
        {
            // A busy worker is only asked to cancel and is then replaced. It keeps its
            // RunWorkerCompleted subscription, but onNavigateDone ignores results from a worker
            // that is no longer current.
            if (_worker.IsBusy) { _worker.CancelAsync(); }
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += eventHandler;
            // The handler is attached per worker, so onNavigateDone receives the worker as sender
            // and can tell the current worker from a replaced one.
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.onNavigateDone);
            _worker.RunWorkerAsync();
        }


        private void onNavigateDone(object sender, RunWorkerCompletedEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            // A failed or cancelled request yields null, and updateData still runs for it, so the
            // refresh flags are reset. Example: a refresh throws, e.Error is set, and
            // updateData(null) skips every view update but clears isRefreshRequestInProgress.
            var result = (e.Error == null && !e.Cancelled) ? e.Result : null;
            // The worker comparison runs on the UI thread when the queued action executes, so a
            // worker replaced between completion and dispatch is also ignored.
            UIDispatcher.BeginInvoke(new Action(() => { if (worker == _worker) updateData(result); }));
        }

        /// <summary>
        /// Shared by the single program and single episode views. It switches the model to a
        /// one-column details view, remembers the episode for preselection, and empties the list
        /// until the follow-up episode list response fills it.
        /// </summary>
        private void UpdateSingleView(jData.broadcast.ListView listView, ListItem listItem, Program program, ProgramLiveEpisode episode)
        {
            dataModel.IsProgramDetailsView = true;
            dataModel.updateCommonViewData(listView);
            dataModel.IsTwoColumnsViewOn = false;
            singleEpisode = episode;
            // Without a program, the header fields are blanked and ItemId falls to 0.
            // setFavorStateForCurrentProgram then sends 0 as the item id.
            if(program == null)
            {
                dataModel.ProgramDetailsView_Headline = string.Empty;
                dataModel.ProgramDetailsView_IsFavorite = false;
                dataModel.ProgramDetailsView_ItemId = 0;
                dataModel.ProgramDetailsView_ProgramUID = null;
            }
            else
            {
                dataModel.ProgramDetailsView_Headline = $"{program.programName} - {program.channelName}";
                dataModel.ProgramDetailsView_IsFavorite = 1 == listItem.isFavorite;
                dataModel.ProgramDetailsView_ItemId = listItem.itemID;
                // The UID is filled only when the list item is a ProgramListItem; for any other
                // list item type it stays null.
                dataModel.ProgramDetailsView_ProgramUID = (listItem as ProgramListItem)?.program.programUID;
            }
            dataModel.CurrentListData = new List<object>();
        }

        private void UpdateSingleProgramView(SingleProgramView singleProgramView)
        {
            UpdateSingleView(singleProgramView, singleProgramView.data, singleProgramView.data.program, null);
        }

        private void UpdateSingleEpisodeView(SingleEpisodeView singleEpisodeView)
        {
            UpdateSingleView(singleEpisodeView, singleEpisodeView.data, singleEpisodeView.data.program, singleEpisodeView.data.episode);
        }

        /// <summary>
        /// The parameters are taken from the model that UpdateSingleView has just changed, so they
        /// describe the one-column details view.
        /// </summary>
        private void RequestTVProgramEpisodeList(string programUID)
        {
            // tvprograms/episodelist/{programUID}
            TVProgramsAPI episodeListRequest = TVProgramsAPI.programEpisodeList(programUID, getCurrentParametersData());
            this.startNewWorkerAsync(episodeListRequest.Request);
        }

        /// <summary>
        /// Builds a fresh parameter object from the model's current state on each call. Callers may
        /// change the object before sending it, as changeFilterType does.
        /// </summary>
        public TVProgramsAPI_ParametersData getCurrentParametersData()
        {
            var dataToServer = new TVProgramsAPI_ParametersData();
            dataToServer.basePath = dataModel.CurrentBasePath;
            // Left-side filter data is sent only in the two-column view. The tile column count
            // excludes the left side there and includes it otherwise.
            if (dataModel.IsTwoColumnsViewOn)
            {
                dataToServer.useLeftFilterData = true;
                dataToServer.leftFilterType = dataModel.CurrentLeftViewFilter;
                dataToServer.isFavoritesSelected = dataModel.IsFavoritesSelected;
                dataToServer.favoriteItemId = dataModel.FavoriteItemId;
                if (dataModel.LeftViewItems != null)
                {
                    // Only selected left items are sent, as their ValueForServer. When
                    // LeftViewItems is null, leftSelection keeps whatever value the new parameter
                    // object starts with.
                    dataToServer.leftSelection = dataModel.LeftViewItems
                        .Where(item => item.IsSelected)
                        .Select(item => item.ValueForServer)
                        .ToList();
                }

                dataToServer.tilesColumnCount = dataModel.TilesInfo.RowTilesCount_WithoutLeftSide;
            }
            else
            {
                dataToServer.tilesColumnCount = dataModel.TilesInfo.RowTilesCount_IncludingLeftSide;
            }
            dataToServer.itemsOrderType = dataModel.CurrentItemOrderType;
            dataToServer.tvCountry = (this.dataModel.CurrentTvCountryCode);
            // Example: minimalDuration 30 with the filter turned off sends 0, so the server
            // receives no duration limit while the stored 30 is kept.
            dataToServer.minDuration = useMinimalDurationFilter ? minimalDuration : 0;

            dataToServer.query = (this.dataModel.SearchText);

            return dataToServer;
        }

        /// <summary>
        /// The resource type comes from the first item only: "dashboard" selects Dashboard, and
        /// anything else, including an empty sequence, selects TV. The view refreshes only when
        /// setFavoriteStatus returns true.
        /// </summary>
        public void setFavorState(IEnumerable<TVProgramItem> items, bool setFav)
        {
            var resourceType = items.FirstOrDefault()?.ResourceName == "dashboard"
                ? BroadcastAPI.ResourceType.Dashboard : BroadcastAPI.ResourceType.TV;
            if (BroadcastAPI.setFavoriteStatus(resourceType, items.Select(i => i.ItemId), setFav))
                this.refreshCurrentView();
        }

        public void setFavorStateForCurrentProgram(bool setFav)
        {
            if (BroadcastAPI.setFavoriteStatus(BroadcastAPI.ResourceType.TV, new int[] { dataModel.ProgramDetailsView_ItemId }, setFav))
                this.refreshCurrentView();
        }

        /// <summary>
        /// Receives the completed API object, or null on failure. It dispatches on the response
        /// type, then always resets the refresh flags and, if a refresh was requested meanwhile,
        /// queues exactly one more.
        /// </summary>
        private void updateData(object requestObject)
        {
            if (requestObject is TVProgramsAPI)
            {
                var tvProgAPI = requestObject as TVProgramsAPI;
                var isRefreshRequest = tvProgAPI.RequestType == BroadcastAPI.eRequestType.refreshRequest;
                //this is workaround for keeping upper left visual part without change on refresh

                var savedSetting = dataModel.ListBoxAutoscrollType;
                // During a refresh, autoscroll is turned off while the list is rebuilt, and the
                // saved value is restored below in the same call.
                if (isRefreshRequest)
                {
                    dataModel.ListBoxAutoscrollType = BelsaTra.RSControls.ListBoxBehaviors.Autoscroll.none;
                }

                //END WORKAROUND


                if (tvProgAPI.Response is jData.broadcast.tv.BrowseListView)
                {
                    this.updateBrowseListView(tvProgAPI.Response as jData.broadcast.tv.BrowseListView);
                }
                else if (tvProgAPI.Response is SingleProgramView)
                {
                    var singleProgram = tvProgAPI.Response as SingleProgramView;
                    UpdateSingleProgramView(singleProgram);
                    // A single program or episode response only fills the header. The episode list
                    // is fetched by a second request, which replaces the worker that just
                    // delivered this one.
                    RequestTVProgramEpisodeList(singleProgram.data.program.programUID);
                }
                else if (tvProgAPI.Response is SingleEpisodeView)
                {
                    var singleEpisodeView = tvProgAPI.Response as SingleEpisodeView;
                    UpdateSingleEpisodeView(singleEpisodeView);
                    RequestTVProgramEpisodeList(singleEpisodeView.data.program.programUID);
                }
                else if (tvProgAPI.Response is EpisodeListView)
                {
                    this.updateEpisodeListView(tvProgAPI.Response as EpisodeListView);
                }
                else if (tvProgAPI.RequestType == BroadcastAPI.eRequestType.manualAddRequest)
                {
                    dataModel.IsFavoritesSelected = true;
                    this.doServerRequest(ServerRequestType.refresh);
                }
                if (isRefreshRequest)
                {
                    dataModel.ListBoxAutoscrollType = savedSetting;
                }
            }
            // Reset whether or not the object was a TVProgramsAPI, so failed and cancelled
            // requests do not leave refreshes blocked.
            this.isRefreshRequestInProgress = false;
            if (this.launchNewRefreshRequestAfterPreviousRequestIsAnswered)
            {
                this.launchNewRefreshRequestAfterPreviousRequestIsAnswered = false;
                // Queued on the dispatcher instead of called directly, so the follow-up refresh
                // starts after this update has finished.
                UIDispatcher.BeginInvoke(new Action(() => this.refreshCurrentView()));
            }
        }

        /// <summary>
        /// Switches between one and two columns and rebuilds the left filter items from the
        /// response. It also records the favorites state that getCurrentParametersData sends back.
        /// </summary>
        private void updateLeftSide(jData.broadcast.tv.BrowseListView response)
        {
            // Selection-change handling is turned off here and is not turned back on in this
            // method.
            dataModel.IsLeftViewSelectionChangeHandlingAllowed = false;
            var leftViewFilter = TVProgramsAPI_ParametersData.convertFilterStringToType(response.leftSideMode);
            // Two columns need both a recognized leftSideMode and at least one left item. Example:
            // an unrecognized mode converts to null, giving one column and an empty left list.
            if (leftViewFilter != null && (response)?.leftSideItems.Count > 0)
            {
                dataModel.IsTwoColumnsViewOn = true;
                dataModel.CurrentLeftViewFilter = leftViewFilter.GetValueOrDefault();
                var selectedIds = new HashSet<int>();
                if (response.leftSideSelectedItems != null)
                {
                    foreach (var i in response.leftSideSelectedItems) selectedIds.Add(i);
                }
                // Null entries are dropped. Each item is marked selected when its itemID appears
                // in leftSideSelectedItems, which the HashSet makes a constant-time lookup.
                dataModel.LeftViewItems = response.leftSideItems
                    .Where(item => item != null)
                    .Select(item => new TVProgramsLeftViewItem(item, selectedIds.Contains(item.itemID)))
                    .ToList();
            }
            else
            {
                dataModel.IsTwoColumnsViewOn = false;
                dataModel.LeftViewItems = new List<TVProgramsLeftViewItem>();
            }
            // Favorites count as selected when any own item is selected. FavoriteItemId falls back
            // to -1 when the response lists no own items.
            dataModel.IsFavoritesSelected = response.leftSideOwnSelectedItems?.Any() ?? false;
            dataModel.FavoriteItemId = response.leftSideOwnItems?.FirstOrDefault()?.itemID ?? -1;
        }

        public static bool isTVProgramOrEpisodeListItem(object listItem)
        {
            return listItem is ProgramListItem
                || listItem is EpisodeListItem
                || listItem is EpisodeDetailListItem;
        }

        public static bool isTVListItem(object listItem)
        {
            // Adds labels whose navigation target area is TV to the program and episode list entry
            // types.
            return TVProgramsBusinessLogic.isTVProgramOrEpisodeListItem(listItem)
                || (listItem is Label && (listItem as Label).isNavigationTargetAreaTV());
        }

        public static bool isTVItem(object item)
        {
            // Same test at the level of already-built items: a TVProgramItem, or a
            // BroadcastLabelItem that is a TV label.
            return item is TVProgramItem || item is BroadcastLabelItem && (item as BroadcastLabelItem).isTVLabel();
        }

        private static TVProgramItem createProgramItem(ProgramListItem listItem,
            TVProgram_LivingItemDisplayData displayItem, TVProgram_LivingItemDisplayData playItem, string basePath,
            string resource)
        {
            // The false flag marks a program row, where the episode shown is the program's latest
            // episode.
            var retTVItem = new TVProgramItem(listItem, listItem.program, listItem.latestEpisode, false, basePath,
                resource);

            // The display and play data are attached only when their broadcast UID equals this
            // item's broadcast UID, the key getLinkedItems matches on.
            if (displayItem != null && retTVItem.BroadcastUID == displayItem.LivingItemBroadcastUID)
            {
                retTVItem.setLivingItemDisplayData(displayItem);
            }

            if (playItem != null && retTVItem.BroadcastUID == playItem.LivingItemBroadcastUID)
            {
                retTVItem.setPlayItemDisplayData(playItem);
            }
            return retTVItem;
        }

        private static TVProgramItem createEpisodeItem(EpisodeListItem listItem,
            TVProgram_LivingItemDisplayData displayItem, TVProgram_LivingItemDisplayData playItem, string basePath,
            string resource)
        {
            TVProgramItem retTVItem = new TVProgramItem(listItem, listItem.program, listItem.episode,
                true, basePath, resource);

            // Episode rows match display and play data on EpisodeBroadcastUID, not BroadcastUID as
            // program rows do.
            if (displayItem != null && retTVItem.EpisodeBroadcastUID == displayItem.LivingItemBroadcastUID)
            {
                retTVItem.setLivingItemDisplayData(displayItem);
            }

            if (playItem != null && retTVItem.EpisodeBroadcastUID == playItem.LivingItemBroadcastUID)
            {
                retTVItem.setPlayItemDisplayData(playItem);
            }
            return retTVItem;
        }

        private static TVProgramItem createEpisodeItem(EpisodeDetailListItem listItem,
            TVProgram_LivingItemDisplayData displayItem, TVProgram_LivingItemDisplayData playItem, string basePath,
            string resource)
        {
            // Detail entries carry their own program and episode data, so only the list item is
            // passed in.
            TVProgramItem retTVItem = new TVProgramItem(listItem, basePath, resource);

            if (displayItem != null && retTVItem.EpisodeBroadcastUID == displayItem.LivingItemBroadcastUID)
            {
                retTVItem.setLivingItemDisplayData(displayItem);
            }

            if (playItem != null && retTVItem.EpisodeBroadcastUID == playItem.LivingItemBroadcastUID)
            {
                retTVItem.setPlayItemDisplayData(playItem);
            }
            return retTVItem;
        }

        /// <summary>
        /// Converts one raw list entry into a display item. It returns null for program or episode
        /// entries missing their program or episode; callers in this class either skip that null
        /// or, for detail entries, never receive it.
        /// </summary>
        public static ListItemBase createTVItem(object listItem, string basePath, string resource)
        {
            // Fetched once per call, so each newly built item already shows the current play and
            // display state instead of waiting for the next setItemDisplay or setItemPlay.
            TVProgram_LivingItemDisplayData currentPlayItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentPlayItem<TVProgram_LivingItemDisplayData>();
            TVProgram_LivingItemDisplayData currentDisplayItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentDisplayItem<TVProgram_LivingItemDisplayData>();
            ListItemBase tvItem = null;
            if (listItem is ProgramListItem)
            {
                var itemToAdd = listItem as ProgramListItem;
                if (itemToAdd.latestEpisode != null && itemToAdd.program != null)
                {
                    tvItem = createProgramItem(listItem as ProgramListItem, currentDisplayItem
                        , currentPlayItem, basePath, resource);
                }
            }
            else if (listItem is EpisodeListItem)
            {
                var itemToAdd = listItem as EpisodeListItem;
                if (itemToAdd.episode != null && itemToAdd.program != null)
                {
                    tvItem = createEpisodeItem(listItem as EpisodeListItem, currentDisplayItem
                        , currentPlayItem, basePath, resource);
                }
            }
            else if (listItem is EpisodeDetailListItem)
            {
                tvItem = createEpisodeItem(listItem as EpisodeDetailListItem, currentDisplayItem
                    , currentPlayItem, basePath, resource);
            }
            else
            {
                // Any other entry type is handed to the label factory.
                tvItem = BroadcastLabelItem.tryCreateBroadcastLabelItem(listItem);
            }
            return tvItem;
        }

        /// <summary>
        /// Fills the details view with episode detail rows only and selects the row whose
        /// EpisodeBroadcastUID equals the remembered episode's programEpisodeUID.
        /// </summary>
        private void updateEpisodeListView(EpisodeListView response)
        {
            dataModel.IsProgramDetailsView = true;
            var updatedListItems = new List<object>();
            TVProgramItem selectedItem = null;
            foreach (var rawData in response.data)
            {
                // Entry types other than EpisodeDetailListItem are skipped and do not appear in
                // the list.
                if (rawData is EpisodeDetailListItem)
                {
                    object tvItem = createTVItem(rawData, response.basePath, response.resource);
                    updatedListItems.Add(tvItem);
                    if (singleEpisode != null && tvItem is TVProgramItem)
                    {
                        var tvProgItem = tvItem as TVProgramItem;
                        if (tvProgItem.EpisodeBroadcastUID.Equals(singleEpisode.programEpisodeUID))
                            selectedItem = tvProgItem;
                    }
                }
            }
            dataModel.SelectedTVItem = selectedItem;
            dataModel.CurrentListData = updatedListItems;
            // The tab view is told about the selection and focused only when a matching row was
            // found, so a single program view leaves focus where it was.
            if (selectedItem != null)
            {
                tabView.setSelectedItem(selectedItem);
                tabView.focus();
            }
        }

        /// <summary>
        /// Fills the browse view. The left side is updated first, then the list, the reselection
        /// and the breadcrumbs.
        /// </summary>
        private void updateBrowseListView(jData.broadcast.tv.BrowseListView response)
        {
            dataModel.IsProgramDetailsView = false;
            dataModel.updateCommonViewData(response);
            updateLeftSide(response);

            var updatedListItems = new List<object>();
            TVProgramItem newSelectedItem = null;
            foreach (var rawData in response.data)
            {
                object tvItem = createTVItem(rawData, response.basePath, response.resource);
                if (tvItem != null)
                {
                    updatedListItems.Add(tvItem);
                    // Reselection relies on the items' Equals against the item the user last
                    // picked, so that item stays selected after a rebuild.
                    if (tvItem.Equals(dataModel.LastProgramSelectedByUser))
                        newSelectedItem = tvItem as TVProgramItem;
                }
            }
            dataModel.CurrentListData = updatedListItems;
            dataModel.SelectedTVItem = newSelectedItem;
            // breadcrumbClicked is passed as the callback that runs when the user clicks a
            // breadcrumb.
            dataModel.setBreadcrumbs(response.breadcrumbs, breadcrumbClicked);
        }

        private void breadcrumbClicked(BreadcrumbItem breadcrumbItem)
        {
            doServerRequest(ServerRequestType.navigate, breadcrumbItem);
            // The concept is reset after the navigation request has been started, not after it
            // completes.
            TormeraConcept.resetCurrentTormeraConcept();
        }

        public void navigateInSameView()
        {
            // An empty URL asks the server to redraw the current location with the current
            // parameters.
            var request = TVProgramsAPI.navigate("", getCurrentParametersData());
            this.startNewWorkerAsync(request.Request);
        }

        public void refreshCurrentView()
        {
            if (isRefreshRequestInProgress)
            {
                this.launchNewRefreshRequestAfterPreviousRequestIsAnswered = true;
            }
            else
            {
                this.isRefreshRequestInProgress = true;
                var request = TVProgramsAPI.refresh(getCurrentParametersData());
                this.startNewWorkerAsync(request.Request);
            }
        }

        public void changeFilterType()
        {
            var parametersData = getCurrentParametersData();
            // A new filter type starts with no left items selected. The cleared list goes only
            // into this request's parameters, not into the model.
            parametersData.leftSelection.Clear();
            var request = TVProgramsAPI.navigate("", parametersData);
            this.startNewWorkerAsync(request.Request);
        }

        public void navigateBack()
        {
            var request = TVProgramsAPI.navigateBack(getCurrentParametersData());
            this.startNewWorkerAsync(request.Request);
        }

        /// <summary>
        /// Maps each request type to a server call. Each call replaces any running worker, except
        /// refresh, which may instead be deferred by refreshCurrentView.
        /// </summary>
        public void doServerRequest(ServerRequestType requestType, Object parameter = null)
        {
            switch (requestType)
            {
                case ServerRequestType.refresh:
                    refreshCurrentView();
                    break;
                case ServerRequestType.home:
                    // Favorites and search text are cleared before the parameters are built,
                    // because getCurrentParametersData reads both.
                    dataModel.IsFavoritesSelected = false;
                    dataModel.resetSearchTextTo(string.Empty);
                    var request = TVProgramsAPI.navigateHome(getCurrentParametersData());
                    this.startNewWorkerAsync(request.Request);
                    break;
                case ServerRequestType.search:
                    var tvProgSearchAPI = TVProgramsAPI.search(dataModel.SearchText, getCurrentParametersData());
                    this.startNewWorkerAsync(tvProgSearchAPI.Request);
                    break;
                case ServerRequestType.navigate:
                    String urlToOpen = null;
                    // The navigation URL is taken from the first of these four types that the
                    // parameter matches. Any other parameter, or an empty URL, sends no request.
                    if (parameter is TVProgramItem)
                        urlToOpen = (parameter as TVProgramItem).NavigationURL;
                    else if (parameter is BreadcrumbItem)
                        urlToOpen = (parameter as BreadcrumbItem).NavigationUrl;
                    else if (parameter is BroadcastLabelItem)
                        urlToOpen = (parameter as BroadcastLabelItem).NavigationURL;
                    else if (parameter is BroadcastNavigation)
                        urlToOpen = (parameter as BroadcastNavigation).NavigationURL;

                    if (!String.IsNullOrEmpty(urlToOpen))
                    {
                        var tvProgramsAPI = TVProgramsAPI.navigate(urlToOpen, getCurrentParametersData());
                        this.startNewWorkerAsync(tvProgramsAPI.Request);
                    }
                    break;
                case ServerRequestType.add:
                    // The parameter must be a Dictionary<string, object>; any other non-null type
                    // makes this cast throw.
                    var addUserStationApi = TVProgramsAPI.add((Dictionary<string, object>)parameter);
                    this.startNewWorkerAsync(addUserStationApi.Request);
                    break;
            }
        }

        private int minimalDuration = 0;
        private bool useMinimalDurationFilter = false;

        public int getMinimalDuration()
        {
            return minimalDuration;
        }

        public bool getUseMinimalDurationFilter()
        {
            return useMinimalDurationFilter;
        }

        /// <summary>
        /// Applies, persists and refreshes only when either value changes, so resubmitting the same
        /// settings sends no request.
        /// </summary>
        public void setMinimalDurationValues(int newMinimalDuration, bool newUseMinimalDurationFilter)
        {
            if (newMinimalDuration != minimalDuration || newUseMinimalDurationFilter != useMinimalDurationFilter)
            {
                minimalDuration = newMinimalDuration;
                TVProgramsConfig.Instance.MinimalDuration = newMinimalDuration;
                useMinimalDurationFilter = newUseMinimalDurationFilter;
                TVProgramsConfig.Instance.UseMinimalDurationFilter = newUseMinimalDurationFilter;
                refreshCurrentView();
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when either argument is null; both callers below check
        /// for that.
        /// </summary>
        public static List<TVProgramItem> getLinkedItems(TVProgram_LivingItemDisplayData livingItem, IEnumerable<Object> items)
        {
            List<TVProgramItem> itemsToUpdate = null;
            if (items != null && livingItem != null)
            {
                // Matches on BroadcastUID only, so every listed TVProgramItem sharing that UID is
                // returned.
                itemsToUpdate = items.OfType<TVProgramItem>()
                    .Where(item => item.BroadcastUID == livingItem.LivingItemBroadcastUID).ToList();
            }
            return itemsToUpdate;
        }

        public static void setItemDisplay(TVProgram_LivingItemDisplayData livingItem, IEnumerable<Object> items)
        {
            List<TVProgramItem> itemsToUpdate = getLinkedItems(livingItem, items);
            if (itemsToUpdate != null)
            {
                foreach (TVProgramItem item in itemsToUpdate)
                    item.setLivingItemDisplayData(livingItem);
            }
        }

        public static void setItemPlay(TVProgram_LivingItemDisplayData livingItem, IEnumerable<Object> items)
        {
            List<TVProgramItem> itemsToUpdate = getLinkedItems(livingItem, items);
            if (itemsToUpdate != null)
            {
                foreach (TVProgramItem item in itemsToUpdate)
                    item.setPlayItemDisplayData(livingItem);
            }
        }

        public void setItemDisplay(Object o)
        {
            // An object of any other type becomes null here, and getLinkedItems then returns null,
            // so nothing is updated.
            TVProgram_LivingItemDisplayData itemDisplay = o as TVProgram_LivingItemDisplayData;
            setItemDisplay(itemDisplay, dataModel.CurrentListData);
        }

        public void setItemPlay(Object o)
        {
            TVProgram_LivingItemDisplayData item = o as TVProgram_LivingItemDisplayData;
            setItemPlay(item, dataModel.CurrentListData);
        }

        /// <summary>
        /// Runs the countries request synchronously on the calling thread. It then rebuilds the
        /// country list in place and keeps the current country only if it is still offered.
        /// </summary>
        public void RefreshCountries()
        {
            var countriesRequest = BroadcastAPI.RequestTvCountries();
            // When the response is not a CountryListView or carries no data, the existing list and
            // country are left unchanged.
            var countries = (countriesRequest.Request() as CountryListView)?.data;
            if (countries != null)
            {
                // Without a selected country, the country code reported by the server in
                // CommonConfig is used as the starting choice.
                var currentTvCountryCode = dataModel.CurrentTvCountryCode ?? CommonConfig.Instance.CountryCodeFromServer;
                var tvCountries = dataModel.TvCountries;
                tvCountries.Clear();
                // The TvCountryItem.All entry is listed only when a debugger is attached.
                if (Debugger.IsAttached) tvCountries.Add(TvCountryItem.All);
                countries.ForEach(i => tvCountries.Add(new TvCountryItem(i)));

                // The comparison ignores case, and a match keeps the current code as it was
                // written. Example: "de" matches an item coded "DE" and stays "de".
                if (!tvCountries.Any(c => string.Equals(c.Code, currentTvCountryCode, StringComparison.OrdinalIgnoreCase)))
                    dataModel.CurrentTvCountryCode = "ZZ"; //all
                else dataModel.CurrentTvCountryCode = currentTvCountryCode;
            }
        }

        void TormeraMessageEventsHandler(TormeraAPIEventBase tormeraEvent)
        {
            // Only RefreshList events act here, and they go through refreshCurrentView, so they
            // are coalesced with other refreshes.
            if (tormeraEvent is jData.events.List.RefreshList) refreshCurrentView();
        }

        public void AddUserStation(string name, string url)
        {
            // A blank name or URL adds nothing and sends no request.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(url)) return;
            var param = new Dictionary<string, object>();
            param.Add("name", name);
            param.Add("url", url);
            doServerRequest(ServerRequestType.add, param);
        }

        /// <summary>
        /// Returns the items whose downloads were actually started. On the TV player build it shows
        /// the purchase dialog and returns an empty list.
        /// </summary>
        public List<TVProgramItem> startItems(IEnumerable<TVProgramItem> items)
        {
            var started = new List<TVProgramItem>();
            if (TormeraInfo.Instance.IsTormeraTVPlayer)
            {
                DialogAPI.Instance.ShowBuyNowDialog(EnumTormeraFeatures.radioRelisting_or_broadcaster_labels);
            }
            else
            {
                foreach (var item in items)
                {
                    // The feature is checked again before each item, and the loop stops at the
                    // first refusal. Example: five items refused at the third start two, and two
                    // are returned.
                    if (featureValidator.isFeatureAllowed(EnumTormeraFeatures.TVPrograms, true))
                    {
                        postProcessing.startDownload(item.SolneTortate, SourceType.tvProgram, EnumTormeraFeatures.TVPrograms);
                        started.Add(item);
                    }
                    else break;
                }
            }
            return started;
        }

        public void stopItems(IEnumerable<TVProgramItem> items)
        {
            // Stops the downloads of the given items.
            postProcessing.stopDownloads(items.Select(item => item.SolneTortate));
        }

        public async Task ImportAsync(string fileToImport, bool validateStations)
        {
            cancellingImport = false;
            // The file is deserialized on a thread-pool thread, so the caller stays responsive
            // while it is read.
            var collection = await Task.Run(() => XmlSerializerHelper
                .Deserialize<UserTVCollection>(fileToImport, false));
            var importerDataModel = this.UserTVImporterDataModel;
            importerDataModel.UserTVCollection = collection;
            importerDataModel.State = TVPrograms.UserTVImporterDataModel.ImportState.Importing;
            // Stations are added one at a time. StationsAdded and StationsFailed are only
            // incremented here, so counts add to whatever values the data model already holds.
            foreach (var item in collection.Items)
            {
                // Cancellation is checked only between stations, so a station already being
                // validated is finished before the state becomes CancelledByUser.
                if (cancellingImport)
                {
                    cancellingImport = false;
                    importerDataModel.State = TVPrograms.UserTVImporterDataModel.ImportState.CancelledByUser;
                    return;
                }

                importerDataModel.CurrentItem = item;
                // With validation off, every station counts as valid. Otherwise the URL check runs
                // with 5000 as its limit and may be interrupted by CancelAsync.
                var isOk = !validateStations || await UserTVHelper.IsUserStationUrlValid(item.Name, item.Url, 5000);

                if (isOk)
                {
                    // Each add starts a new worker through doServerRequest, which asks a
                    // still-busy previous worker to cancel.
                    AddUserStation(item.Name, item.Url);
                    importerDataModel.StationsAdded++;
                }
                else importerDataModel.StationsFailed++;

                UserTVHelper.StopPlayingIfNeeded();
                // The half-second pause spaces the add requests started for consecutive stations.
                await Task.Delay(500);
            }
            importerDataModel.State = TVPrograms.UserTVImporterDataModel.ImportState.Finished;
        }

        /// <summary>
        /// Sets the flag that ImportAsync checks before the next station and cancels any URL check
        /// in progress through UserTVHelper.
        /// </summary>
        public Task CancelAsync()
        {
            cancellingImport = true;
            return UserTVHelper.CancelAsync();
        }
    }
}
