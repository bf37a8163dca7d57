/*
 * Builds and maintains the item list of a dashboard tab: a start view of artists, compilations,
 * broadcasts and capture buttons, or a global search view that mixes server results with local
 * tracks and capture sites. Server requests run on a BackgroundWorker and reach onNavigateDone,
 * which hands them to updateData on the UI dispatcher; updateData then rebuilds
 * DashboardDataModel.Items. Flags under updateLock defer responses and refreshes that arrive
 * during a rebuild and replay them at its end. Server push events are filtered by list revision. A
 * capture monitor feeds opened source keys through ExtractSites into per-media lists that the
 * capture buttons read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;

using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;

using System.Windows.Threading;

using jData;
using BelsaTra.RSControls.ListBoxBehaviors;
using IxroVex.AutoRipContext;

using IxroVex;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using GlobalPlayer;
using System.Runtime.Remoting;
using Capture;
using IxroVex.TormeraSessions;
using ManagedInterfaces;
using BelsaTra.RSControls;
using SolneTor;
using System.Collections.Concurrent;

namespace Dashboard
{
    /// <summary>
    /// Implements ItemDisplaySetterInterface so the player side can push display and play state
    /// into the current list through setItemDisplay and setItemPlay.
    /// </summary>
    public class DashboardBusinessLogic : ItemDisplaySetterInterface
    {

        #region Private Fields

        /// <summary>
        /// Used for the event subscriptions and to reach the capture core's opened sources monitor
        /// in ActivateOpenedSourceInfo.
        /// </summary>
        private ManagedInterfaces.ITormeraInterfaces tormeraInterfaces;
        /// <summary>
        /// Stays null until setCaptureInterface is called, and every capture section is skipped
        /// while it is null. ExtractSites is the exception: it dereferences it without a check, so
        /// opened source events must not be handled before it is set.
        /// </summary>
        private ICaptureDataModel captureDataModel;
        /// <summary>
        /// Optional collaborators. When present, they add filter parameters to each request, and
        /// the radio one also receives replaced and current radio server items.
        /// </summary>
        private RTBusinessLogic rtBusinessLogic;
        private Podcast.PodcastBusinessLogic podcastBusinessLogic;
        private TVPrograms.TVProgramsBusinessLogic tvProgramsBusinessLogic;

        /// <summary>
        /// Its Items collection is replaced wholesale on each full rebuild. replaceGuiItems is the
        /// only code that edits it in place.
        /// </summary>
        private DashboardDataModel dataModel = new DashboardDataModel();
        /// <summary>
        /// Set to null by cancelFirstRefreshTimer once a server response has been handled. After
        /// that, firstRefresh cannot arm it again.
        /// </summary>
        private DispatcherTimer firstRefreshTimer = new DispatcherTimer();
        private Boolean isFirstRefresh = true;
        /// <summary>
        /// When true, search results place every preferred item at the top instead of doing so only
        /// when there is exactly one.
        /// </summary>
        private Boolean showAllPreferredItems = false;

        private CaptureOpenedSourceInfo captureOpenedSourceInfo = null;
        private OpenedSourcesMonitorEventsListener openedSourcesListener = null;

        /// <summary>
        /// Holds the source keys that arrived while no capture sites were loaded, so navigateHome
        /// can apply them later through AnalizeOpenedSourcesFromBackup.
        /// </summary>
        private List<string> storedSourceKeys = null;

        /// <summary>
        /// Guards storedSourceKeys and the two opened source lists, which ExtractSites writes and
        /// getCaptureButtonItems reads.
        /// </summary>
        private object openedLockObject = new Object();

        /// <summary>
        /// Sites currently reported open by the capture monitor, split by media. Each list holds
        /// the matching SiteSessionInfo objects, not the raw keys.
        /// </summary>
        private List<SiteSessionInfo> audioOpenedSources = new List<SiteSessionInfo>();
        private List<SiteSessionInfo> videoOpenedSources = new List<SiteSessionInfo>();

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// updateLock is a field initializer, so it already exists when resetServerData takes it
        /// here. The default tab given to new artist, track and compilation items follows the
        /// feature flags in this priority: search, then wishes, then free music.
        /// </summary>
        public DashboardBusinessLogic(ITormeraInterfaces tormeraInterfaces) {
            this.tormeraInterfaces = tormeraInterfaces;
            resetServerData();
            if (TormeraInfo.Instance.HasDashboardSearch) defaultSearchOrWishesTab = ManagedInterfaces.TormeraTabViews.SearchDashboardView;
            else if (TormeraInfo.Instance.HasDashboardWishes) defaultSearchOrWishesTab = ManagedInterfaces.TormeraTabViews.WishesView;
            else defaultSearchOrWishesTab = ManagedInterfaces.TormeraTabViews.FreeMusicView;

            // Server push messages for the dashboard resource reach tormeraEventsHandler. Session
            // changes reach onTormeraSessionChanged.
            TormeraEventsFacade.Instance.AddMessageListener(DashboardAPI.Functionality, DashboardAPI.Resource, tormeraEventsHandler);

            TormeraSession.Instance.TormeraSessionChanged += onTormeraSessionChanged;
        }

        #endregion Constructor

        /// <summary>
        /// Raised by CaptureOpenedSourceInfo once it is initialized. It tries the same setup that
        /// ActivateOpenedSourceInfo attempts directly.
        /// </summary>
        private void OpenedSourcesInfo_OnCaptureOpenedSourceInitialized() {
            InitializeOpenedSourceMonitoring();
        }

        /// <summary>
        /// Needs an existing, initialized source info and no listener yet. The listener is
        /// therefore created, wired and started at most once, whichever of the two callers reaches
        /// it first after initialization.
        /// </summary>
        private void InitializeOpenedSourceMonitoring() {

            if (captureOpenedSourceInfo != null
                && openedSourcesListener == null
                && captureOpenedSourceInfo.IsInitialized) {
                openedSourcesListener = new OpenedSourcesMonitorEventsListener();
                openedSourcesListener.OnOpenedSourcesMonitorStateChanged +=
                    new OpenedSourcesMonitorEventsListener.OpenedSourcesMonitorStateChanged(OpenedSourcesListener_OnOpenedSourcesMonitorStateChanged);

                captureOpenedSourceInfo.SetListener(openedSourcesListener);

                StartStopOpenedSourcesListener(true);

            }
        }

        /// <summary>
        /// The monitor calls this off the UI thread. The work is posted to the dispatcher because
        /// it ends in a list rebuild.
        /// </summary>
        private void OpenedSourcesListener_OnOpenedSourcesMonitorStateChanged(List<string> sourceKeys) {

            UIDispatcher.BeginInvoke(new Action(() => { AnalizeOpenedSources(sourceKeys); }));

        }

        /// <summary>
        /// A null key list is ignored. Otherwise the keys are mapped to sites and the list is
        /// rebuilt locally from the last response, with no new server request.
        /// </summary>
        private void AnalizeOpenedSources(List<string> sourceKeys) {
            if (sourceKeys != null) {

                ExtractSites(sourceKeys);

                refresh(false);

            }
        }

        /// <summary>
        /// ExtractSites clears the stored keys once applied and keeps them while no sites exist.
        /// </summary>
        private void AnalizeOpenedSourcesFromBackup() {
            // Runs with null when nothing is stored, and AnalizeOpenedSources ignores that case.
            AnalizeOpenedSources(storedSourceKeys);
        }

        private void ExtractSites(List<string> sourceKeys) {

            // If neither media has any sites yet, the keys cannot be matched. They are kept for a
            // later retry, and the previous opened lists are left untouched.
            lock (openedLockObject) {
                if (captureDataModel.AudioDataModel.getAllSites().Count == 0
                    && captureDataModel.VideoDataModel.getAllSites().Count == 0) {
                    //Sites are empty store the sourceKeys for latter reload
                    storedSourceKeys = sourceKeys;
                    return;
                }

                // Otherwise both lists are rebuilt from scratch, so sources that closed since the
                // last report disappear.
                this.audioOpenedSources.Clear();
                this.videoOpenedSources.Clear();

                // Each key adds at most one audio site and one video site, the first whose
                // SiteSourceKey equals it. Keys with no matching site are dropped. Example: keys
                // [k1, k2] where only an audio site has k1 and only a video site has k2 give audio
                // [site k1] and video [site k2].
                foreach (string key in sourceKeys) {

                    foreach (SiteSessionInfo siteSession in captureDataModel.AudioDataModel.getAllSites()) {
                        if (key.Equals(siteSession.SiteSourceKey)) {
                            audioOpenedSources.Add(siteSession);
                            break;
                        }
                    }

                    foreach (SiteSessionInfo siteSession in captureDataModel.VideoDataModel.getAllSites()) {
                        if (key.Equals(siteSession.SiteSourceKey)) {
                            videoOpenedSources.Add(siteSession);
                            break;
                        }
                    }

                }

                if (storedSourceKeys != null) {
                    storedSourceKeys = null;
                }
            }
        }

        public void StartStopOpenedSourcesListener(bool start) {
            // Does nothing until the source info exists and is initialized. The state checks keep
            // a start from being issued when the listener is already running, and a stop when it
            // is already stopped.
            if (captureOpenedSourceInfo?.IsInitialized ?? false) {
                if (start) {
                    if (captureOpenedSourceInfo.ListenerState == OpenedSourcesListenerState.STOPPED) {
                        captureOpenedSourceInfo.StartOpenedSourcesListener();
                    }
                }
                else {
                    if (captureOpenedSourceInfo.ListenerState == OpenedSourcesListenerState.STARTED) {
                        captureOpenedSourceInfo.StopOpenedSourcesListener();
                    }
                }
            }
        }

        /// <summary>
        /// Opened source tracking depends on the capture data model, so setting it also starts the
        /// monitor setup.
        /// </summary>
        public void setCaptureInterface(ICaptureDataModel captureDataModel) {
            this.captureDataModel = captureDataModel;

            ActivateOpenedSourceInfo();
        }

        /// <summary>
        /// A new CaptureOpenedSourceInfo is made on each call. The init handler is attached before
        /// Activate so that a later initialization still arrives. The direct call afterwards covers
        /// the case where the info is already initialized, and the null listener guard keeps the
        /// two paths from wiring twice.
        /// </summary>
        private void ActivateOpenedSourceInfo() {
            this.captureOpenedSourceInfo = new CaptureOpenedSourceInfo();
            this.captureOpenedSourceInfo.Init(tormeraInterfaces.getCaptureCoreManaged().GetConvertedOpenedSourcesMonitor());
            this.captureOpenedSourceInfo.OnCaptureOpenedSourceInitialized +=
                new CaptureOpenedSourceInfo.CaptureOpenedSourceInitialized(OpenedSourcesInfo_OnCaptureOpenedSourceInitialized);

            this.captureOpenedSourceInfo.Activate();

            InitializeOpenedSourceMonitoring();
        }

        public ICaptureDataModel getCaptureInterface() {
            return captureDataModel;
        }

        public void setRadioBusinessLogic(RTBusinessLogic rtBusinessLogic) {
            this.rtBusinessLogic = rtBusinessLogic;
        }

        public RTBusinessLogic getRadioBusinessLogic() {
            return rtBusinessLogic;
        }

        public void setPodcastBusinessLogic(Podcast.PodcastBusinessLogic podcastBusinessLogic) {
            this.podcastBusinessLogic = podcastBusinessLogic;
        }

        public void setTVProgramsBusinessLogic(TVPrograms.TVProgramsBusinessLogic tvProgramsBusinessLogic) {
            this.tvProgramsBusinessLogic = tvProgramsBusinessLogic;
        }

        /// <summary>
        /// Set by the view. While false, session changes only reset the revision and do not rebuild
        /// or navigate.
        /// </summary>
        public bool IsViewInitialized { get; set; }

        /// <summary>
        /// Takes effect only in search view, through a local rebuild.
        /// </summary>
        public void toggleShowAllPreferredItems() {
            showAllPreferredItems = !showAllPreferredItems;
            refresh(false);
        }

        /// <summary>
        /// Runs on the UI dispatcher. The revision reset makes ReplaceItems events for the old list
        /// stale until a new response sets it again. An account change returns to the dashboard
        /// with an empty search; otherwise the current mode is requested again from the server.
        /// </summary>
        private void onTormeraSessionChanged(bool accountChanged) {
            UIDispatcher.Dispatcher.BeginInvoke(new Action(() => {
                using (new ScopedTraceNET("DashboardBusinessLogic.onTormeraSessionChanged")) {
                    resetServerData();
                    if (IsViewInitialized) {
                        if (accountChanged) {
                            navigateHome();
                        }
                        else {
                            refresh(true);
                        }
                    }
                }
            }));
        }

        #region Server events

        /// <summary>
        /// A revision of -1 means no server list revision is known. ReplaceItems events are then
        /// accepted only if they also carry -1, and RefreshList events are accepted for any
        /// revision of -1 or higher.
        /// </summary>
        private void resetServerData() {
            lock (updateLock) {
                revision = -1;
            }
        }

        /// <summary>
        /// Only radio server items that are already shown are replaced. Each is matched by
        /// StreamItem.StreamUID, keeps the old item's ViewPath, and takes the old item's index, so
        /// the order of the visible list stays the same. New items with no shown counterpart are
        /// logged and dropped.
        /// </summary>
        private void replaceGuiItems(List<RTListItem> newDataItems) {
            List<RTListServerItem> list = new List<RTListServerItem>(
                newDataItems.OfType<RTListServerItem>());
            foreach (RTListServerItem newItem in list) {
                RTListServerItem oldItem = dataModel.Items.FirstOrDefault(
                    item => item is RTListServerItem && (item as RTListServerItem).StreamItem.StreamUID.Equals(newItem.StreamItem.StreamUID)
                ) as RTListServerItem;
                if (oldItem != null) {
                    Logger.Instance().WriteLog(LogLevels.DEBUG, "DashboardBusinessLogic.replaceGuiItems : replacing item " + oldItem + " with " + newItem);
                    newItem.ViewPath = oldItem.ViewPath;
                    int itemIndex = dataModel.Items.IndexOf(oldItem);
                    dataModel.Items.RemoveAt(itemIndex);
                    dataModel.Items.Insert(itemIndex, newItem);

                    // The new object must be linked again to the current display and playing radio
                    // data, because the old item held those links.
                    linkToRadioLivingItem(newItem);

                }
                else {
                    Logger.Instance().WriteLog(LogLevels.DEBUG, "DashboardBusinessLogic.replaceGuiItems : item " + newItem + " not found in list");
                }
            }
        }

        /// <summary>
        /// Runs on the UI dispatcher. An event is applied only when nothing is cached or rebuilding
        /// and its revision equals the stored one exactly. Any pending or running rebuild will
        /// produce a newer list, which the patch would not fit.
        /// </summary>
        private void onReplaceItemsEvent(jData.events.List.ReplaceItems replaceItemsEvent) {
            lock (updateLock) {
                if (cachedApiRequest != null) {
                    Logger.Instance().WriteLog(LogLevels.DEBUG,
                        "DashboardBusinessLogic.onReplaceItemsEvent : skipped ReplaceItems event because there is a cached server response");
                    return;
                }

                if (isUpdating) {
                    Logger.Instance().WriteLog(LogLevels.DEBUG,
                        "DashboardBusinessLogic.onReplaceItemsEvent : skipped ReplaceItems event because gui is updating");
                    return;
                }

                if (replaceItemsEvent.revision != revision) {
                    Logger.Instance().WriteLog(LogLevels.DEBUG,
                        "DashboardBusinessLogic.onReplaceItemsEvent : skipped ReplaceItems event because revision is different");
                    return;
                }

                Logger.Instance().WriteLog(LogLevels.DEBUG,
                    "DashboardBusinessLogic.onReplaceItemsEvent : start replacing items");
                // Nothing is replaced without the radio logic, because that logic does the
                // conversion. It gets the converted items first, then the shown list is patched,
                // then the radio logic is handed the current radio items again so both sides hold
                // the same objects.
                if (rtBusinessLogic != null) {
                    List<RTListItem> newDataItems = RTBusinessLogic.ReplaceItemsDataToRTListServerItemList(replaceItemsEvent);
                    rtBusinessLogic.ExternalReplaceItemsEventHandler(newDataItems, DashboardAPI.Resource);
                    replaceGuiItems(newDataItems);
                    updateRadioExternalServerItems();
                }
            }
        }

        /// <summary>
        /// Unlike ReplaceItems, a refresh is accepted at the same or a higher revision, since it
        /// only triggers a new server request. Example: with stored revision 5, an event at 5 or 7
        /// triggers refresh(true), and one at 4 is dropped.
        /// </summary>
        private void onRefreshListEvent(jData.events.List.RefreshList refreshListEvent) {
            lock (updateLock) {
                if (cachedApiRequest != null) {
                    Logger.Instance().WriteLog(LogLevels.DEBUG,
                        "DashboardBusinessLogic.onRefreshListEvent : skipped ReplaceItems event because there is a cached server response");
                    return;
                }

                if (isUpdating) {
                    Logger.Instance().WriteLog(LogLevels.DEBUG,
                        "DashboardBusinessLogic.onRefreshListEvent : skipped ReplaceItems event because gui is updating");
                    return;
                }

                if (refreshListEvent.revision < revision) {
                    Logger.Instance().WriteLog(LogLevels.DEBUG,
                        "DashboardBusinessLogic.onRefreshListEvent : skipped ReplaceItems event because revision is lower");
                    return;
                }

                Logger.Instance().WriteLog(LogLevels.DEBUG,
                    "DashboardBusinessLogic.onRefreshListEvent : start refreshing view");
                refresh(true);
            }
        }

        /// <summary>
        /// Called by the events facade. Both handled kinds are marshalled to the UI dispatcher,
        /// where the lock-based filtering runs; any other event type is only logged as an error.
        /// </summary>
        private void tormeraEventsHandler(jData.events.TormeraAPIEventBase tormeraEvent) {
            Logger.Instance().WriteLog(LogLevels.DEBUG,
                "DashboardBusinessLogic.tormeraEventsHandler tormeraEvent " + tormeraEvent);
            if (tormeraEvent is jData.events.List.ReplaceItems) {
                jData.events.List.ReplaceItems replaceItemsEvent = tormeraEvent as jData.events.List.ReplaceItems;
                UIDispatcher.BeginInvoke(new Action(() => { onReplaceItemsEvent(replaceItemsEvent); }));
            }
            else if (tormeraEvent is jData.events.List.RefreshList) {
                jData.events.List.RefreshList refreshListEvent = tormeraEvent as jData.events.List.RefreshList;
                UIDispatcher.BeginInvoke(new Action(() => { onRefreshListEvent(refreshListEvent); }));
            }
            else {
                Logger.Instance().WriteLog(LogLevels.ERROR,
                    "DashboardBusinessLogic.tormeraEventsHandler unhandled tormeraEvent " + tormeraEvent);
            }
        }

        #endregion Server events

        #region Data retrieval

        /// <summary>
        /// The request's own handler does the work in the background, and the completion goes to
        /// onNavigateDone. Every navigation gets a new worker, and nothing cancels an earlier one,
        /// so completions can arrive in any order.
        /// </summary>
        private void startNewWorkerAsync(DoWorkEventHandler eventHandler) {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += eventHandler;
            worker.RunWorkerCompleted += onNavigateDone;
            worker.RunWorkerAsync();
        }

        public DashboardDataModel DataModel {
            get { return dataModel; }
        }

        /// <summary>
        /// After a response has been applied, the mode comes from that request. Before any
        /// response, whitespace-only or empty search text counts as dashboard mode. The lock is
        /// reentrant, so callers that already hold updateLock can call this.
        /// </summary>
        protected bool isDashboardMode() {
            lock (updateLock) {
                return currentApiRequest != null
                    ? currentApiRequest.IsDashboardMode
                    : String.IsNullOrWhiteSpace(dataModel.SearchText);
            }
        }

        /// <summary>
        /// Adds the filter parameters of the radio, podcast and TV tabs to the model's own
        /// parameters, so server results follow those tabs' filters. A sub-parameter stays unset
        /// when its business logic has not been supplied.
        /// </summary>
        private DashboardAPIParams getDashboardAPIParams(bool dashboard) {
            var apiParams = dataModel.getAPIParams(dashboard);
            if (rtBusinessLogic != null) apiParams.radioApiParams = rtBusinessLogic.QBuilder.GetFilterParams(false, false, false, "radio", null);
            if (podcastBusinessLogic != null) apiParams.podcastApiParams = podcastBusinessLogic.DataModel.getCurrentParameters(false);
            if (tvProgramsBusinessLogic != null) apiParams.tvApiParams = tvProgramsBusinessLogic.getCurrentParametersData();
            return apiParams;
        }

        /// <summary>
        /// Clears the search text first, so isDashboardMode also reports dashboard mode before the
        /// response comes back. When offline, the request goes straight to onNavigateDone without
        /// running its Request handler.
        /// </summary>
        public void navigateHome() {
            dataModel.SearchText = "";
            var apiParams = getDashboardAPIParams(true);
            var apiRequest = DashboardAPI.getDashboard(apiParams);
            if (isOffline()) onNavigateDone(apiRequest);
            else startNewWorkerAsync(apiRequest.Request);

            // Retries any opened source keys that arrived before the capture sites were loaded.
            AnalizeOpenedSourcesFromBackup();
        }

        /// <summary>
        /// Blank search text counts as a request for the dashboard. Any other text sends a search
        /// request, built with dashboard set to false.
        /// </summary>
        public void search() {
            if (String.IsNullOrWhiteSpace(dataModel.SearchText)) {
                navigateHome();
            }
            else if (dataModel.SearchText.Count() >= 1) {
                var apiParams = getDashboardAPIParams(false);
                var apiRequest = DashboardAPI.search(apiParams);
                if (isOffline()) onNavigateDone(apiRequest);
                else startNewWorkerAsync(apiRequest.Request);
            }
        }

        /// <summary>
        /// The first call only arms a 2-second timer for a local rebuild, so a server response that
        /// comes in earlier can take its place (then the first call does nothing). The handler is not
        /// removed, and later calls rebuild at once.
        /// </summary>
        public void firstRefresh() {
            // isFirstRefresh is cleared before the null check. A server response that already
            // cancelled the timer therefore turns this first call into a no-op.
            if (isFirstRefresh) {
                isFirstRefresh = false;
                if (firstRefreshTimer == null)
                    return;
                firstRefreshTimer.Tick += onFirstRefresh;
                firstRefreshTimer.Interval = new TimeSpan(0, 0, 0, 2, 0);
                firstRefreshTimer.Start();
            }
            else {
                refresh(false);
            }
        }

        /// <summary>
        /// Rebuilds the list locally from whatever currentApiRequest holds, or from cached and
        /// local data when it is null.
        /// </summary>
        private void onFirstRefresh(object sender, EventArgs e) {
            refresh(false);
        }

        /// <summary>
        /// Called by every onNavigateDone. Once any response has been handled, the timed local
        /// rebuild cannot happen.
        /// </summary>
        private void cancelFirstRefreshTimer() {
            if (firstRefreshTimer != null) {
                firstRefreshTimer.Stop();
                firstRefreshTimer = null;
            }
        }

        /// <summary>
        /// With useServer false, the list is rebuilt locally from the last applied response. That
        /// rebuild is skipped when a cached response in the same mode is waiting, because
        /// updateData will apply that response next anyway. A cached response from the other mode
        /// is discarded instead. During a rebuild, the request is recorded in needsRefresh and
        /// replayed once the rebuild ends.
        /// </summary>
        public void refresh(bool useServer) {
            lock (updateLock) {
                if (!useServer) {
                    if (cachedApiRequest != null) {
                        if (isDashboardMode() != cachedApiRequest.IsDashboardMode) {
                            cachedApiRequest = null;
                        } else {
                            return;
                        }
                    }

                    if (isUpdating) {
                        needsRefresh = true;
                    }
                    else {
                        updateData(currentApiRequest);
                    }
                }
                else {
                    // With useServer true, the current mode is fetched again from the server
                    // instead.
                    if (isDashboardMode()) navigateHome(); else search();
                }
            }
        }

        /// <summary>
        /// Results that were cancelled, or that are not a DashboardAPI, are dropped without
        /// touching any state.
        /// </summary>
        private void onNavigateDone(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Cancelled) return;
            if (!(e.Result is DashboardAPI)) return;
            var apiRequest = e.Result as DashboardAPI;
            onNavigateDone(apiRequest);
        }

        /// <summary>
        /// A server response makes any pending local refresh redundant, so needsRefresh is cleared.
        /// During a rebuild, the response is parked in cachedApiRequest, and a later response
        /// overwrites an earlier one that has not been applied. Otherwise the rebuild is posted to
        /// the dispatcher.
        /// </summary>
        private void onNavigateDone(DashboardAPI apiRequest) {
            lock (updateLock) {
                cancelFirstRefreshTimer();
                Logger.Instance().WriteLog(LogLevels.DEBUG, "DashboardBusinessLogic.onNavigateDone apiRequest " + apiRequest);
                needsRefresh = false;
                if (isUpdating) {
                    Logger.Instance().WriteLog(LogLevels.DEBUG, "DashboardBusinessLogic.onNavigateDone caching apiRequest " + apiRequest);
                    cachedApiRequest = apiRequest;
                } else {
                    Logger.Instance().WriteLog(LogLevels.DEBUG, "DashboardBusinessLogic.onNavigateDone updating apiRequest " + apiRequest);
                    cachedApiRequest = null;
                    UIDispatcher.BeginInvoke(new Action(() => updateData(apiRequest)));
                }
            }
        }

        /// <summary>
        /// The flags are set under the lock, but the rebuild itself runs outside it, and isUpdating
        /// tells concurrent callers to defer. Auto-scroll is switched off only for a local rebuild,
        /// which has a null request, and is restored afterwards, so that kind of rebuild does not
        /// move the list.
        /// </summary>
        private void updateData(DashboardAPI apiRequest) {
            Logger.Instance().WriteLog(LogLevels.DEBUG,
                "DashboardBusinessLogic.updateData apiRequest " + apiRequest);
            lock (updateLock) {
                isUpdating = true;
                cachedApiRequest = null;
                needsRefresh = false;
            }
            bool disableAutoscroll = (apiRequest == null);
            var autoscrollWasUsed = dataModel.ListBoxAutoscrollType;
            if (disableAutoscroll) dataModel.ListBoxAutoscrollType = Autoscroll.Autoscroll_None;
            DataModel.enableComputeItemsSize(true, "DashboardBusinessLogic.onNavigateDone");

            // This local shadows the field, so the stored revision changes only when the response
            // is a broadcast ListView that carries one.
            int revision = -1;
            // No response, or a null request, rebuilds from the cached server lists and the local
            // data. Which view gets rebuilt depends on the request's mode when there is a request,
            // and otherwise on the current mode.
            if (apiRequest == null || apiRequest.Response == null) {
                bool dashboard = apiRequest != null ? apiRequest.IsDashboardMode : isDashboardMode();
                if (dashboard) updateDashboardView(null);
                else updateGlobalSearchListView(null);
            }
            else {
                // The checks are separate ifs, not else-ifs, so a response matching the broadcast
                // ListView type also gets its common data and revision applied before the view
                // that matches its own type is rebuilt.
                if (apiRequest.Response is jData.broadcast.ListView) {
                    jData.broadcast.ListView listView = apiRequest.Response as jData.broadcast.ListView;
                    dataModel.updateCommonViewData(listView);
                    revision = listView.revision;
                }
                if (apiRequest.Response is jData.globalsearch.ListView) {
                    updateGlobalSearchListView(apiRequest.Response as jData.globalsearch.ListView);
                }
                if (apiRequest.Response is jData.dashboard.StartView) {
                    updateDashboardView(apiRequest.Response as jData.dashboard.StartView);
                }
            }

            if (disableAutoscroll) {
                dataModel.ListBoxAutoscrollType = autoscrollWasUsed;
            }

            Logger.Instance().WriteLog(LogLevels.DEBUG, "DashboardBusinessLogic.updateData end " + apiRequest);
            // The request just applied becomes currentApiRequest, so later local refreshes
            // re-render from it. A cached response takes priority over a pending local refresh.
            // Both are posted, not run inline, so they start after this rebuild has finished.
            lock (updateLock) {
                isUpdating = false;
                currentApiRequest = apiRequest;
                if (revision != -1) this.revision = revision;
                DataModel.setDashboardMode(isDashboardMode());
                if (cachedApiRequest != null) UIDispatcher.BeginInvoke(new Action(() => updateData(cachedApiRequest)));
                else if (needsRefresh) UIDispatcher.BeginInvoke(new Action(() => refresh(false)));
            }
        }

        #endregion Data retrieval

        #region Data presentation

        /// <summary>
        /// A maxCount of -1 means no limit. Otherwise the caller's list is replaced with its first
        /// maxCount items. Example: 7 items with maxCount 4 leave the first 4.
        /// </summary>
        private void trimExcess<T>(ref List<T> fromList, int maxCount = -1) where T : ListItemBase {
            if (maxCount >= 0 && fromList.Count > maxCount) fromList = fromList.GetRange(0, maxCount);
        }

        /// <summary>
        /// An index of -1 appends at the end.
        /// </summary>
        private void addSeparator(List<ListItemBase> toList, int index = -1) {
            if (index == -1) index = toList.Count;
            toList.Insert(index, new GlobalSeparatorItem());
        }

        private void addItemAndSeparator<T>(T item, List<ListItemBase> toList, int index = -1) where T : ListItemBase {
            if (index == -1) index = toList.Count;
            toList.Insert(index, item);
            addSeparator(toList, index + 1);
        }

        /// <summary>
        /// A null source adds nothing. Trimming happens before insertion, and a separator follows
        /// only when items were inserted. Example: toList holds 5 items, fromList holds 3, index is
        /// -1 and maxCount is 2; 2 items go in at 5 and a separator at 7.
        /// </summary>
        private void addItemsAndSeparator<T>(List<T> fromList, List<ListItemBase> toList, int index, int maxCount) where T : ListItemBase {
            if (fromList == null) return;
            trimExcess<T>(ref fromList, maxCount);
            if (index == -1) index = toList.Count;
            toList.InsertRange(index, fromList);
            if (fromList.Count > 0) addSeparator(toList, index + fromList.Count);
        }

        private void addItemsAndSeparator<T>(List<T> fromList, List<ListItemBase> toList, int maxCount = -1) where T : ListItemBase {
            addItemsAndSeparator<T>(fromList, toList, -1, maxCount: maxCount);
        }

        private void insertItemsAndSeparator<T>(List<T> fromList, List<ListItemBase> toList, int index, int maxCount = -1) where T : ListItemBase {
            addItemsAndSeparator<T>(fromList, toList, index, maxCount: maxCount);
        }

        /// <summary>
        /// Adds a text item at the end only when the search text equals the action search string
        /// defined by MoTabViewModel.
        /// </summary>
        private void addLastItem(List<ListItemBase> toList) {
            if (dataModel.SearchText == MOP.MoTabViewModel.ActionSearch) {
                toList.Add(new GlobalTextItem(MOP.MoTabViewModel.ActionName, MOP.MoTabViewModel.ActionCount));
            }
        }

        /// <summary>
        /// The radio logic receives every radio server item now shown, so it works with the same
        /// objects as this list.
        /// </summary>
        private void updateRadioExternalServerItems() {
            if (rtBusinessLogic != null) {
                List<RTListServerItem> list = new List<RTListServerItem>(dataModel.Items.OfType<RTListServerItem>());
                rtBusinessLogic.setExternalServerItems(list);
            }
        }

        /// <summary>
        /// The layout is: a music header, the artists, compilations limited by the tile count,
        /// broadcast items limited by the tile count, and an optional capture section. Each block
        /// ends with a separator. A null view rebuilds every server block from the caches filled by
        /// the last non-null view.
        /// </summary>
        private void updateDashboardView(jData.dashboard.StartView dashboardView) {
            List<ListItemBase> itemsList = new List<ListItemBase>();

            GlobalSectionHeaderItem musicHeaderItem = new GlobalSectionHeaderItem(GlobalSectionHeaderItem.EType.Music);
            addItemAndSeparator(musicHeaderItem, itemsList, -1);

            List<jData.media.Artist> serverArtists = dashboardView != null ? dashboardView.artists : null;
            getDashboardArtistItems(serverArtists, itemsList);

            List<jData.media.Compilation> serverCompilations = dashboardView != null ? dashboardView.compilations : null;
            List<GlobalCompilationItem> compilationItems = getCompilationItems(serverCompilations, true);
            addItemsAndSeparator<GlobalCompilationItem>(compilationItems, itemsList, DataModel.TilesInfo.CompilationsTilesCount);

            List<ListItemBase> broadcastItems = getDataItems(dashboardView, true);
            addItemsAndSeparator<ListItemBase>(broadcastItems, itemsList, DataModel.TilesInfo.BroadcastItemsTilesCount);

            if (captureDataModel!=null && TormeraInfo.Instance.HasDashboardCaptureOrConvert) {
                GlobalSectionHeaderItem captureHeaderItem = new GlobalSectionHeaderItem(GlobalSectionHeaderItem.EType.StreamConvert);
                addItemAndSeparator(captureHeaderItem, itemsList, -1);

                getDashboardCaptureConvertItems(itemsList);

            }

            // Replaces the whole collection instead of editing it, so the view sees one new list.
            dataModel.Items = new ObservableCollection<ListItemBase>(itemsList);
            updateRadioExternalServerItems();
        }

        /// <summary>
        /// The blocks are, in order: capture sites matching the search, broadcast data, local and
        /// server artists, own tracks, categories, files, then server tracks, any-artist tracks and
        /// compilations when there is a server view. Every block except the last item ends with a
        /// separator and none are trimmed.
        /// </summary>
        private void updateGlobalSearchListView(jData.globalsearch.ListView listView) {
            string basePath = listView != null ? listView.basePath : null;
            string resource = listView != null ? listView.resource : null;
            List<ListItemBase> newItems = new List<ListItemBase>();

            List<GlobalItem> captureItems = getGlobalSearchCaptureItems();
            addItemsAndSeparator<GlobalItem>(captureItems, newItems);

            List<ListItemBase> dataItems = getDataItems(listView, false);
            addItemsAndSeparator<ListItemBase>(dataItems, newItems);

            List<jData.media.Artist> artists = listView != null ? listView.artists : null;

            List<GlobalArtistItem> artistItems = getGlobalSearchArtistItems(artists);
            addItemsAndSeparator<GlobalArtistItem>(artistItems, newItems);

            List<GlobalTrackItem> ownTrackItems = getOwnTrackItems();
            addItemsAndSeparator<GlobalTrackItem>(ownTrackItems, newItems);

            List<GlobalMaeCategory> maeCategoryItems = getMaeCategoryItems();
            addItemsAndSeparator<GlobalMaeCategory>(maeCategoryItems, newItems);

            List<GlobalTrackItem> maeFileItems = getMaeFileItems();
            addItemsAndSeparator<GlobalTrackItem>(maeFileItems, newItems);

            if (listView != null) {
                List<GlobalTrackItem> artistTrackItems = getArtistTrackItems(listView);
                addItemsAndSeparator<GlobalTrackItem>(artistTrackItems, newItems);

                List<GlobalTrackItem> anyArtistTrackItems = getAnyArtistTrackItems(listView);
                addItemsAndSeparator<GlobalTrackItem>(anyArtistTrackItems, newItems);

                List<GlobalCompilationItem> compilationItems = getCompilationItems(listView.compilations, false);
                addItemsAndSeparator<GlobalCompilationItem>(compilationItems, newItems);
            }

            addLastItem(newItems);

            // Preferred items found in the built list are copied to the top. With exactly one, it
            // is always added with its separator. With several, they are added only when
            // showAllPreferredItems is on. With none, nothing is added, because an empty insert
            // adds no separator.
            List<ListItemBase> preferredItems = newItems.Where((item) => item.JDataListItem != null && item.JDataListItem.isPreferred).ToList();
            preferredItems = cloneItems(preferredItems, basePath, resource);
            preferredItems.ForEach((item) => { item.IsPreferred = true; });
            if (preferredItems.Count() == 1) {
                ListItemBase preferredItem = preferredItems.First();
                addItemAndSeparator<ListItemBase>(preferredItem, newItems, 0);
            }
            else if (showAllPreferredItems) {
                insertItemsAndSeparator<ListItemBase>(preferredItems, newItems, 0);
            }

            dataModel.Items = new ObservableCollection<ListItemBase>(newItems);
            updateRadioExternalServerItems();
        }

        /// <summary>
        /// Broadcast-type items are rebuilt from their server ListItem using the search view's
        /// basePath and resource, and artist, track and compilation items use their own clone.
        /// Other types are logged and left out, as are broadcast items that getDataItem cannot
        /// rebuild.
        /// </summary>
        private List<ListItemBase> cloneItems(List<ListItemBase> items, string basePath, string resource) {
            List<ListItemBase> clonedItems = new List<ListItemBase>();
            foreach (ListItemBase item in items) {
                if (item is RTListServerItem
                    || item is RTListLabelItem
                    || item is Podcast.PodcastItem
                    || item is TVPrograms.TVProgramItem
                    || item is BroadcastLabelItem
                ) {
                    ListItemBase clonedItem = getDataItem(item.JDataListItem, basePath, resource);
                    if (clonedItem != null) clonedItems.Add(clonedItem);

                }
                else if (item is GlobalArtistItem) {
                    GlobalArtistItem clonedItem = (item as GlobalArtistItem).clone();
                    clonedItems.Add(clonedItem);
                }
                else if (item is GlobalTrackItem) {
                    GlobalTrackItem clonedItem = (item as GlobalTrackItem).clone();
                    clonedItems.Add(clonedItem);
                }
                else if (item is GlobalCompilationItem) {
                    GlobalCompilationItem clonedItem = (item as GlobalCompilationItem).clone();
                    clonedItems.Add(clonedItem);
                }
                else {
                    Logger.Instance().WriteLog(LogLevels.WARN, "GlobalItemsUtils.cloneItems : unhandled item type " + item.GetType().ToString());
                }
            }
            return clonedItems;
        }

        private void getDashboardCaptureConvertItems(List<ListItemBase> toList) {

            getCaptureButtonItems(toList);

        }

        /// <summary>
        /// Adds three tab switch items in a fixed order: music cloud, mobile, then music organizer.
        /// </summary>
        private void getSwitchTabButtonItems(List<object> toList) {
            GlobalSwitchTabItem itemSwitchTab = new GlobalSwitchTabItem(ManagedInterfaces.TormeraTabViews.MusicCloudView);
            toList.Add(itemSwitchTab);

            itemSwitchTab = new GlobalSwitchTabItem(ManagedInterfaces.TormeraTabViews.MobileView);
            toList.Add(itemSwitchTab);

            itemSwitchTab = new GlobalSwitchTabItem(ManagedInterfaces.TormeraTabViews.MusicOrganizerView);
            toList.Add(itemSwitchTab);
        }

        /// <summary>
        /// Holds openedLockObject so that ExtractSites cannot rewrite the opened lists while they
        /// are read. The audio block comes first, then the video block, each starting with that
        /// media's last capture session and followed by its opened sources. The last session's site
        /// is not repeated among the opened sources.
        /// </summary>
        private void getCaptureButtonItems(List<ListItemBase> toList) {

            lock (openedLockObject) {
                bool hasOtherItems = false;

                GlobalItem lastItem = null;
                if (captureDataModel != null && TormeraInfo.Instance.HasDashboardCaptureAudio) {
                    List<GlobalItem> audioItems = new List<GlobalItem>();

                    lastItem = getLastCaptureSessionItem(captureDataModel.AudioDataModel.LastCaptureSession, true);
                    string lastAudioItemSourcekey = string.Empty;
                    if (lastItem != null) {
                        lastAudioItemSourcekey = captureDataModel.AudioDataModel.LastCaptureSession.SiteSourceKey;
                        audioItems.Add(lastItem);
                    }

                    if (audioOpenedSources.Count > 0) {
                        List<SiteSessionInfo> sites = new List<SiteSessionInfo>();
                        sites.AddRange(audioOpenedSources.Where(p2 => p2.SiteSourceKey != lastAudioItemSourcekey));
                        var captureItems = getCaptureItems(sites, true, GlobalCaptureItem.ItemType.NoMethod);
                        audioItems.AddRange(captureItems);

                        hasOtherItems = true;
                    }

                    AddItems(audioItems, toList);
                }

                GlobalItem lastVideoItem = null;
                if (captureDataModel != null && TormeraInfo.Instance.HasDashboardCaptureVideo) {
                    List<GlobalItem> videoItems = new List<GlobalItem>();

                    string lastVideoItemSourcekey = string.Empty;

                    lastVideoItem = getLastCaptureSessionItem(captureDataModel.VideoDataModel.LastCaptureSession, false);
                    if (lastVideoItem != null) {
                        lastVideoItemSourcekey = captureDataModel.VideoDataModel.LastCaptureSession.SiteSourceKey;
                        videoItems.Add(lastVideoItem);
                    }

                    if (videoOpenedSources.Count > 0) {
                        List<SiteSessionInfo> sites = new List<SiteSessionInfo>();
                        sites.AddRange(videoOpenedSources.Where(p2 => p2.SiteSourceKey != lastVideoItemSourcekey));

                        var captureItems = getCaptureItems(sites, false, GlobalCaptureItem.ItemType.NoMethod);
                        videoItems.AddRange(captureItems);

                        hasOtherItems = true;
                    }

                    AddItems(videoItems, toList);

                }

                // If anything was added, the section closes with one "other" item and a separator.
                // Audio and video items are not separated from each other.
                if ((lastItem != null || lastVideoItem != null) || hasOtherItems) {
                    toList.Add(new GlobalCaptureOtherItem());

                    addSeparator(toList);
                }
                else if (captureDataModel != null && TormeraInfo.Instance.HasDashboardCapture) {

                    if (TormeraInfo.Instance.HasDashboardCaptureAudio) {
                        List<Capture.SiteSessionInfo> sites = captureDataModel.AudioDataModel.getAllSites();
                        List<GlobalItem> audioItems = getCaptureItems(sites, true, GlobalCaptureItem.ItemType.NoMethod);
                        addItemsAndSeparator(audioItems, toList, maxCount: DataModel.TilesInfo.CaptureButtonTilesCount);

                    }

                    if (TormeraInfo.Instance.HasDashboardCaptureVideo) {
                        List<Capture.SiteSessionInfo> sites = captureDataModel.VideoDataModel.getAllSites();
                        List<GlobalItem> videoItems = getCaptureItems(sites, false, GlobalCaptureItem.ItemType.NoMethod);
                        trimExcess<GlobalItem>(ref videoItems, maxCount: DataModel.TilesInfo.CaptureButtonTilesCount - 1);
                        videoItems.Add(new GlobalCaptureOtherItem());
                        addItemsAndSeparator(videoItems, toList);

                    }

                }

            }


        }

        private void AddItems(List<GlobalItem> items, List<ListItemBase> toList) {
            foreach (var item in items) {
                toList.Add(item);
            }
        }

        /// <summary>
        /// A session that is a SiteSessionInfo becomes a site button marked as the last method
        /// used. Any other session becomes a method button, and no session gives null.
        /// </summary>
        protected GlobalItem getLastCaptureSessionItem(CaptureSessionInfo lastSession, Boolean isMusic) {

            if (lastSession != null) {
                if (lastSession is SiteSessionInfo) {
                    SiteSessionInfo siteSession = lastSession as SiteSessionInfo;
                    GlobalCaptureItem captureItem = new GlobalCaptureItem(siteSession, isMusic, GlobalCaptureItem.ItemType.LastMethod);
                    return captureItem;
                }
                else {
                    GlobalCaptureMethodItem captureMethodItem = new GlobalCaptureMethodItem(lastSession, isMusic);
                    return captureMethodItem;
                }
            }
            return null;
        }

        /// <summary>
        /// A site that an existing item accepts through checkAddSite is merged into that item
        /// instead of becoming a new button. Every item here is a GlobalCaptureItem, so the cast in
        /// addCaptureSite holds.
        /// </summary>
        public List<GlobalItem> getCaptureItems(List<SiteSessionInfo> sites, Boolean isMusic, GlobalCaptureItem.ItemType type) {
            List<GlobalItem> captureItems = new List<GlobalItem>();
            foreach (var site in sites) {
                if (!addCaptureSite(site, captureItems)) {
                    var captureItem =
                        new GlobalCaptureItem(site, isMusic, type);
                    captureItems.Add(captureItem);

                }
            }
            return captureItems;
        }

        /// <summary>
        /// Same merging as getCaptureItems, but sites not marked Popular are skipped entirely.
        /// </summary>
        public List<GlobalItem> GetPopularCaptureItems(List<SiteSessionInfo> sites, Boolean isMusic, GlobalCaptureItem.ItemType type) {
            List<GlobalItem> captureItems = new List<GlobalItem>();
            foreach (var site in sites) {
                if ((site.Popular) && !addCaptureSite(site, captureItems)) {
                    var captureItem =
                        new GlobalCaptureItem(site, isMusic, type);
                    captureItems.Add(captureItem);

                }
            }
            return captureItems;
        }
        /// <summary>
        /// Returns true at the first item that takes the site, so a site is merged into at most one
        /// item.
        /// </summary>
        private bool addCaptureSite(SiteSessionInfo site, List<GlobalItem> captureItems) {
            foreach (GlobalCaptureItem item in captureItems) {
                if (item.checkAddSite(site)) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null, which adds nothing, when there is no capture model or the capture feature
        /// is off. Audio and video each contribute at most one merged item. A Spotify audio item
        /// also brings a playlist import action right after it.
        /// </summary>
        private List<GlobalItem> getGlobalSearchCaptureItems() {
            if (captureDataModel == null || !TormeraInfo.Instance.HasDashboardCapture) return null;
            List<GlobalItem> items = new List<GlobalItem>();
            if (TormeraInfo.Instance.HasDashboardCaptureAudio) {
                List<SiteSessionInfo> sites = captureDataModel.AudioDataModel.getAllSites();
                GlobalCaptureItem item = getCaptureItem(sites, true);
                if (item != null) {
                    items.Add(item);
                    if (item.IsSpotify) items.Add(GlobalTabActionItem.createImportSpotifyPlaylistItem());
                }
            }
            if (TormeraInfo.Instance.HasDashboardCaptureVideo) {
                List<SiteSessionInfo> sites = captureDataModel.VideoDataModel.getAllSites();
                GlobalCaptureItem item = getCaptureItem(sites, false);
                if (item != null) items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// The first site whose GroupName contains the search text becomes an all-methods item.
        /// Later matches are offered to it through checkAddSite. Returns null when no site matches.
        /// </summary>
        private GlobalCaptureItem getCaptureItem(List<SiteSessionInfo> sites, Boolean isMusic) {
            GlobalCaptureItem firstItem = null;
            foreach (SiteSessionInfo site in sites) {
                if (!stringMatchesFilter(site.GroupName, dataModel.SearchText)) continue;
                if (firstItem == null) firstItem = new GlobalCaptureItem(site, isMusic, GlobalCaptureItem.ItemType.AllMethods);
                else firstItem.checkAddSite(site);
            }
            return firstItem;
        }

        /// <summary>
        /// Picks the item type by asking the radio, podcast and TV parsers in that order. Radio
        /// items are linked to the current display and playing data. A list item that none of them
        /// recognise gives null.
        /// </summary>
        private ListItemBase getDataItem(jData.ListItem listItem, string basePath, string resource) {
            ListItemBase newItem = null;
            if (AutoRipServerListParser.isRadioListItem(listItem)) {
                newItem = AutoRipServerListParser.JSONItemToRTListItem(listItem, false, false, resource, basePath);
                if (newItem != null) linkToRadioLivingItem(newItem);
            }
            else if (Podcast.PodcastBusinessLogic.isPodcastListItem(listItem)) {
                newItem = Podcast.PodcastBusinessLogic.createItem(listItem, basePath, resource);
            }
            else if (TVPrograms.TVProgramsBusinessLogic.isTVListItem(listItem)) {
                newItem = TVPrograms.TVProgramsBusinessLogic.createTVItem(listItem, basePath, resource);
            }
            return newItem;
        }

        /// <summary>
        /// Holds the broadcast items of the last non-null dashboard view, reused when a dashboard
        /// rebuild has no response.
        /// </summary>
        private List<ListItemBase> cachedDashboardDataItems = new List<ListItemBase>();
        /// <summary>
        /// A non-null dashboard view overwrites the cache used for offline dashboard rebuilds. A
        /// separator is added between a run of labels and the next item that is not a label.
        /// </summary>
        private List<ListItemBase> getDataItems(jData.broadcast.BrowseListView listView, bool isDashboard) {
            // Without a view, a dashboard rebuild gets the cached items and a search rebuild gets
            // null, which adds no block.
            if (listView == null) {
                if (isDashboard) return cachedDashboardDataItems;
                else return null;
            }
            if (isDashboard) cachedDashboardDataItems.Clear();
            List<ListItemBase> freshItems = new List<ListItemBase>();
            bool isPreviousLabel = false;
            foreach (jData.ListItem listItem in listView.data) {
                bool isCurrentLabel = (listItem is jData.broadcast.Label);
                ListItemBase newItem = getDataItem(listItem, basePath: listView.basePath, resource: listView.resource);
                if (newItem != null) {
                    // A label still updates isPreviousLabel when no item is created for it.
                    // Example: label, label, broadcast gives label, label, separator, broadcast,
                    // while broadcast, label gives no separator.
                    if (isPreviousLabel && !isCurrentLabel) freshItems.Add(new GlobalSeparatorItem());
                    freshItems.Add(newItem);
                }
                isPreviousLabel = isCurrentLabel;
            }
            if (isDashboard) cachedDashboardDataItems = new List<ListItemBase>(freshItems);
            return freshItems;
        }


        /// <summary>
        /// Server artists whose name equals one already listed, ignoring case, only attach their
        /// server info. Others are added until nrServerArtistsNeeded runs out, so a zero or
        /// negative count adds none but still enriches existing entries.
        /// </summary>
        private void fillServerArtists(List<GlobalArtistItem> artistItems, List<jData.media.Artist> artists, int nrServerArtistsNeeded) {
            if (artists != null) {
                foreach (jData.media.Artist artist in artists) {
                    GlobalArtistItem item = artistItems.FirstOrDefault(a => isSameArtist(a.Artist, artist.artist));
                    if (item != null) {
                        item.ServerInfo = artist;
                    }
                    else if (nrServerArtistsNeeded > 0) {
                        GlobalArtistItem artistItem = new GlobalArtistItem(artist, defaultSearchOrWishesTab);
                        artistItems.Add(artistItem);
                        nrServerArtistsNeeded--;
                    }
                }

            }
        }

        /// <summary>
        /// Holds the artists of the last non-null dashboard view, used when a rebuild has no
        /// response.
        /// </summary>
        private List<jData.media.Artist> cachedDashboardServerArtists = new List<jData.media.Artist>();
        /// <summary>
        /// Recently used local artists come first, then server artists fill the rest of the tile
        /// count. One tile is kept for the top artists item when that feature is on. Example: a
        /// count of 6 with top artists gives 5; 3 recent artists leave room for 2 server artists.
        /// </summary>
        private void getDashboardArtistItems(List<jData.media.Artist> serverArtists, List<ListItemBase> toList) {
            if (serverArtists != null) cachedDashboardServerArtists = new List<jData.media.Artist>(serverArtists); else serverArtists = cachedDashboardServerArtists;
            int nrArtistsNeeded = DataModel.TilesInfo.getArtistsCount(true);
            if (TormeraInfo.Instance.HasDashboardTopArtists) nrArtistsNeeded--;
            List<GlobalArtistItem> artistItems = new List<GlobalArtistItem>();
            foreach (string lastUsedArtist in TormeraConcept.lastUsedArtists) {
                if (artistItems.Count >= nrArtistsNeeded) break;
                GlobalArtistItem artistItem = new GlobalArtistItem(lastUsedArtist, defaultSearchOrWishesTab);
                artistItems.Add(artistItem);
            }
            int nrServerArtistsNeeded = nrArtistsNeeded - artistItems.Count();
            fillServerArtists(artistItems, serverArtists, nrServerArtistsNeeded);

            toList.AddRange(artistItems);

            if (TormeraInfo.Instance.HasDashboardTopArtists) {
                GlobalTopArtistsItem topArtistsItem = new GlobalTopArtistsItem(ManagedInterfaces.TormeraTabViews.SearchDashboardView, true);
                toList.Add(topArtistsItem);
            }

            // The separator is added even when no artist items were produced.
            addSeparator(toList);
        }


        /// <summary>
        /// Local artists matching the search are sorted by track count and always kept in full.
        /// Server artists only fill what is left of the tile count, and when local ones exceed it,
        /// server entries can only enrich matching local items.
        /// </summary>
        private List<GlobalArtistItem> getGlobalSearchArtistItems(List<jData.media.Artist> artists) {
            List<GlobalArtistItem> artistItems = new List<GlobalArtistItem>();
            List<ManagedInterfaces.MoArtistInfo> localArtists = MOP.MoTabHolder.MusicOrganizerManaged.getMusicArtistsInfo(dataModel.SearchText);
            localArtists.Sort(compareArtistsByTrackCount);
            foreach (ManagedInterfaces.MoArtistInfo localArtist in localArtists) {
                GlobalArtistItem artistItem = new GlobalArtistItem(localArtist, defaultSearchOrWishesTab);
                artistItems.Add(artistItem);
            }
            int nrServerArtistsNeeded = DataModel.TilesInfo.getArtistsCount(false) - localArtists.Count();
            fillServerArtists(artistItems, artists, nrServerArtistsNeeded);

            return artistItems;
        }

        /// <summary>
        /// Ordinal substring test that ignores case. Example: "Music Site" matches the filter
        /// "sic".
        /// </summary>
        public static bool stringMatchesFilter(string str, string filter) {
            return str.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        /// <summary>
        /// Culture-aware comparison that ignores case, used to merge local and server artists with
        /// the same name.
        /// </summary>
        public static bool isSameArtist(string artist1, string artist2) {
            return String.Compare(artist1, artist2, ignoreCase: true) == 0;
        }
        /// <summary>
        /// The arguments are swapped so that List.Sort orders by descending track count. Example:
        /// 10 tracks sorts before 3.
        /// </summary>
        public static int compareArtistsByTrackCount(ManagedInterfaces.MoArtistInfo ai1, ManagedInterfaces.MoArtistInfo ai2) {
            return ai2.TrackCount.CompareTo(ai1.TrackCount);
        }

        private List<GlobalTrackItem> getArtistTrackItems(jData.globalsearch.ListView listView) {
            List<GlobalTrackItem> items = new List<GlobalTrackItem>();
            foreach (jData.media.Track track in listView.tracks) {
                GlobalTrackItem item = new GlobalTrackItem(track, false, defaultSearchOrWishesTab);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Returns null, which adds no block, when the search feature is off. These tracks always
        /// open in the search dashboard tab instead of the default tab.
        /// </summary>
        private List<GlobalTrackItem> getAnyArtistTrackItems(jData.globalsearch.ListView listView) {
            if (!TormeraInfo.Instance.HasDashboardSearch) return null;
            List<GlobalTrackItem> items = new List<GlobalTrackItem>();
            foreach (jData.media.Track track in listView.tracksForAnyArtist) {
                GlobalTrackItem item = new GlobalTrackItem(track, true, ManagedInterfaces.TormeraTabViews.SearchDashboardView);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Each local track is linked to the currently displayed and the currently playing track
        /// data when their paths match, so the new items show that state immediately.
        /// </summary>
        private List<GlobalTrackItem> getOwnTrackItems() {
            GlobalTrackItemDisplayData selectedTabsDisplayItem = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem as GlobalTrackItemDisplayData;
            GlobalTrackItemDisplayData currentPlayingItem = GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem as GlobalTrackItemDisplayData;

            List<GlobalTrackItem> items = new List<GlobalTrackItem>();
            List<ManagedInterfaces.MoFileInfo> ownTracks = MOP.MoTabHolder.MusicOrganizerManaged.getTracks(dataModel.SearchText, true);
            foreach (ManagedInterfaces.MoFileInfo ownTrack in ownTracks) {
                GlobalTrackItem item = new GlobalTrackItem(ownTrack);
                linkToGlobalTrackItemDisplayData(selectedTabsDisplayItem, currentPlayingItem, item);
                items.Add(item);
            }
            return items;
        }

        private List<GlobalMaeCategory> getMaeCategoryItems() {

            List<GlobalMaeCategory> items = new List<GlobalMaeCategory>();
            var maeCats = MOP.MoTabHolder.MusicOrganizerManaged.getMaeCategoriesInfo(dataModel.SearchText);
            foreach (var maeCat in maeCats) {
                GlobalMaeCategory item = new GlobalMaeCategory(maeCat);
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Same as getOwnTrackItems, but reads the track list with the second argument set to
        /// false.
        /// </summary>
        private List<GlobalTrackItem> getMaeFileItems() {
            GlobalTrackItemDisplayData currentPlayingItem = GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem as GlobalTrackItemDisplayData;
            GlobalTrackItemDisplayData selectedTabsDisplayItem = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem as GlobalTrackItemDisplayData;

            List<GlobalTrackItem> items = new List<GlobalTrackItem>();
            var maeFiles = MOP.MoTabHolder.MusicOrganizerManaged.getTracks(dataModel.SearchText, false);
            foreach (var maeFile in maeFiles) {
                GlobalTrackItem item = new GlobalTrackItem(maeFile);
                linkToGlobalTrackItemDisplayData(selectedTabsDisplayItem, currentPlayingItem, item);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Holds the compilations of the last non-null dashboard view. Only dashboard calls read or
        /// write it; search calls use their argument as given.
        /// </summary>
        private List<jData.media.Compilation> cachedDashboardServerCompilations = new List<jData.media.Compilation>();
        private List<GlobalCompilationItem> getCompilationItems(List<jData.media.Compilation> serverCompilations, Boolean isDashboard) {
            if (isDashboard) {
                if (serverCompilations != null) cachedDashboardServerCompilations = new List<jData.media.Compilation>(serverCompilations); else serverCompilations = cachedDashboardServerCompilations;
            }
            List<GlobalCompilationItem> items = new List<GlobalCompilationItem>();
            foreach (jData.media.Compilation serverCompilation in serverCompilations) {
                GlobalCompilationItem item = new GlobalCompilationItem(serverCompilation, defaultSearchOrWishesTab);
                items.Add(item);
            }
            return items;
        }

        #endregion Data presentation

        #region Offline / internet reconnected

        protected bool isOffline() {
            return InternetStatus.Instance.NoInternetAvailable;
        }

        /// <summary>
        /// Method to be called by gui when internet is reconnected.
        /// </summary>
        public void onInternetReconnected() {
            search();
        }

        #endregion Offline / internet reconnected

        #region Playlist methods

        private PlayList playlist = null;

        /// <summary>
        /// Turns off automatic playback of the next item for the supplied playlist.
        /// </summary>
        public void setPlaylist(PlayList playlist) {
            this.playlist = playlist;
            playlist.HasAutoPlayNextFeature = false;
        }

        /// <summary>
        /// Only podcast GUI items from the view's selection are kept.
        /// </summary>
        public void setSelectedItems(IList selectedItems) {
            dataModel.SelectedItems.Clear();
            dataModel.SelectedItems.AddRange(selectedItems.OfType<PodcastGUIItemBase>());
            updateSelectionButtonsState();
        }

        public void updateSelectionButtonsState() {
        }

        #endregion Playlist methods

        #region LivingItemDisplayData

        /// <summary>
        /// For radio server items only: the current display data is attached when its broadcast UID
        /// matches, and the item is registered with the playing data when that one matches. A
        /// non-radio item is left alone.
        /// </summary>
        private void linkToRadioLivingItem(ListItemBase item) {
            if (item is RTListServerItem) {
                    RTListServerItem rtListItem = item as RTListServerItem;
                    Radio_LivingItemDisplayData currentDisplayItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentDisplayItem<Radio_LivingItemDisplayData>();
                    Radio_LivingItemDisplayData currentPlayingItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentPlayItem<Radio_LivingItemDisplayData>();
                    if (currentDisplayItem != null && currentDisplayItem.LivingItemBroadcastUID.Equals(rtListItem.getLivingItemBroadcastUID())) rtListItem.setLivingItemDisplayData(currentDisplayItem);
                    if (currentPlayingItem != null && currentPlayingItem.LivingItemBroadcastUID.Equals(rtListItem.getLivingItemBroadcastUID())) currentPlayingItem.setAttachedTabPlayingItem(rtListItem);
            }
        }

        /// <summary>
        /// Matches on OwnTrack.Path using exact, case-sensitive string equality.
        /// </summary>
        private static void linkToGlobalTrackItemDisplayData(
            GlobalTrackItemDisplayData displayItem, GlobalTrackItemDisplayData playItem, GlobalTrackItem item
        ) {
            if (item != null) {
                if (displayItem != null && item.OwnTrack.Path.Equals(displayItem.Path)) {
                    item.setLivingItemDisplayData(displayItem);
                }
                if (playItem != null && item.OwnTrack.Path.Equals(playItem.Path)) {
                    item.setPlayItemDisplayData(playItem);
                }
            }
        }

        /// <summary>
        /// Radio, podcast and TV display data go to their own helpers, which update the matching
        /// entries in this list. Track display data is accepted but changes nothing here.
        /// </summary>
        public void setItemDisplay(object o) {
            if (o is Radio_LivingItemDisplayData) {
                RTListDataContext.SetDisplayItem(o as Radio_LivingItemDisplayData, dataModel.Items);
            }
            else if (o is Podcast_LivingItemDisplayData) {
                Podcast.PodcastBusinessLogic.setItemDisplay(o as Podcast_LivingItemDisplayData, dataModel.Items);
            }
            else if (o is TVProgram_LivingItemDisplayData) {
                TVPrograms.TVProgramsBusinessLogic.setItemDisplay(o as TVProgram_LivingItemDisplayData, dataModel.Items);
            }
            else if (o is GlobalTrackItemDisplayData) {
            }
        }

        /// <summary>
        /// Only podcast and TV play data are forwarded. Track play data is accepted but changes
        /// nothing here.
        /// </summary>
        public void setItemPlay(object o) {
            if (o is Podcast_LivingItemDisplayData) {
                Podcast.PodcastBusinessLogic.setItemPlay(o as Podcast_LivingItemDisplayData, dataModel.Items);
            }
            else if (o is TVProgram_LivingItemDisplayData) {
                TVPrograms.TVProgramsBusinessLogic.setItemPlay(o as TVProgram_LivingItemDisplayData, dataModel.Items);
            }
            else if (o is GlobalTrackItemDisplayData) {
            }
        }

        #endregion LivingItemDisplayData

        #region Private data

        /// <summary>
        /// Guards the five fields below. They are read and written together to decide whether a
        /// response is applied, cached or deferred.
        /// </summary>
        protected object updateLock = new object();
        /// <summary>
        /// Set when a local refresh arrives during a rebuild. It is cleared by any server response
        /// or rebuild start, and replayed at the end of a rebuild only if nothing is cached.
        /// </summary>
        protected Boolean needsRefresh = false;
        protected Boolean isUpdating = false;

        /// <summary>
        /// The request last applied by updateData, which may be null. It decides the mode and is
        /// the source for local refreshes.
        /// </summary>
        protected DashboardAPI currentApiRequest = null;
        /// <summary>
        /// The newest server response that arrived during a rebuild and has not yet been applied.
        /// </summary>
        protected DashboardAPI cachedApiRequest = null;

        /// <summary>
        /// The revision of the list currently shown, or -1 when none is known.
        /// </summary>
        protected int revision = -1;

        private ManagedInterfaces.TormeraTabViews defaultSearchOrWishesTab = ManagedInterfaces.TormeraTabViews.FreeMusicView;

        #endregion Private data
    }
}
