/*
 * Drives a radio station browser and recorder. Navigation requests go out through navigationAPI,
 * and their results come back through OnNewApiNavigateDone into LoadServerResponse. That method
 * checks resource revisions, applies queued replace events and loads either a single-station view
 * or a list view into _rtDataModel. Recording and playback commands pass a feature check and are
 * then handed to RipManager. Ripper callbacks can arrive on other threads: many are posted to the
 * UI dispatcher, while start and stop notices go into lock-guarded lists that a 50 ms timer and
 * OnExit drain. Server push events are routed by TormeraMessageEventsHandler.
 */
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using AutoRip;
using Dashboard;
using Dialog_API;
using DragDropManager;
using fastJSON;
using GlobalPlayer;
using jData.broadcaststream.radio;
using jData.events;
using jData.events.List;
using log4net;
using ManagedConfig;
using ManagedInterfaces;
using PostProcessing;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;
using Search;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Wishlist;

namespace IxroVex.AutoRipContext
{
    [Guid("47DC5514-702F-42ED-8FCF-FC8B5D4E29C8")]
    public partial class RTBusinessLogic : ItemPlayerBase, IRadioBussinessLogic, SolneTor.ItemDisplaySetterInterface
    {
        // this is used also from VisibilityManagerHelper
        // don't forget to update collections there if you change the values here
        private static int CUT_THRESHOLD = 60;

        #region // Members

        private IFeaturesValidator _featuresValidator;
        private RT_Navigation navigationAPI = null;
        private ServerRequestResurceRevisionHelper _serverRequestResurceRevisionHelper = null;
        /// <summary>
        /// Guards _stoppedServers. Ripper threads append to that list in OnRipperStopped, and
        /// processedStoppedEvents_Tick and OnExit drain it.
        /// </summary>
        private readonly object _stoppedServersSynckLock = new object();
        /// <summary>
        /// Guards _startedServers. OnRipperStarted fills that list, and it is emptied as stop
        /// notices are processed.
        /// </summary>
        private readonly object _startedServersSynckLock = new object();
        /// <summary>
        /// Guards _connectedServers. ReportRecordState writes that dictionary, and
        /// NotifyTormeraServerOnRecordingItems reads a snapshot of it.
        /// </summary>
        private readonly object _connectedServersSynckLock = new object();
        /// <summary>
        /// Pending stop notices, each a stream UID paired with its stop code. The list accepts
        /// duplicates, so a UID can appear twice if it is reported stopped twice before the next
        /// tick.
        /// </summary>
        private List<KeyValuePair<string, int>> _stoppedServers = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// UIDs of rippers that reported a start and have not yet had a stop processed. OnExit
        /// keeps waiting until this list is empty.
        /// </summary>
        private List<string> _startedServers = new List<string>();
        /// <summary>
        /// Current recording type for each connected stream UID. A second start for the same UID
        /// overwrites its type instead of adding an entry.
        /// </summary>
        private Dictionary<string, eRecordRipType> _connectedServers = new Dictionary<string, eRecordRipType>();
        private ManualResetEvent _eventWaitExit = new ManualResetEvent(true);
        private IAutoRipConfig _autoCfg = null;
        private ICommonConfig _cmnCfg = null;
        private ITormeraKernel _tormeraKernel = null;
        private RTDataModel _rtDataModel = null;
        private RadioFavoritesBusinessLogic _rtFavBusinessLogic = null;
        private AutoRipServerListParser _dataParser = null;
        /// <summary>
        /// Toggled by pauseOrResumePlaying and reset to false whenever playback is started or
        /// stopped through StartRTItemPlay or StopRTItemPlay.
        /// </summary>
        private bool _pauseListening = false;
        private RTRecordingTimerBusinessLogic _recordingTimerBusinessLogic = null;
        private FailedServerManager _failedServerManager = null;
        private RipperManager _ripManager = null;
        private IManagedRadioBussinessLogic _managedBusinessLogic = null;
        private RippingLimitBusinessLogic _limitBusinessLogic = null;
        /// <summary>
        /// Fires hourly once the constructor starts it, and uploads cut statistics through
        /// ManagedRadioBussinessLogic.
        /// </summary>
        private DispatcherTimer _uploadCutInfoTimer = null;
        /// <summary>
        /// Runs only while stop notices are pending. OnRipperStopped starts it, and its own tick
        /// stops it after draining the queue.
        /// </summary>
        private DispatcherTimer _processedStoppedEvenst = null;
        /// <summary>
        /// Ticks every second to refresh stream ages in the current view and in the external server
        /// items.
        /// </summary>
        private DispatcherTimer _updateAgeTimer = null;
        private QueryBuilder _queryBuilder = null;
        private RadioStationsRestrictionsDataModel _radioStationsRestrictionsDataModel = null;
        private JobLimitBusinessLogicCSS _jobLimitBs = null;
        private LeftSideRestrictions _leftSideRestrictions = null;
        private MessageEventDelegate _messageEventDelegate = null;
        private BroadcastAPINotificationThread _broadcastNotificationThread = null;
        private IPostProcessing _ppq = null;
        private SongHistoryHelper _songHistory = null;
        private MediaItemIDHelper _mediaItemIDHelper = null;
        /// <summary>
        /// Callback that CanExitTormera consults when scheduled recording jobs exist. While it is
        /// null, exit is always allowed.
        /// </summary>
        private Func<bool> scheduledTimersAllowTormeraToExit = null;
        /// <summary>
        /// Replace events whose revision is newer than the revision already loaded for their
        /// resource. They are kept until a response carrying that revision is loaded, and are then
        /// applied and removed.
        /// </summary>
        private List<ReplaceItems> _replaceItemsQueue = new List<ReplaceItems>();
        /// <summary>
        /// Streams that connected successfully, kept so that OnTormeraSessionChanged can report
        /// them again. Entries are removed when a connection ends or fails.
        /// </summary>
        private List<ConnectionSucceededInfo> _connectionSucceededInfo = new List<ConnectionSucceededInfo>();

        #endregion

        #region // Populate methods

        /// <summary>
        /// Swaps items in a response list for queued replacements of the same revision and
        /// resource, keeping each item at its position. Matching is by ItemID against RTListItem
        /// entries only, so a replacement whose ID is not in the list is dropped. When several
        /// replacements share an ID they are applied in queue order, so the last one wins. Example:
        /// list [A, B, C] with a queued B' becomes [A, B', C].
        /// </summary>
        private void ApplyStoredReplaceItemsForCurrentView(List<object> list, int revision, String livingObject)
        {
            List<RTListItem> changeList = GetListForStoredReplaceItems(revision, livingObject);

            Logger.qaRadioLog.DebugFormat("ApplyStoredReplaceItemsForCurrentView: revsion={0}, livingObject={1}, changeList count={2}", revision, livingObject, changeList.Count);

            //we can have more than one replace for each obect
            changeList.ForEach(newItm =>
            {
                RTListItem oldItem = list.OfType<RTListItem>().FirstOrDefault(itm => itm.ItemID == newItm.ItemID);

                if (oldItem != null)
                {
                    Logger.qaRadioLog.DebugFormat("ItemToBeChanged \r\n\t" + oldItem.ToString());
                    Logger.qaRadioLog.DebugFormat("NewItem \r\n\t" + newItm.ToString());

                    // IndexOf searches for the object found just above by ItemID. The -1 check
                    // keeps RemoveAt and Insert from running with an index that is not in the
                    // list.
                    int index = list.IndexOf(oldItem);

                    if (index != -1)
                    {
                        list.RemoveAt(index);
                        list.Insert(index, newItm);
                    }
                }
            });

            // The count logged here is taken after GetListForStoredReplaceItems has already
            // removed the entries for this revision and resource, so it shows only what is still
            // waiting.
            Logger.qaRadioLog.DebugFormat("replaceItemsQueue after replace:{0}", _replaceItemsQueue.Count);
        }

        /// <summary>
        /// Takes the queued replace items for one resource and revision out of _replaceItemsQueue
        /// and converts them to list items. Entries for that resource with an older revision are
        /// discarded first, and matching entries are removed after conversion, so a second call
        /// with the same arguments returns an empty list. Entries for other resources or newer
        /// revisions stay queued. Example: queue radio r3, radio r5, radio r6; a call for radio r5
        /// drops r3, returns r5's items and leaves r6.
        /// </summary>
        private List<RTListItem> GetListForStoredReplaceItems(int currentReviosn, string resource)
        {
            List<RTListItem> changeList = new List<RTListItem>();

            //remove old elements
            _replaceItemsQueue.RemoveAll(rplItm => rplItm.revision < currentReviosn && rplItm.resource == resource);

            _replaceItemsQueue.ForEach(rplItm =>
            {
                if (currentReviosn == rplItm.revision && rplItm.resource == resource)
                {
                    changeList.AddRange(ReplaceItemsDataToRTListServerItemList(rplItm));
                }
            });

            //after we used them we can delete this elements
            _replaceItemsQueue.RemoveAll(rplItm => rplItm.revision == currentReviosn && rplItm.resource == resource);

            return changeList;
        }


        /// <summary>
        /// Converts every StreamListItem in a replace event's data into an RTListServerItem tagged
        /// with the event's resource name. Objects of other types in data are skipped. The result
        /// is always a list of RTListServerItem, which LoadServerResponse relies on when it takes a
        /// station detail from it.
        /// </summary>
        public static List<RTListItem> ReplaceItemsDataToRTListServerItemList(ReplaceItems replaceItems)
        {
           List <RTListItem> changeList= new List<RTListItem>();

            foreach (var itm in replaceItems.data.OfType<jData.broadcast.radio.StreamListItem>())
            {
                //have valid stream, but no currently playing => json had invalid age
                //(this is why we'll use some default value = 1 sec)
                if (itm.stream != null && itm.currentlyPlaying != null)
                {
                    // Written as not-greater-than-zero, so both 0 and negative ages are set to 1
                    // before the item is built. Example: age -4 becomes 1, and age 12 stays 12.
                    if (!(itm.currentlyPlaying.age > 0))
                        itm.currentlyPlaying.age = 1;
                }

                RTListServerItem changedItem = new RTListServerItem(itm);
                changedItem.ResourceName = replaceItems.resource;

                changeList.Add(changedItem);
            }

            return changeList;
        }

        #endregion

        #region // Constructor & destructor

        /// <summary>
        /// Builds the helper objects in dependency order. Config comes first, then the data model
        /// and restrictions that QueryBuilder needs, and RipManager comes before
        /// RippingLimitBusinessLogic, which takes it. The constructor also registers this instance
        /// in static hooks, starts the hourly and one-second timers, subscribes to push messages on
        /// six channels and to session changes, and adds CanExitTormera to the exit checks. The
        /// stop-processing timer is created but not started here; OnRipperStopped starts it.
        /// </summary>
        public RTBusinessLogic(ITormeraInterfaces tormeraInterfaces)
        {
            using (new ScopedTraceNET("RTBusinessLogic ctor"))
            {            
                CriticalOperationState = false;             

                _autoCfg = RSConfigWrapper.Instance.getAutoRipConfig();
                _cmnCfg = RSConfigWrapper.Instance.getCommonConfig();

                _tormeraKernel = tormeraInterfaces.getTormeraKernel();
                _featuresValidator = tormeraInterfaces.getFeaturesValidator();

                _ppq = tormeraInterfaces.getPostProcessing();

                _songHistory = new SongHistoryHelper(new Action<HistoryTrack>(UpdateHistorySongList));

                _rtDataModel = new RTDataModel(_autoCfg, _songHistory);
                _dataParser = new AutoRipServerListParser();

                _radioStationsRestrictionsDataModel = new RadioStationsRestrictionsDataModel(AutoRipCfg.getRadioStationsRestrictionsCfg());

                _leftSideRestrictions = new LeftSideRestrictions(AutoRipCfg.getRadioLeftSideRestrictionCfg());

                // These are static QueryBuilder settings, so they apply to every QueryBuilder,
                // including the temporary one UpdateAvailableStations creates.
                QueryBuilder.CountryCode = ManagedConfig.CommonConfig.Instance.CountryCodeFromServer;
                QueryBuilder.Latitude = ManagedConfig.CommonConfig.Instance.LatitudeFromServer;
                QueryBuilder.Longitude = ManagedConfig.CommonConfig.Instance.LongitudeFromServer;
                // The sort type is stored in config as an int and cast to the enum here.
                // ChangeStationsSorting writes it back the same way.
                QueryBuilder.SortType = (eStationsSortType)this._autoCfg.getSortType();

                _ripManager = new RipperManager(this, _rtDataModel, tormeraInterfaces);
                _rtFavBusinessLogic = new RadioFavoritesBusinessLogic(this);
                _failedServerManager = new FailedServerManager();
                RTListServerItem.IsDebugShowRipCutSDK = _autoCfg.getDebugShowRipCutSDK();
                // Takes _ripManager, so it has to be created after RipManager. _queryBuilder below
                // in turn needs its LimitationDataModel_AutoRip.
                _limitBusinessLogic = new RippingLimitBusinessLogic(_featuresValidator, _autoCfg, _ripManager);
                _broadcastNotificationThread = new BroadcastAPINotificationThread();
                _queryBuilder = new QueryBuilder(_radioStationsRestrictionsDataModel, _leftSideRestrictions,
                                                 _limitBusinessLogic.LimitationDataModel_AutoRip, _rtDataModel.RipDataContext.TilesInfo);

                _serverRequestResurceRevisionHelper = new ServerRequestResurceRevisionHelper(true);

                // Live radio has no seekable position, which matches seekTo returning false.
                playerDataModel.IsPositionSliderVisible = false;

                GlobalPlayer.PlayList.AutoRipPlayerInstance = this;
                MOP.RadioStationsManager.RadioBusinessLogic = this;

                _processedStoppedEvenst = new DispatcherTimer();
                // 50 ms period; each tick drains every pending stop notice at once.
                _processedStoppedEvenst.Interval = new TimeSpan(0, 0, 0, 0, 50);
                _processedStoppedEvenst.Tick += new EventHandler(processedStoppedEvents_Tick);

                _uploadCutInfoTimer = new DispatcherTimer();
                // One hour, for the statistics upload.
                _uploadCutInfoTimer.Interval = new TimeSpan(1, 0, 0);
                _uploadCutInfoTimer.Tick += new EventHandler(uploadCutInfoTimer_Tick);
                _uploadCutInfoTimer.Start();

                _updateAgeTimer = new DispatcherTimer();
                _updateAgeTimer.Interval = TimeSpan.FromSeconds(1);
                _updateAgeTimer.Tick += new EventHandler(updateStreamAgeTimer_Tick);
                _updateAgeTimer.Start();

                // One delegate instance is shared by all six registrations, and every message
                // arriving on them goes through TormeraMessageEventsHandler.
                _messageEventDelegate = new MessageEventDelegate(TormeraMessageEventsHandler);
                TormeraEventsFacade.Instance.AddMessageListener("broadcast", "radio", _messageEventDelegate);
                TormeraEventsFacade.Instance.AddMessageListener("broadcast", "suggestion", _messageEventDelegate);
                TormeraEventsFacade.Instance.AddMessageListener("broadcast", "showsAndPodcats", _messageEventDelegate);
                TormeraEventsFacade.Instance.AddMessageListener("broadcast", "artist", _messageEventDelegate);
                TormeraEventsFacade.Instance.AddMessageListener("broadcast", "songHistory", _messageEventDelegate);
                TormeraEventsFacade.Instance.AddMessageListener("broadcaststream", null, _messageEventDelegate);

                _recordingTimerBusinessLogic = new RTRecordingTimerBusinessLogic(_autoCfg, this);

                // Navigation results are delivered to OnNewApiNavigateDone. The navigation object
                // also owns SearchQuery and reads revisions through the shared helper.
                navigationAPI = new RT_Navigation(_queryBuilder, _serverRequestResurceRevisionHelper, OnNewApiNavigateDone);

                TormeraSessions.TormeraSession.Instance.TormeraSessionChanged += OnTormeraSessionChanged;

                //job limit business logic
                _jobLimitBs = new JobLimitBusinessLogicCSS(_rtDataModel.JobLimitDataModel);

                // Reads the limitation model through the LimitationBusinessLogic property, which
                // returns the _limitBusinessLogic created above.
                MassRippingDlgDataModel = new MassRippingDataModel(_rtDataModel, LimitationBusinessLogic.LimitationDataModel_AutoRip);

                IsBackEnabled = false;

                // From here on, CanExitTormera is asked before the application exits and can veto
                // it while scheduled recording jobs exist.
                TormeraKernelBase.addActionThatCanPreventTormeraExit(this.CanExitTormera);

                _mediaItemIDHelper = new MediaItemIDHelper();
            }
        }

        #endregion

        public MassRippingDataModel MassRippingDlgDataModel
        {
            get; set;
        }

        public MediaItemIDHelper MediaItemIDHelper
        {
            get { return _mediaItemIDHelper;  }
        }


        public virtual event showSoftStopMessageDelegate showSoftStopFinnishMessageEvent;
        public virtual event showRecordingJobFailedMessage_Delegate showRecordingJobFailedMessageEvent;
      
        /// <summary>
        /// Stores the callback that CanExitTormera uses. Passing null brings back the default of
        /// always allowing exit.
        /// </summary>
        public void SetHandlerForShowingInfoThatTimersAreRunning(
            Func<bool> scheduledTimersAllowTormeraToExit)
        {
            this.scheduledTimersAllowTormeraToExit = scheduledTimersAllowTormeraToExit;
        }

        #region // Dependencies

        public bool CriticalOperationState
        {
            get; set;
        }

        public RadioStationsRestrictionsDataModel RadioStationsRestrictions
        {
            get { return _radioStationsRestrictionsDataModel; }
        }

        public QueryBuilder QBuilder
        {
            get { return _queryBuilder; }
        }

        public IFeaturesValidator FeaturesValidator
        {
            get { return _featuresValidator; }
        }

        public IAutoRipConfig AutoRipCfg
        {
            get { return _autoCfg; }
        }
        public IRadioDataModel DataModel
        {
            get { return _rtDataModel; }
        }

        public RadioFavoritesBusinessLogic RadioFavBsLogic
        {
            get { return _rtFavBusinessLogic; }
        }

        public RippingLimitBusinessLogic LimitationBusinessLogic
        {
            get { return _limitBusinessLogic; }
        }
        public FailedServerManager FailedSrvManager
        {
            get { return _failedServerManager; }
        }
        public RipperManager RipManager
        {
            get { return _ripManager; }
        }

        public IManagedRadioBussinessLogic ManagedRadioBussinessLogic
        {
            get { return _managedBusinessLogic; }
            set { _managedBusinessLogic = value; }
        }
        public RTRecordingTimerBusinessLogic RecordingTimerBusinessLogic
        {
            get { return _recordingTimerBusinessLogic; }
        }

        public LeftSideRestrictions LeftSideRestrictions
        {
            get { return _leftSideRestrictions; }
        }

        //Radio favorites
        public static string DefaultFavoriteListName { get; set; }

        #endregion

        #region // Archive implementation -> use refactored methods

        public string LastSingleViewUID
        {
            get; set;
        }

        public bool IsBackEnabled
        {
            get; set;
        }

        public bool IsDeleteFavListEnabled
        {
            get; set;
        }

        public string CurrentFavLisName
        {
            get; set;
        }

        public string ActiveFavListName
        {
            get; set;
        }

        public string MassRecordingUrl
        {
            get; set;
        }

        public bool? IsCurrentViewPinned
        {
            get; set;
        }

        public string SearchQuery
        {
            // Backed by navigationAPI, so LoadServerResponse writing this value and later search
            // navigations share one stored query.
            get { return navigationAPI.SearchQuery; }
            set { navigationAPI.SearchQuery = value; }
        }

        public string RecordingNavigationURL
        {
            get; set;
        }

        public eRadioViewNavigationType CurrentRadioNavigationType
        {
            get; set;
        }

        public Dictionary<String, List<String>> AllowedDropTarget
        {
            get;
            set;
        }


        public JobLimit.IJobLimitBussinessLogic JobLimitBusinessLogic
        {
            get { return _jobLimitBs; }
        }

        #region // Timer methods
        /// <summary>
        /// Hourly upload of cut statistics. It relies on ManagedRadioBussinessLogic having been
        /// assigned through its setter, because the constructor does not set it.
        /// </summary>
        private void uploadCutInfoTimer_Tick(object sender, EventArgs e)
        {
            ManagedRadioBussinessLogic.UploadCutStatistics();
        }

        /// <summary>
        /// Every second, ages are updated both for the current view and for server items held
        /// outside it.
        /// </summary>
        private void updateStreamAgeTimer_Tick(object sender, EventArgs e)
        {
            _rtDataModel.RipDataContext.UpdateStreamAgeForCurrentView();
            _rtDataModel.UpdateStreamAgeForExternalServerItems();
        }
        #endregion

        /// <summary>
        /// Tells the server that a station was played. It sends the browsing filter parameters plus
        /// new_state=play, and is called only after a play start succeeds.
        /// </summary>
        public void AddStationToLRU(RTStreamItem itm)
        {
            // All three flags are false, as in the browsing count query in
            // UpdateAvailableStations.
            NameValueCollection cParams = QBuilder.GetFilterParams(false, false, false,"radio");
            cParams.Add("new_state", "play");
            //------------
            BroadcastAPI api = BroadcastAPI.AddStationLRU(itm.StreamUID, cParams);
            api.Request();
        }

        #endregion

        #region // IRadioBussinessLogic implementation

        public void OpenPlsOrM3UFile(string filePath)
        {
            ManagedRadioBussinessLogic.OpenAddManuallyStationMFCDialog(filePath);
        }

        public void SetSearchString(string searchString)
        {
             _rtDataModel.RipDataContext.SearchText= searchString;
        }

        /// <summary>
        /// Builds the parameters for a manually entered station. Only the name is escaped for JSON,
        /// and the stream type is sent as its integer value.
        /// </summary>
        public void AddManualFavoriteStation(ManualAddedStation mn)
        {
            Dictionary<string, Object> cParams = new Dictionary<string, Object>();
            cParams.Add("country", mn.CountryCode);
            cParams.Add("name", JsonSerializerUtil.EscapeString(mn.Name));
            cParams.Add("url", mn.MirrorUrl);
            cParams.Add("bitrate", mn.Bitrate);
            cParams.Add("streamType", (int)mn.StreamType);
            _rtFavBusinessLogic.AddManualStation(cParams);
        }

        /// <summary>
        /// Translates the drop into source and target indexes and looks both items up in their
        /// sub-resources. It then asks the favorites logic to add the dragged station at the
        /// target, using both ItemIDs. Nothing happens if either lookup returns null.
        /// </summary>
        public void AddToFavListByDragAndDrop(DropInfo dropInfo)
        {
            int sourceItemIndex = -1;
            int targetItemIndex = -1;

            DropInfo.defaultTranslateDragAndDropItems(dropInfo, ref sourceItemIndex,
                ref targetItemIndex);

            RTListItem dragItem = _rtDataModel.GetItemFromSubResource(sourceItemIndex, dropInfo.DragInfo.Subresource);
            RTListItem targetItem = _rtDataModel.GetItemFromSubResource(targetItemIndex, dropInfo.Subresource);

            if (dragItem != null && targetItem != null)
            {
                _rtFavBusinessLogic.AddStationByDragAndDrop(dragItem.ItemID, targetItem.ItemID, dropInfo.DragInfo.Subresource, dropInfo.Subresource);
            }
        }

        /// <summary>
        /// Reorders a favorite by ItemID using the indexes of both rows in TheList. insertBefore is
        /// true when the item moves upward. Example: moving from 5 to 2 gives insertBefore true,
        /// and moving from 2 to 5 gives false.
        /// </summary>
        public void MoveFavoriteStation(int index, int newIndex)
        {
            RTListItem item = _rtDataModel.RipDataContext.TheList[index];
            RTListItem newItem = _rtDataModel.RipDataContext.TheList[newIndex];

            if (item == null || newItem == null)
            {
                return;
            }

            bool insertBefore = newIndex < index ? true : false;

            _rtFavBusinessLogic.MoveStation(item.ItemID, newItem.ItemID, insertBefore);
        }
        
        public void ListSelectionChanged()
        {
            _rtDataModel.ListSelectionChanged(CurrentFavLisName,CurrentRadioNavigationType);
        }

        /// <summary>
        /// Starts manual recording for each item after the feature check. For non-continuous
        /// starts, any item with cut quality below CUT_THRESHOLD can bring up the warning dialog.
        /// Cancel starts nothing, Continue switches every item to continuous mode, and any other
        /// answer keeps the requested mode. Continuous starts reset each item's ContinuousAge to 0
        /// before RipManager starts it.
        /// </summary>
        public void StartRTListItemRipping(List<RTListServerItem> listItems, bool continous)
        {
            // Check feature availability
            if (!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.RIP_PMP_RADIO, true)) //if feature not allowed
                return;    // no rip

            if (!continous && CheckCutWarning(listItems))
            {
                eCutWarningReturnType type = ManagedRadioBussinessLogic.ShowCutWarningDlg();
                if (type == eCutWarningReturnType.eCancel)
                {
                    return;
                }
                else if (type == eCutWarningReturnType.eContinue)
                {
                    continous = true;
                }
            }
            foreach (RTListServerItem itm in listItems)
            {
                if (continous) itm.ContinuousAge = 0;//reset age

                RipManager.StartItemManual(itm.StreamItem, continous);
            }
        }

        /// <summary>
        /// A refused feature marks the job as failed instead of starting it, so the job list shows
        /// why nothing was recorded.
        /// </summary>
        public void StartRecTimerJob(RecordingTimerJob recJob)
        {
            // Check feature availability
            if (!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.RIP_PMP_RADIO, true)) //if feature not allowed
            {
                recJob.RecordingStatus = eRecordingTimerStatus.failed;
                return;    // no rip
            }

            RipManager.StartRecTimerItem(recJob);
        }

        public void StopRecTimerJob(RecordingTimerJob recJob)
        {
            RipManager.StopDownloading(recJob.StreamUID, RipperManager.eKillItemCode.user_request);
        }

        /// <summary>
        /// Wraps the feature check used before mass ripping. It returns false when the feature is
        /// refused.
        /// </summary>
        private bool CheckStartAutomatic()
        {
            // Check feature availability
            if (!_featuresValidator.isFeatureAllowed
                (EnumTormeraFeatures.RIP_PMP_RADIO, true)) //if feature not

                return false;    // no rip

            return true;
        }

        /// <summary>
        /// Requests the mass-ripping station list from MassRecordingUrl with the filter parameters
        /// and returns the stream items, minus those that report themselves invalid. If the
        /// response does not parse into a RadioViewServerResponse with data, the result is an empty
        /// list. As a side effect, the response genre is stored in _rtDataModel.RippingGenre. The
        /// response is taken from Request's return value.
        /// </summary>
        public List<RTStreamItem> GetMassRippingSource(bool isMassRippingGenreFilterActive)
        {
          List<RTListServerItem> recordedStreamList = null;
         
            NameValueCollection queryParams = _queryBuilder.GetFilterParams(true, true, isMassRippingGenreFilterActive,"radio");

            BroadcastAPI api = RadioAPI.MassRipping(MassRecordingUrl, queryParams);
            object response = api.Request();
            RadioViewServerResponse serverData = _dataParser.ParseNewApiResponse(response) as RadioViewServerResponse;
            if (serverData != null && serverData.Data != null)
            {
                recordedStreamList = serverData.Data.OfType<RTListServerItem>().ToList();
                _rtDataModel.RippingGenre = serverData.Genre;
            }

            if (recordedStreamList == null)
                return new List<RTStreamItem>();

            // at this point we have all the stations from "walk through list" (unordered)
            // now it is time to order them by station age; after that replace them in the original list

            List<RTStreamItem> toBeProcessed = recordedStreamList.Select(a => a.StreamItem).ToList();
            toBeProcessed.RemoveAll(x => x.IsInvalidServerItem());

            return toBeProcessed;
        }

        /// <summary>
        /// Starts mass ripping. After the feature check, it installs the genre filter from the data
        /// model with its active flag taken from the dialog model, then fetches the source list and
        /// hands it to RipManager. It navigates to RecordingNavigationURL if one was received, and
        /// marks the job section active. Returns false only when the feature is refused.
        /// </summary>
        public bool StartAutomatic()
        {
            if (!CheckStartAutomatic())
                return false;


            bool isMassRippingGenreFilterActive = false;
            // The filter is replaced on each start and set back to null by
            // UpdateUIHelperOnStopAutomatic.
            _rtDataModel.GenreTrackFilter = _rtDataModel.GetMassRipping_GenreTrackFilter();
            if (_rtDataModel.GenreTrackFilter != null)
            {
                _rtDataModel.GenreTrackFilter.IsActive = MassRippingDlgDataModel.IsGenreFilterActive;
                isMassRippingGenreFilterActive = _rtDataModel.GenreTrackFilter.IsActive;
            }

            RipManager.StartAutomatic(GetMassRippingSource(isMassRippingGenreFilterActive));

            if (!string.IsNullOrEmpty(RecordingNavigationURL))
            {
                string basePath = _serverRequestResurceRevisionHelper.GetBasePath("radio");
                // Uses the URL received in the last full LoadServerResponse, under the radio base
                // path.
                navigationAPI.navigateTo(RecordingNavigationURL, basePath,false,"radio");
            }

            _rtDataModel.JobLimitDataModel.IsMassRippingActive = true;
            _rtDataModel.JobLimitDataModel.UpdateJobSectionStatus();

            return true;
        }

        public void StopAutomatic()
        {
            RipManager.StopAutomatic();
        }

        public void StopManual()
        {
            RipManager.StopManual();
        }

        public void StopAllRipping()
        {
            RipManager.StopAll();
        }

        public void StopAll()
        {
            StopAllRipping();
        }

        /// <summary>
        /// Only items that are downloading and are server items are stopped. Each one is added to
        /// the failed-server list before its stop request, with user_request as the kill code.
        /// </summary>
        public void UserStopRTItemRipping(List<RTListItem> listItem)
        {
            foreach (RTListItem itm in listItem)
            {
                if (itm.IsDownloading)
                {
                    if (itm is RTListServerItem)
                    {
                        RTListServerItem serverItm = itm as RTListServerItem;
                        // add server informations to the failed list (4h)
                        FailedSrvManager.AddFailedServer(serverItm.StreamItem.StreamUID);

                        RipManager.StopDownloading(serverItm.StreamItem.StreamUID, RipperManager.eKillItemCode.user_request);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the pause flag and then starts playback. Only a successful start is reported to
        /// the server through AddStationToLRU. A null item returns false without calling
        /// RipManager.
        /// </summary>
        public bool StartRTItemPlay(RTStreamItem item)
        {
            _pauseListening = false;
            if (item != null && RipManager.StartPlay(item))
            {
                AddStationToLRU(item);
                return true;
            }
            return false;
        }

        public void StopRTItemPlay()
        {
            _pauseListening = false;
            RipManager.StopPlay();
        }

        public void ShowSoftStopFinnishMessage(bool bForceStop)
        {
            showSoftStopFinnishMessageEvent(bForceStop);
        }

        public void AddFailedServer(string streamUid)
        {
            FailedSrvManager.AddFailedServer(streamUid);
        }
        #endregion

        #region // IRipManagerWrapper interface implementation

        public bool IsStartStopBtn_Start()
        {
            return (_rtDataModel.RippingButtonState == EnumRippingButtonState.Start);
        }

        /// <summary>
        /// Does nothing while the button is in its Start state. Otherwise, if automatic servers are
        /// running, the dialog chooses between a hard stop, a soft stop and cancelling a soft stop,
        /// and any other dialog result does nothing. If none are running, automatic ripping is
        /// stopped directly.
        /// </summary>
        public void OnStopRippingButton()
        {
            EnumRippingButtonState state = _rtDataModel.RippingButtonState;
            switch (state)
            {
                case EnumRippingButtonState.Start:
                break;
                default:
                    {
                        int count = RipManager.AutomaticRunningServers;
                        if (count > 0)
                        {
                            eStopAutomaticDialogReturnCode retCode = ManagedRadioBussinessLogic.ShowStopAllDialog(count);
                            if (retCode == eStopAutomaticDialogReturnCode.eHardStop)
                            {
                                RipManager.StopAutomatic();
                            }
                            else if (retCode == eStopAutomaticDialogReturnCode.eSoftStop)
                            {
                                RipManager.Start_SoftStop();
                            }
                            else if (retCode == eStopAutomaticDialogReturnCode.eCancel_SoftStop)
                            {
                                RipManager.Stop_SoftStop();
                            }
                        }
                        else
                        {
                            RipManager.StopAutomatic();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// True means the cut warning dialog must be shown; never with "don't bother" set.
        /// Continue in the dialog then forces continuous mode.
        /// </summary>
        private bool CheckCutWarning(List<RTListServerItem> serverList)
        {
            bool dontBotherCutQualityWarning= _autoCfg.getDontBotherQualityWarning();
            if (!dontBotherCutQualityWarning)
            {
                bool limitCheckOK = IsLimitThresholdOk(serverList);
                if (!limitCheckOK)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns false as soon as one item's cut quality is below CUT_THRESHOLD (60), and true
        /// for an empty list. Example: qualities 80 and 59 give false, and 80 and 60 give true.
        /// </summary>
        bool IsLimitThresholdOk(List<RTListServerItem> serverList)
        {
            foreach (RTListServerItem itm in serverList)
            {
                if (itm.StreamItem.CutQuality < CUT_THRESHOLD)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// _managedBusinessLogic must be assigned before playback callbacks arrive.
        /// </summary>
        public void OnPlayStarted(string streamUID)
        {
            _managedBusinessLogic.OnPlayStarted(streamUID);
            playerDataModel.setPlayingState(PlayingStateType.Playing);
        }

        /// <summary>
        /// The player goes back to Idle only when the managed logic's OnPlayStopped returns true
        /// for this stream.
        /// </summary>
        public void OnPlayStopped(string streamUID)
        {
            if (_managedBusinessLogic.OnPlayStopped(streamUID))
            {
                playerDataModel.setPlayingState(PlayingStateType.Idle);
            }
        }

       void OnLicenseChanged_OnUIThread()
       {
                LimitationBusinessLogic.LimitationDataModel_AutoRip.Update();
                LimitationBusinessLogic.LimitationDataModel_WishHunting.Update();
                ManagedRadioBussinessLogic.OnLicenseChanged();
        }

        /// <summary>
        /// Can be called from any thread. The limit updates are posted to the UI dispatcher and run
        /// asynchronously.
        /// </summary>
        public void OnLicenseChanged()
        {
            UIDispatcher.BeginInvoke(OnLicenseChanged_OnUIThread);
        }

        public void SetRipManagerWrapper(IRipManagerWrapper r)
        {
            RipManager.SetRipManagerWrapper(r);
        }
        #endregion

        #region // Load methods

        protected void LoadSingleStationView(RTListServerItem stationDetail,  bool isRefresh)
        {
            //start single station view
            _rtDataModel.LoadSingleStationView(stationDetail, CurrentRadioNavigationType, CurrentFavLisName, isRefresh);
        }
        /// <summary>
        /// In a search context, the first breadcrumb is marked as a search label before the lists
        /// are handed to the data model.
        /// </summary>
        protected void LoadNavigationView(List<RTListItem> viewList, List<RTListItem> leftList,
            List<RTListItem> leftSideOwnItems, List<RTListItem> breadcurmbs, bool isrefresh)
        {
            
            //modify lable if breadcurmb contains Search Label
            if (!string.IsNullOrEmpty(SearchQuery))
            {
                if (breadcurmbs != null && breadcurmbs.Count > 0)
                {
                    (breadcurmbs[0] as RTListLabelItem).NavType = eRadioViewNavigationType.search;
                }
            }

            //clean up prev lists, if any
            _rtDataModel.LoadNormalView(viewList, leftList, leftSideOwnItems, breadcurmbs, isrefresh);
           
           
        }

        /// <summary>
        /// Picks the navigation call from the item's runtime type, testing in the order written, so
        /// an item matching an earlier type never reaches a later branch. Pinbar items navigate to
        /// their URL, and server items open the single-station view. Any other item navigates only
        /// if it has a URL; artist items also set the current artist concept first. The base path
        /// comes from the item's own resource name.
        /// </summary>
        public void NewApiNavigateToSelectedItem(RTListItem item)
        {
            string basePath = _serverRequestResurceRevisionHelper.GetBasePath(item.ResourceName);

            // pinned item or normal navigation box item
            if (item is RTListPinbarItem)
            {
                RTListPinbarItem pinItem = item as RTListPinbarItem;
                navigationAPI.navigateTo(pinItem.NavigationUrl, basePath, false, "radio", null);
            }
            // single server item, maybe we have to download the whole station list or use any cashed one
            else if (item is RTListServerItem)
            {
                RTListServerItem serverItem = item as RTListServerItem;
                navigationAPI.singleStation(serverItem.StreamItem, basePath, item.ResourceName);
            }
            // all other items, that have a valid url
            else if (!string.IsNullOrEmpty(item.NavigationUrl))
            {
                if (item is RTListArtistItem)
                {
                    TormeraConcept.setNewTormeraConcept
                        (new TormeraConcept_Artist(item.Name, (item as RTListArtistItem).ArtistUID));
                }

                navigationAPI.navigateTo(item.NavigationUrl, basePath, false, "radio");
            }
        }

        /// <summary>
        /// Uses the artist UID when there is one, and otherwise resolves it from the artist name
        /// through the proposal lookup. If there is still no UID, nothing is navigated. The path is
        /// a fixed browse prefix plus the UID, under the artist resource's base path.
        /// </summary>
        public void navigateFromArtistItem(TormeraConcept_Artist artist)
        {
            String artistUid = artist.ArtistUid;
            if (String.IsNullOrEmpty(artistUid))
            {
                BelsaTra.ArtistBrowser.ArtistProposal retval = BelsaTra.ArtistBrowser.SearchProposalItem.getArtistProposalFromCacheOrServer(artist.ArtistName);
                if(retval!=null)
                    artistUid = retval.ArtistUid;
            }

            // ====
            if (!String.IsNullOrEmpty(artistUid))
            {               
                    String basePath = _serverRequestResurceRevisionHelper.GetBasePath("artist");
                    navigationAPI.navigateTo("broadcast/radio/browse/HomeView/" + artistUid, basePath, false, "radio");               
            }
        }

        /// <summary>
        /// A null stream item is ignored.
        /// </summary>
        public void NewApiNavigate2SingleStation(RTStreamItem streamItem)
        {
            if (streamItem != null)
            {                
                    navigationAPI.singleStation(streamItem, _serverRequestResurceRevisionHelper.GetBasePath("radio"));
            }
        }

        /// <summary>
        /// IsMainInit records that the home view has been requested. OnTormeraSessionChanged
        /// reloads views only once this flag is set.
        /// </summary>
        public void NewApiNavigateHome()
        {
            _rtDataModel.IsMainInit = true;
            navigationAPI.navigateHome(false);
        }

        /// <summary>
        /// Callback for navigation results. It parses the raw response and loads it, treating it as
        /// a refresh when the request type was refreshRequest. A response that does not parse into
        /// a RadioViewServerResponse arrives as null and is ignored by LoadServerResponse.
        /// </summary>
        private void OnNewApiNavigateDone(BroadcastAPI broadCastResult)
        {
            using (new ScopedTraceNET("OnNewApiNavigateDone"))
            {
                RadioViewServerResponse viewResponse = _dataParser.ParseNewApiResponse(broadCastResult.Response) as RadioViewServerResponse;
                LoadServerResponse(viewResponse, broadCastResult.RequestType == BroadcastAPI.eRequestType.refreshRequest);
            }
        }

        /// <summary>
        /// The clear runs before the request, so the tab is empty until new data is loaded.
        /// </summary>
        public void RequestShowsAndPodcasts(string streamUId)
        {
            //delete all elements before load new
            _rtDataModel.RipDataContext.LoadShowsAndPodcastsForSingleView(null, false);

            navigationAPI.ShowsAndPodcasts(streamUId);
        }

        public void RequestSimilarStations(string streamUId)
        {
            //delete all elements before load new
            _rtDataModel.RipDataContext.LoadSuggestionForSingleView(null, false);

            navigationAPI.SuggestionStations(streamUId);
        }

        /// <summary>
        /// Clears the artists of the current single station, which must not be null at this point.
        /// </summary>
        public void RequestFrequentlyPlayingArtists(string streamUId)
        {
            //delete all elements before load new
            _rtDataModel.RipDataContext.CurrentSingleStation.LoadArtists(null);
            navigationAPI.FrequentlyPlayingArtists(streamUId);
        }

        public void RequestHistorySongs(string streamUId)
        {
            //delete all elements before load new
            _rtDataModel.LoadHistorySingleView(null, false);
            navigationAPI.TrackHistory(streamUId);
        }

        /// <summary>
        /// Dispatches a UI request. A search is sent only for text longer than two characters, so
        /// "ab" is ignored and "abc" is searched. For navigate, the parameter's runtime type picks
        /// the call, tested in the order written, and an unmatched type or null does nothing. Label
        /// and BroadcastNavigation targets are navigated with an empty base path.
        /// </summary>
        public void doServerRequest(ServerRequestType requestType, object parameter = null)
        {
            using (new ScopedTraceNET("TabRadioNormalView.doServerRequest"))
            {
                switch (requestType)
                {
                    case ServerRequestType.refresh:
                        refreshCurrentView();
                        break;
                    case ServerRequestType.home:
                        NewApiNavigateHome();
                        break;
                    case ServerRequestType.search:
                        string searchTxt = parameter as string;
                        if (!string.IsNullOrEmpty(searchTxt) && searchTxt.Length > 2)
                            NewApiNavigateSearch(searchTxt);
                        break;
                    case ServerRequestType.navigate:
                        if (parameter is RTStreamItem)
                            NewApiNavigate2SingleStation(parameter as RTStreamItem);
                        else if (parameter is string)
                            navigationAPI.singleStation(null, parameter as string);
                        else if (parameter is RTListServerItem)
                            navigationAPI.singleStation(null, (parameter as RTListServerItem).NavigationUrl);
                        else if (parameter is RTListArtistItem_WithoutNavigation)
                            navigationAPI.stationsMatchingArtist((parameter as RTListArtistItem_WithoutNavigation).ArtistUID);
                        else if (parameter is RTListLabelItem)
                            navigationAPI.navigateTo((parameter as RTListLabelItem).NavigationUrl, string.Empty, false, "radio");
                        else if (parameter is BroadcastNavigation)
                            navigationAPI.navigateTo((parameter as BroadcastNavigation).NavigationURL, string.Empty, false, "radio");
                        else if (parameter is GlobalArtistItem)
                            navigationAPI.stationsMatchingArtist((parameter as GlobalArtistItem).ServerInfo.artistUID);
                        break;
                }
            }
        }

        /// <summary>
        /// Applies one server response. A null response, or a revision the helper rejects, is
        /// dropped without further changes. For full list responses, the navigation state is copied
        /// into properties; simple list responses only clear the active favorites flag. It then
        /// loads counts, left side and filters, applies queued replace items and branches on the
        /// resource name. The revision is recorded only after loading, followed by selection and
        /// button updates.
        /// </summary>
        public void LoadServerResponse(RadioViewServerResponse response, bool isRefresh)
        {
            using (new ScopedTraceNET("LoadServerResponse"))
            {
            if (response != null)
            {
                String resourceName = response.Resource;
                int revision = response.Revision;

                Logger.Instance().WriteLog(LogLevels.INFO, String.Format("BEGIN LoadServerResponse resource={0}, reviosn={1}",resourceName,revision));
             
                    // Validate resouce and revision 
                    if (!_serverRequestResurceRevisionHelper.IsRevisionValid(resourceName, revision, isRefresh))
                    {
                        Logger.Instance().WriteLog(LogLevels.INFO, String.Format("IsRevisionValid returns FALSE resource ={0}, revision={1}", resourceName, revision));
                        return;
                    }
                
                 // Simple list responses leave back, favorites, pinning, navigation type and
                 // recording URL as they were set by the last full response.
                 if(response.IsSimpleListViewResponse)
                {
                    _rtDataModel.IsCurrentFavlistActive = false;
                }
                else
                {
                    IsBackEnabled = response.IsBackEnabled;
                    CurrentFavLisName = response.CurrentFavoritesList;
                    ActiveFavListName = response.ActiveFavoritesList;
                    IsDeleteFavListEnabled = response.IsDeleteFavListEnabled;
                    IsCurrentViewPinned = response.IsCurrentViewPinned;
                    CurrentRadioNavigationType = response.RadioNavType;
                    RecordingNavigationURL = response.RecordingStationsNavigationURL;
                    // The current list counts as the active favorites list only in a favorite view
                    // whose name matches the active list, ignoring case. With no active list, the
                    // comparison is against null, which gives false unless CurrentFavLisName is
                    // null as well.
                    _rtDataModel.IsCurrentFavlistActive = (CurrentRadioNavigationType == eRadioViewNavigationType.favorite && string.Equals(CurrentFavLisName, Favorites.FavoritesDataModel.Instance.ActiveList?.Name, StringComparison.OrdinalIgnoreCase));
                }
                _rtDataModel.RipDataContext.TotatlStations = response.TotalStationsCount;
                _rtDataModel.RipDataContext.FilteredStations = response.FilterStationsCount;
                MassRecordingUrl = response.MassRecordingUrl;
                SearchQuery = response.SearchQuery;
                AllowedDropTarget = response.DropTargetTypes;

                _rtDataModel.MassRippingTitle = response.MassRecordingTitle;

                _leftSideRestrictions.LoadFromServerResponse(response);
                _rtDataModel.ColumnViewButtonState = _leftSideRestrictions.LayoutView;
                _rtDataModel.RipDataContext.UpdateLeftSide(_leftSideRestrictions, response.LeftSideList, response.LeftSideOwnList);

                // Cleared on every response, so a response without filters leaves the list empty.
                _rtDataModel.ServerSideFilters.Clear();
                if (response.Filters != null && response.Filters.Count>0)
                {
                    _rtDataModel.ServerSideFilters.AddRange(response.Filters);
                }

                // Replace events that arrived before this response, queued with its revision, are
                // applied now to the response's data, which the views below load. This consumes
                // them from the queue, so the radio single station branch below can find no
                // queued items for this revision.
                if (response.Data != null)
                {
                    //---- apply stored replece items - needed because of cautht up issue      
                    ApplyStoredReplaceItemsForCurrentView(response.Data, revision, resourceName);   
                }


                // Resource names are compared exactly and case-sensitively. A resource with none
                // of these five names loads no view data, but still updates the revision and the
                // buttons below.
                if (resourceName.Equals("suggestion"))
                {
                    _rtDataModel.LoadSimilarStationsOnSingleView(response.Data, isRefresh);
                }
                else if (resourceName.Equals("artist"))
                {
                    _rtDataModel.LoadFrequentlyPlayingArtistsOnSingleView(response.Data);
                }
                else if (resourceName.Equals("showsAndPodcats"))
                {
                    _rtDataModel.LoadShowsAndPodcastsOnSingleView(response.Data, isRefresh);
                }
                else if (resourceName.Equals("songHistory"))
                {
                    // A songHistory response with no data leaves the history view unchanged.
                    if (response.Data != null)
                    {
                        _songHistory.SetServerHistoryList(response.Data.OfType<RTHistoryItem>().ToList());
                        List<object> historyList = _songHistory.GetDisplayList(_rtDataModel.RipDataContext.CurrentSingleStation.ShowOnlyLocalHistoryTracks, LastSingleViewUID);
                        _rtDataModel.LoadHistorySingleView(historyList, isRefresh);
                    }
                }
                else if (resourceName.Equals("radio"))
                {
                    // A radio response is either a single station, when StationDetails is set, or
                    // a list in Data. StationDetails is checked first.
                    RTListServerItem stationDetail = response.StationDetails;
                    List<RTListItem> viewList=null;
                    if (response.Data != null)
                    {
                        // normal view; stationDetail is null
                        viewList = response.Data.OfType<RTListItem>().ToList();
                    }

                    //start normal view
                    if (stationDetail != null)
                    {
                        Logger.Instance().WriteLog(LogLevels.INFO, String.Format("1.StationDetail StreamID={0}, itemID={1}", stationDetail.StreamItem.StreamID, stationDetail.ItemID));

                        //---- apply stored replece items - needed because of cautht up issue

                        List<RTListItem> changeList = GetListForStoredReplaceItems(revision, "radio");

                        if (changeList.Count > 0)
                        {
                            stationDetail = changeList[changeList.Count - 1] as RTListServerItem;
                        }

                        // GetDisplayList filters history by this UID, so the history lists follow
                        // the station being loaded.
                        LastSingleViewUID = stationDetail.StreamItem.StreamUID;

                        LoadSingleStationView(stationDetail, isRefresh);                    

                

                        // On a non-refresh load, only the resources of the selected tab are
                        // resumed and requested, and the others are paused. A refresh leaves
                        // subscriptions and tab data as they are. A tab other than these three
                        // triggers no requests.
                        if (_rtDataModel.RipDataContext.CurrentSingleStation.SelectedTab == RadioSingleStationTab.Suggestions && !isRefresh)
                        {
                            ResumeResource("suggestion");
                            ResumeResource("artist");
                            PauseResource("songHistory");
                            PauseResource("showsAndPodcats");

                            RequestSimilarStations(stationDetail.StreamItem.StreamUID);
                            RequestFrequentlyPlayingArtists(stationDetail.StreamItem.StreamUID);
                        }
                        else if (_rtDataModel.RipDataContext.CurrentSingleStation.SelectedTab == RadioSingleStationTab.ShowsAndPodcasts && !isRefresh)
                        {
                            ResumeResource("showsAndPodcats");
                            PauseResource("songHistory");
                            PauseResource("artist");
                            PauseResource("suggestion");

                            RequestShowsAndPodcasts(stationDetail.StreamItem.StreamUID);
                        }
                        else if (_rtDataModel.RipDataContext.CurrentSingleStation.SelectedTab == RadioSingleStationTab.Playlists && !isRefresh)
                        {
                            ResumeResource("songHistory");
                            ResumeResource("artist");
                            PauseResource("showsAndPodcats");
                            PauseResource("suggestion");

                            RequestHistorySongs(stationDetail.StreamItem.StreamUID);
                            RequestFrequentlyPlayingArtists(stationDetail.StreamItem.StreamUID);
                        }

                    }

                    // start normal view
                    else if (viewList != null)
                    {
                        // Leaving the single-station view pauses all four single-station resources
                        // and clears LastSingleViewUID.
                        PauseResource("songHistory");
                        PauseResource("artist");
                        PauseResource("suggestion");
                        PauseResource("showsAndPodcats"); 

                        LastSingleViewUID = null;
                        _rtDataModel.RipDataContext.IsSingleStationViewVisible = false;

                        // The search box shows the query only in a search view and is cleared in
                        // every other view.
                        if (CurrentRadioNavigationType == eRadioViewNavigationType.search)
                        {
                            _rtDataModel.RipDataContext.resetSearchTextTo(SearchQuery);
                        }
                        else
                        {
                            _rtDataModel.RipDataContext.resetSearchTextTo(string.Empty);
                        }

                        //----
                        LoadNavigationView(viewList, response.LeftSideList, response.LeftSideOwnList, response.BreadcrumbList, isRefresh);

                        // Both player models receive the same pair of playlists, with the
                        // single-station list first.
                        GlobalPlayerControlsDataModel.Instance.replacePlaylists(_rtDataModel.RipDataContext.RadioTabSingleStationViewPlaylist,
                                                                                    _rtDataModel.RipDataContext.RadioTabNormalViewPlaylist);

                        SolneTor.GlobalItemDisplayDataModel.Instance.replacePlaylists(_rtDataModel.RipDataContext.RadioTabSingleStationViewPlaylist, _rtDataModel.RipDataContext.RadioTabNormalViewPlaylist);
                    }

                }

                // Reached only by responses that passed the revision check, after their data has
                // been applied.
                _serverRequestResurceRevisionHelper.UpdateRevision(response, isRefresh);
               
                ListSelectionChanged();
                UpdateDataModel();                                       
            }
            }

            // Logged for a null response too, but not when the revision check returns early from
            // inside the using block.
            Logger.Instance().WriteLog(LogLevels.INFO, String.Format("END LoadServerResponse"));
        }

        public void NewApiNavigateSearch(string txt)
        {
            navigationAPI.navigateSearch(txt, false);
        }

        public void NewNavigateBack()
        {
            navigationAPI.navigateBack();
        }

        public void NewApiNavigateToFavlist(Favorites.FavoriteListItem favlist)
        {
            navigationAPI.navigateTo(favlist);
        }
        #endregion

        #region // Update model methods

        /// <summary>
        /// Refreshes the buttons from the properties that LoadServerResponse has just set. The
        /// second argument for the home and back state is true for every navigation type except
        /// main.
        /// </summary>
        private void UpdateDataModel()
        {
            _rtDataModel.UpdateStartMassRippingButtonState(MassRecordingUrl);

            _rtDataModel.UpdateFavoriteSection(ActiveFavListName, CurrentFavLisName, IsDeleteFavListEnabled, CurrentRadioNavigationType);

            UpdatePinnedButton();

            _rtDataModel.UpdateHomeAndBackButtonState(IsBackEnabled, (CurrentRadioNavigationType != eRadioViewNavigationType.main));
        }



        #endregion

        #region // Response handling helpers

        /// <summary>
        /// Runs on the UI thread. It stops wish hunting and resets all revisions. Once the view has
        /// been initialised, an account change goes home and any other session change reloads the
        /// last view. Request numbers are then reset, and every recorded connection that is not
        /// wish hunting is reported again with request number 0. Wish-hunting connections are only
        /// logged.
        /// </summary>
        private void OnTormeraSessionChanged(bool accountChanged)
        {
            UIDispatcher.Dispatcher.BeginInvoke((Action)(() =>
            {
                RipManager.StopWishHunting_OnSessionChanged();
                _serverRequestResurceRevisionHelper.ResetRevisions();
                if (_rtDataModel.IsMainInit)
                {
                    if (accountChanged)
                    {
                        NewApiNavigateHome();
                    }
                    else
                    {
                        ReloadLastView();
                    }
                    RipManager.ResetRequestNumberForAllStreams();
                    foreach (ConnectionSucceededInfo info in _connectionSucceededInfo)
                    {
                        if (info.isWishHuntingConnection)
                        {
                            Logger.qaBroadcastStreamLog.DebugFormat("SKIP ConnectionSucceeded_FOR_SESSION_CHANGED: streamUId={0}, mirrorUrl={1}", 
                                info.streamUId, info.mirrorUrl);
                       }
                        else { 
                            int requestNumber = 0; // will be incremeted later
                            Logger.qaBroadcastStreamLog.DebugFormat("ReportBroadcastStreamConnectionSucceeded_FOR_SESSION_CHANGED: streamUId={0}, mirrorUrl={1}, reqNr={2}",
                                info.streamUId, info.mirrorUrl, requestNumber);

                            _broadcastNotificationThread.NotifyBroadcastStreamConnectionSucceeded(info.streamUId, info.mirrorUrl, info.icyHeader, info.timeStamp, requestNumber);
                        }
                    }
                }
            }));
        }
        #endregion

        #region // UI element update methods

        /// <summary>
        /// Search labels repeat the stored search. Other labels navigate to their URL under the
        /// radio base path.
        /// </summary>
        public void NavigateToHistoryToolbarItem(RTListLabelItem toolbarItem)
        {
            if (toolbarItem.NavType == eRadioViewNavigationType.search)
            {
                NewApiNavigateSearch(SearchQuery);
            }
            else
            {
                string basePath = _serverRequestResurceRevisionHelper.GetBasePath("radio");
                navigationAPI.navigateTo(toolbarItem.NavigationUrl, basePath, false, "radio");
            }
        }

        /// <summary>
        /// Ripper callbacks like this one are posted to the UI thread, so RipManager is updated
        /// there.
        /// </summary>
        public void UpdateDownloadedBytes(string streamUID, long dwonloadedBytes)
        {
            UIDispatcher.Dispatcher.BeginInvoke((Action)(() =>
            {
                RipManager.UpdateDownloadedBytes(streamUID, dwonloadedBytes);
            }));
        }

        public void UpdateJustStartedState(string streamUID, bool justStatrted)
        {
            UIDispatcher.Dispatcher.BeginInvoke((Action)(() =>
            {
                RipManager.UpdateJustStarted(streamUID, justStatrted);
            }));
        }

        /// <summary>
        /// Per-stream list of open tracks in start order. Every use in this class runs inside a
        /// UIDispatcher callback.
        /// </summary>
        Dictionary<string, List<TrackName>> _currentRecordingTracks = new Dictionary<string, List<TrackName>>();
        /// <summary>
        /// Sets the flags on every open track of the stream. isPlayOnly is true only when the
        /// stream is playing without recording. Unknown streams are ignored.
        /// </summary>
        private void UpdateRecordingTrackList_Flags(string streamId, bool isRecording, bool isContinous, bool isPlaying)
        {
            List<TrackName> trackList = null;
            if (_currentRecordingTracks.TryGetValue(streamId, out trackList))
            {
                trackList.ForEach((TrackName tr) => {
                    tr.isContinous = isContinous;
                    tr.isPlayOnly = isRecording==false && isPlaying==true;
                });
            }
        }

        /// <summary>
        /// A starting track is appended and an ending one is removed. Remove uses TrackName
        /// equality, so the end notice must compare equal to the start notice to be removed. A
        /// stream whose list becomes empty is dropped from the dictionary.
        /// </summary>
        private void UpdateRecordingTrackList(string streamId, TrackName trackName)
        {
            List<TrackName> trackList = null;
            if (!_currentRecordingTracks.TryGetValue(streamId, out trackList))
            {
                trackList = new List<TrackName>();
                _currentRecordingTracks.Add(streamId, trackList);
            }
            

            // This lookup always succeeds, because the step above added the entry if it was
            // missing.
            if (_currentRecordingTracks.TryGetValue(streamId, out trackList))
            {
                if (trackName.isStarting)
                {
                    trackList.Add(trackName);
                }
                else
                {
                    trackList.Remove(trackName);
                }

                // Example: start A, start B, end A leaves [B]; end B then removes the stream key.
                if (trackList.Count == 0)
                {
                    _currentRecordingTracks.Remove(streamId);
                }
            }
        }
        /// <summary>
        /// Returns the most recently started track that is still open, or null when the stream has
        /// none.
        /// </summary>
        private TrackName GetLastRecValidTrack(string streamId)
        {
            List<TrackName> trackList = null;
            if (_currentRecordingTracks.TryGetValue(streamId, out trackList))
            {
                if (trackList.Count > 0) return trackList[trackList.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// After refreshing the flags, the fake queue item is kept only while the latest open track
        /// is a recording. A play-only track, or no track at all, removes it.
        /// </summary>
        public void UpdateRipModeChanged(string streamUID, bool isRecording, bool isContinous, bool isPlaying)
        {
            UIDispatcher.BeginInvoke(() =>
            {
                UpdateRecordingTrackList_Flags(streamUID, isRecording, isContinous, isPlaying);
                TrackName trName = GetLastRecValidTrack(streamUID);
                if (trName != null && !trName.isPlayOnly)
                {
                    Add_FakeItemForPPQ(streamUID, trName);
                }
                else
                {
                    Remove_FakeItemForPPQ(streamUID);
                }
            });
        }

        /// <summary>
        /// Order matters. The track list is updated, then the flags are refreshed from the running
        /// item, and only then is the fake queue item added or removed. trName is read before the
        /// flags are refreshed, but it is the same object, so the later isPlayOnly check sees the
        /// new flag.
        /// </summary>
        public void UpdateTrackName(string streamUID, TrackName trackName)
        {
            UIDispatcher.BeginInvoke(() =>
            {

                Logger.Instance().WriteLog(LogLevels.INFO, String.Format(
                "UpdateTrackName Streamid={0}, songId={1}, name={2}, start={3}, continous={4}",
                streamUID, trackName.songId, trackName.Artist_Title(), trackName.isStarting, trackName.isContinous));
                 
                 UpdateRecordingTrackList(streamUID, trackName);

                TrackName trName = GetLastRecValidTrack(streamUID);

                RTRippingItem rippingItem = _rtDataModel.GetRunningItem(streamUID);
                if (rippingItem!=null)
                {
                    UpdateRecordingTrackList_Flags(streamUID, rippingItem.IsDownloading, rippingItem.IsContinous, rippingItem.IsListening);
                }
                // The item shows a track flag whenever any track is open, including play-only
                // tracks.
                _rtDataModel.UpdateItemTrackFlag(streamUID, trName != null);
                // In filtered mode, the notification leaves out wish-hunting streams without a
                // valid track, so a track change on such a stream resends it.
                if (ShowOnlyStreamsWithGreenArrowForWishHunting())
                {
                    if (rippingItem != null && rippingItem.IsWishHunting)
                    {
                        NotifyTormeraServerOnRecordingItems();
                    }
                }

                // A play-only track leaves any existing fake item in place; only the absence of a
                // track removes it.
                if (trName != null)
                {
                    if (!trName.isPlayOnly)
                    {
                        Add_FakeItemForPPQ(streamUID, trName);
                    }
                }
                else
                {
                    Remove_FakeItemForPPQ(streamUID);
                }
            });
        }

        public void UpdateServerStatus(string streamUID, int status)
        {
            UIDispatcher.Dispatcher.BeginInvoke((Action)(() =>
            {
                _rtDataModel.UpdateServerStatus(streamUID, status);
            }));
        }

        /// <summary>
        /// Undoes what StartAutomatic set: the button state, the job section and the genre filter.
        /// </summary>
        public void UpdateUIHelperOnStopAutomatic()
        {
            _rtDataModel.RippingButtonState = EnumRippingButtonState.Start;
            _rtDataModel.UpdateStartMassRippingButtonState(MassRecordingUrl);
            _rtDataModel.JobLimitDataModel.IsMassRippingActive = false;
            _rtDataModel.JobLimitDataModel.StopJob();

            _rtDataModel.GenreTrackFilter = null;
        }

        /// <summary>
        /// Callback given to SongHistoryHelper in the constructor. It rebuilds the single-station
        /// history when that view is visible, then refreshes HasSongHistory on every visible server
        /// item for the stream.
        /// </summary>
        public void UpdateHistorySongList(HistoryTrack ht)
        {
            if (_rtDataModel.RipDataContext.IsSingleStationViewVisible && _rtDataModel.RipDataContext.CurrentSingleStation != null)
            {
                    List<object> historyList = _songHistory.GetDisplayList(_rtDataModel.RipDataContext.CurrentSingleStation.ShowOnlyLocalHistoryTracks, LastSingleViewUID);
                    _rtDataModel.LoadHistorySingleView(historyList, true);

            }

            foreach (RTListServerItem itm in _rtDataModel.RipDataContext.getAllVisibleServerItemsMatchingUid(ht.StreamUID))
            {
                itm.HasSongHistory = _songHistory.HasStreamHistory(ht.StreamUID);
            }
        }

        #endregion

        #region // GlobalPlayerBase

        /// <summary>
        /// Only Radio_LivingItemDisplayData carries a stream item. Any other item passes null, and
        /// StartRTItemPlay answers that with false.
        /// </summary>
        protected override bool startActualPlayer(ICustomLivePlayer customLivePlayer, PlayableItem item)
        {
            RTStreamItem streamItem = null;
            if (item is Radio_LivingItemDisplayData)
            {
                streamItem = (item as Radio_LivingItemDisplayData).RadioStreamItem;
            }
            return StartRTItemPlay(streamItem);
        }

        protected override void stopActualPlayer()
        {
            StopRTItemPlay();
        }

        /// <summary>
        /// Flips the local pause flag and passes it on. The player state toggles only between
        /// Playing and Paused, so an Idle player stays Idle while the flag still flips.
        /// </summary>
        public override void pauseOrResumePlaying()
        {
            _pauseListening = (!_pauseListening);

            ManagedRadioBussinessLogic.OnPlayPause(_pauseListening);

            if (playerDataModel.PlayingState == PlayingStateType.Paused)
                playerDataModel.setPlayingState(PlayingStateType.Playing);
            else if (playerDataModel.PlayingState == PlayingStateType.Playing)
                playerDataModel.setPlayingState(PlayingStateType.Paused);
        }

        public override void updateTimeAndPosition()
        {
        }

        /// <summary>
        /// Seeking is always refused.
        /// </summary>
        protected override bool seekTo(double percent)
        {
            return false;
        }
        #endregion

        #region//RadioStationsRestrictions

        /// <summary>
        /// Reloads the restrictions from config and updates the counts only outside the main view.
        /// It then refreshes the radio view.
        /// </summary>
        public void ApplyRadioStationsRestrictions(int totalStation, int stationsAvailableForBrowsing)
        {
            _radioStationsRestrictionsDataModel.LoadFromConfig(AutoRipCfg.getRadioStationsRestrictionsCfg());

            if (CurrentRadioNavigationType != eRadioViewNavigationType.main)
            {
                _rtDataModel.RipDataContext.TotatlStations = totalStation;
                _rtDataModel.RipDataContext.FilteredStations = stationsAvailableForBrowsing;
            }
            navigationAPI.refreshCurrentView("radio");
        }

        #endregion

        #region //Pinning

        public void UpdatePinnedButton()
        {
            _rtDataModel.RipDataContext.UpdatePinButton_API30(IsCurrentViewPinned);
        }

        /// <summary>
        /// Pin and unpin requests send the label's ItemID, or null for the current view, together
        /// with the radio resource and tiles parameters.
        /// </summary>
        public void PinLabel(RTListLabelItem lbl)
        {
            BroadcastAPI theApi = BroadcastAPI.PinItem(lbl.ItemID, _queryBuilder.GetResourceAndTilesParams("radio"));
            theApi.Request();
        }

        public void PinCurrentView()
        {
            BroadcastAPI theApi = BroadcastAPI.PinItem(null, _queryBuilder.GetResourceAndTilesParams("radio"));
            theApi.Request();
        }

        public void UnPinLabel(RTListLabelItem itm)
        {
            BroadcastAPI theApi = BroadcastAPI.UnPinItem(itm.ItemID, _queryBuilder.GetResourceAndTilesParams("radio"));
            theApi.Request();
        }

        public void UnPinCurrentView()
        {
            BroadcastAPI theApi = BroadcastAPI.UnPinItem(null, _queryBuilder.GetResourceAndTilesParams("radio"));
            theApi.Request();
        }
        #endregion

        #region // pin warning message config

        public bool GetShowPinWarningMsg()
        {
            return _cmnCfg.getShowPinCategoriesWarningMessage();
        }

        public void SetShowPinWarningMsg(bool b)
        {
            _cmnCfg.setShowPinCategoriesWarningMessage(b);
        }
        #endregion

        /// <summary>
        /// This method is needed to define if an tormera process switch will be persecumed silently or a warning will be popup.
        /// </summary>
        /// <returns></returns>
        public bool IsCriticalOperationActive()
        {

            // True if a timer job is due soon or any server is running. Both checks always run,
            // because |= does not short-circuit.
            bool retVal = false;
            retVal |= RecordingTimerBusinessLogic.HasJobsWithinNextTime();
            retVal |= RipManager.RunningServers > 0;

            return retVal;
        }

        /// <summary>
        /// Unsubscribes from session changes and stops all ripping and wish hunting. It then polls
        /// every 50 ms on the calling thread, processing queued stop notices until no started
        /// server is left. Afterwards it stops the notification thread and saves the timer list.
        /// The loop ends only when _startedServers is empty.
        /// </summary>
        public void OnExit()
        {
            TormeraSessions.TormeraSession.Instance.TormeraSessionChanged -= OnTormeraSessionChanged;

            StopAll();
            RipManager.StopWishHunting_OnExit();
            // wait for all streams to stop
            bool isDone = false;
            while (true)
            {
                // Both locks are held while draining, so no start or stop can be added between
                // processing and the emptiness check.
                lock (_startedServersSynckLock)
                {
                    lock (_stoppedServersSynckLock)
                    {
                        foreach (KeyValuePair<String, int> stoppedEvent in _stoppedServers)
                        {
                            ProcessedStoppedServer(stoppedEvent);

                            // A stop for a UID that is not in _startedServers is still processed
                            // but removes nothing.
                            _startedServers.Remove(stoppedEvent.Key);
                        }

                        _stoppedServers.Clear();

                        if (_startedServers.Count == 0 && _stoppedServers.Count == 0)
                        {
                            isDone = true;
                            break;
                        }
                    }
                }

                if (!isDone)
                {
                    Thread.Sleep(50);
                }
            }

            //stop thread
            _broadcastNotificationThread.Stop();

            RecordingTimerBusinessLogic.SaveListToXML();
        }

        /// <summary>
        /// Posted to the UI thread. Only a job currently running for the stream receives the track
        /// ID.
        /// </summary>
        public void SetTrackId(string streamUId, string trackId)
        {
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                RecordingTimerJob job = RecordingTimerBusinessLogic.FindRecordingJob(streamUId, eRecordingTimerStatus.running);
                if (job != null)
                {
                    job.TrackId = trackId;
                }
            }));
        }

        #region // Thread for "Stop stream processing"
        /// <summary>
        /// Drains every queued stop on the UI thread and then stops itself. The next
        /// OnRipperStopped starts it again.
        /// </summary>
        private void processedStoppedEvents_Tick(object sender, EventArgs e)
        {
            lock (_stoppedServersSynckLock)
            {
                foreach (KeyValuePair<String, int> stoppedEvent in _stoppedServers)
                {
                    ProcessedStoppedServer(stoppedEvent);

                    lock (_startedServersSynckLock)
                    {
                        _startedServers.Remove(stoppedEvent.Key);
                    }
                }

                _stoppedServers.Clear();
                _processedStoppedEvenst.Stop();
            }
        }

        /// <summary>
        /// Fans one stop out to the running items, the player state, RipManager, the timer logic
        /// and the notification thread, in that order.
        /// </summary>
        private void ProcessedStoppedServer(KeyValuePair<String, int> stoppedServer)
        {
            String streamUID = stoppedServer.Key;
            int stopCode = stoppedServer.Value;
            Logger.Instance().WriteLog(LogLevels.INFO, "ProcessedStoppedServer id=" + streamUID);

            _rtDataModel.RemoveRunningItems(streamUID);

            OnPlayStopped(streamUID);

            RipManager.OnRipperStopped(streamUID, stopCode);
            RecordingTimerBusinessLogic.RipperStopped(streamUID, stopCode);

            _broadcastNotificationThread.NotifyStreamStopped(streamUID);
        }

        /// <summary>
        /// Can be called from ripper threads; the stop is queued under the lock and processed on
        /// the timer tick. The track and media item state that the UI thread uses is cleared on
        /// that thread.
        /// </summary>
        public void OnRipperStopped(String streamID, int stopCode)
        {
            lock (_stoppedServersSynckLock)
            {
                _stoppedServers.Add(new KeyValuePair<string, int>(streamID, stopCode));
            }
            UIDispatcher.BeginInvoke(() =>
            {
                _currentRecordingTracks.Remove(streamID);
                Remove_FakeItemForPPQ(streamID);
                MediaItemIDHelper.OnStreamStopped(streamID);
            });
            if (!_processedStoppedEvenst.IsEnabled)
            {
                _processedStoppedEvenst.Start();
            }
        }

        #endregion

        /// <summary>
        /// Posted to the UI thread so that the media item helper is updated there.
        /// </summary>
        public void ReportCutEndFailed(string streamUId, string songId, string medialoadItemId, string medialoadItemWishlistUid)
        {
            UIDispatcher.BeginInvoke(()=>
            {
                MediaItemIDHelper.OnTrackCutFailed(streamUId, songId, medialoadItemId, medialoadItemWishlistUid);
            });
        }

        #region // Thread for "Start stream processing"

        /// <summary>
        /// Fetches a stream's mirror data with a request and parses the returned event.
        /// </summary>
        public ExtendedStreamData GetExtendedStreamBase(String streamUID)
        {
            BroadcastStreamAPI api = BroadcastStreamAPI.GetMirrors(streamUID);
            var evt = api.Request();
            return _dataParser.ParseExtendedStreamBase(evt);
        }

        /// <summary>
        /// Adds the UID under the lock on the caller's thread. Then, on the UI thread, a timer job
        /// starting for this stream is moved to running and the selection is refreshed.
        /// </summary>
        public void OnRipperStarted(String streamUID)
        {
            lock (_startedServersSynckLock)
            {
                _startedServers.Add(streamUID);
            }

           
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                RecordingTimerJob job = RecordingTimerBusinessLogic.FindRecordingJob(streamUID, eRecordingTimerStatus.starting);
                if (job != null)
                {
                    job.RecordingStatus = eRecordingTimerStatus.running;
                }

                ListSelectionChanged(); 
            }));
        }
        #endregion

        public void OnTrackDone(string streamUID)
        {
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                RipManager.OnTrackDone(streamUID);
            }));
        }

        public void OnContinousRippingEnd(ContinuousTrackEndInfo info)
        {
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                _songHistory.AddContinousFileToList(info);
            }));
        }

        /// <summary>
        /// Loads the saved job list, verifies the scheduled tasks, then fills in station names, in
        /// that order.
        /// </summary>
        public void LoadRecordingJobs(string defaultStationName)
        {
            using (new ScopedTraceNET("RTBusinessLogic.LoadRecordingJobs"))
            {
                //load recording tasks
                RecordingTimerBusinessLogic.LoadListFromXML();
                RecordingTimerBusinessLogic.VerifyScheduledTasks();
                RecordingTimerBusinessLogic.LoadStationsName(defaultStationName);
            }
        }


        #region // Helper methods for all events from server
        /// <summary>
        /// Routes push events by runtime type and ignores any type not listed. StopListen goes
        /// straight to RipManager, while StartListen passes the space and feature checks first.
        /// </summary>
        private void TormeraMessageEventsHandler(TormeraAPIEventBase tormeraEvent)
        {
            if (tormeraEvent is jData.events.List.RefreshList)
                RefreshEventHandler((jData.events.List.RefreshList)tormeraEvent);
            else if (tormeraEvent is ReplaceItems)
                ReplaceEventHandler((ReplaceItems)tormeraEvent);
            else if (tormeraEvent is TrackBaseRealignment)
                TrackCutRealignament_EventHandler((TrackBaseRealignment)tormeraEvent);
            else if (tormeraEvent is jData.events.broadcaststream.StartListen)
                StartListen_EventHandler(((jData.events.broadcaststream.StartListen)tormeraEvent).stream);
            else if (tormeraEvent is jData.events.broadcaststream.StopListen)
                RipManager.StopListenEventHandler(((jData.events.broadcaststream.StopListen)tormeraEvent).streamUID);
        }

        /// <summary>
        /// A refresh event reloads its resource only if the helper accepts the event's revision as
        /// a refresh.
        /// </summary>
        private void RefreshEventHandler(jData.events.List.RefreshList refreshApi)
        {
            if (_serverRequestResurceRevisionHelper.IsRevisionValid(refreshApi.resource, refreshApi.revision, true))
            {
                navigationAPI.refreshCurrentView(refreshApi.resource);
            }
        }

        /// <summary>
        /// Replace events newer than the loaded revision are queued for the response that brings
        /// that revision. Equal revisions are applied at once, and older ones are dropped. Example:
        /// with revision 7 loaded, an event with 8 is queued, 7 is applied and 6 is ignored.
        /// </summary>
        private void ReplaceEventHandler(ReplaceItems replaceApi)
        {
            int currentRevision = _serverRequestResurceRevisionHelper.GetRevision(replaceApi.resource);

            //store replace items for after receive json respone because of race condition in case of throttling
            if (replaceApi.revision > currentRevision)
            {
                _replaceItemsQueue.Add(replaceApi);
            }
            //this event is deprecated = will be deleted with radio api legacy. Do not add new features here.
            else if (replaceApi.revision == currentRevision)
            {
                List<RTListItem> changedList = ReplaceItemsDataToRTListServerItemList(replaceApi);
                _rtDataModel.ReplaceListHandler(changedList, replaceApi.resource);
            }
        }

        public void ExternalReplaceItemsEventHandler(List<RTListItem> changedList, string resource)
        {
            _rtDataModel.ReplaceListHandler(changedList, resource);
        }
        private void TrackCutRealignament_EventHandler(TrackBaseRealignment tr)
        {
           
            Logger.qaBroadcastStreamLog.Info(string.Format("Realignament Event songID={0}, streamUID={1}, keep={2}"
                , tr.songID, tr.streamUID, tr.keep));
            // Stores the realignment under its song ID in the shared message map.
            TrackCutRealignamentMessageMap.Instance.AddMessage(tr.songID, tr);
            
        }
        /// <summary>
        /// Wish hunting starts only when RipManager reports that it should try and the feature is
        /// allowed; otherwise the reason is logged. The {0} in skipMessage is appended after the
        /// first Format runs, so it survives that call and is filled by the second.
        /// </summary>
        private void StartListen_EventHandler(ExtendedStreambase streamData)
        {
            string skipMessage = String.Format("StartListen_EventHandler - Skip start wish-hunting for streamId={0}", streamData.streamUID)
                                    + " because: {0}";

            if (!RipManager.ShouldITryStartWishHuntingItem())
            {
                Logger.qaRadioLog.Debug(string.Format(skipMessage, "Don't start wishhunting item! Not enough space"));
            }
            else if (!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.RIP_PMP_RADIO, true)) //if feature not allowed
            {
                Logger.qaRadioLog.Info(string.Format(skipMessage, "FEATURE NOT Allowed"));
            }
            else
                RipManager.StartListenEventHandler(streamData);
        }


        #endregion

        /// <summary>
        /// Raises the event only for a non-empty failed-jobs message.
        /// </summary>
        public void ShowFailedRecordingJobMessage()
        {
            string messageToShow = _recordingTimerBusinessLogic.RecordingTimerDataModel.FailedJobsMessage();

            if (!string.IsNullOrEmpty(messageToShow))
            {
                showRecordingJobFailedMessageEvent(messageToShow);
            }
        }

        /// <summary>
        /// On the UI thread, it snapshots the connected UIDs by type under the lock and posts them
        /// to the server with the radio resource parameter. In filtered mode, wish-hunting UIDs
        /// whose running item is missing or has no valid track are left out.
        /// </summary>
        public void NotifyTormeraServerOnRecordingItems()
        {
            UIDispatcher.BeginInvoke(()=> 
            {
                List<String> recordingUids = null;
                List<String> wishHuntingUids = null;
                List<String> massRecUids = null;
                lock (_connectedServersSynckLock)
                {
                    wishHuntingUids = _connectedServers.Where(p => p.Value == eRecordRipType.eRecordRipType_WishItem).Select(p => p.Key).ToList();
                    recordingUids = _connectedServers.Where(p => p.Value == eRecordRipType.eRecordRipType_Manual).Select(p => p.Key).ToList();
                    massRecUids = _connectedServers.Where(p => p.Value == eRecordRipType.eRecordRipType_Automatic).Select(p => p.Key).ToList();
                }
                //===
                if (ShowOnlyStreamsWithGreenArrowForWishHunting())
                { 
                    // ToArray iterates over a copy, so entries can be removed from wishHuntingUids
                    // inside the loop.
                    foreach (string id in wishHuntingUids.ToArray())
                    {
                        RTRippingItem rippingItem = _rtDataModel.GetRunningItem(id);
                        if (rippingItem == null || (rippingItem.HasValidTrack == false))
                        {
                            wishHuntingUids.Remove(id);
                        }
                    }
                }

                //---
                Logger.Instance().WriteLog(LogLevels.INFO, string.Format(
                           "NotifyTormeraServerOnRecordingItems: recording={0}, wishHunting={1},massRecordingUIDS={2}",
                            recordingUids.Count, wishHuntingUids.Count, massRecUids.Count
                            ));
              

                //---
                Dictionary<String, Object> cParams = new Dictionary<string, object>();               
                cParams.Add("recording", recordingUids);
                cParams.Add("wishHunting", wishHuntingUids);
                cParams.Add("massripping", massRecUids);
                // Sends the first key of the radio resource and tiles parameters with its value.
                // The NameValueCollection indexer joins several values for a key with commas.
                cParams.Add(QBuilder.GetResourceAndTilesParams("radio").GetKey(0), QBuilder.GetResourceAndTilesParams("radio")[QBuilder.GetResourceAndTilesParams("radio").GetKey(0)]);

                RadioAPI.UpdateRecording(cParams).Request();
            });

        }

        /// <summary>
        /// Resolves stream UIDs to stream items through TaskUtil.Exec. A null response gives an
        /// empty list.
        /// </summary>
        public async Task<List<RTStreamItem>> LoadStreamsForRecordingJobs(List<String> streamUid)
        {

            Dictionary<String, Object> requestParams = new Dictionary<string, Object>();
            NameValueCollection resourceColection = _queryBuilder.GetResourceAndTilesParams("radio");
            requestParams.Add("items", streamUid);
            // Unlike NotifyTormeraServerOnRecordingItems, only the first value of the first key is
            // sent here.
            requestParams.Add(resourceColection.GetKey(0), resourceColection.GetValues(0)[0]);
           
            List<RTStreamItem> returnList = new List<RTStreamItem>();
            object response = await TaskUtil.Exec("ResolveRecordingJob", () => RadioAPI.ResolveRecordingJob(requestParams).Request());
            if (response != null)
            {
                jData.broadcast.radio.StreamsList lst = response as jData.broadcast.radio.StreamsList;

                foreach (jData.broadcast.radio.Stream s in lst.streams)
                {
                    returnList.Add(new RTStreamItem(s));
                }
            }

            return returnList;
        }

        /// <summary>
        /// Builds a temporary QueryBuilder from the given restrictions and writes the queried
        /// counts into dt. When both flags are set, the mass-ripping query runs second and
        /// overwrites TotalStations. A null result leaves the fields unchanged.
        /// </summary>
        public void UpdateAvailableStations(RadioStationsRestrictionsDataModel dt, 
            bool isBrowsingSettingsChanged, bool isMassRippingSettingsChanged)
        {

            if (isBrowsingSettingsChanged || isMassRippingSettingsChanged)
            {
                QueryBuilder qBuilder = new QueryBuilder(dt, null, null, null);
                jData.broadcast.radio.StreamCount result = null;
                if (isBrowsingSettingsChanged)
                {
                    //total count  and filtered count for browsing
                    result = RadioAPI.Count(qBuilder.GetFilterParams(false, false,  false, "radio")).Request() as jData.broadcast.radio.StreamCount;
                    if (result != null)
                    {
                        dt.TotalStations = result.total_count;
                        dt.StationsAvailableForBrowsing = result.filtered_count;
                    }
                }

                if (isMassRippingSettingsChanged)
                {
                    //filtered  count for ripping (total stay the same - needed only for mass rip ui title)
                    result = RadioAPI.Count(qBuilder.GetFilterParams(true, false, false, "radio")).Request() as jData.broadcast.radio.StreamCount;
                    if (result != null)
                    {
                        dt.TotalStations = result.total_count;
                        dt.StationsAvailableForMassRecording = result.filtered_count;
                    }

                }
            }
        }

        #region // Statistic functions

        public void ReportPlayState(string streamUId, bool start)
        {
            UserDataEvents.RadioStationPlay(streamUId, start);
        }

        /// <summary>
        /// Keeps _connectedServers in step with recording starts and stops. It then updates the
        /// automatic counter, notifies the server and logs a usage event. A type other than the
        /// three known ones is logged as manual.
        /// </summary>
        public void ReportRecordState(string streamUId, eRecordRipType recType, bool start)
        {
            int countAutomatic= 0;
            int countAll = 0;
            lock (_connectedServersSynckLock)
            {
                if (start)
                {
                    // Indexer assignment, so a repeated start for a UID replaces its type instead
                    // of throwing.
                    _connectedServers[streamUId] = recType;
                }
                else
                {
                    _connectedServers.Remove(streamUId);
                }
                countAll = _connectedServers.Count;
                countAutomatic = _connectedServers.Where(i => i.Value == eRecordRipType.eRecordRipType_Automatic).Count();
            }
            Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format(
                "ReportRecordState streamUId={0}, recType={1}, start={2}, totalConnected={3}",
                 streamUId,recType,start, countAll));
            //----
            _rtDataModel.AutomaticStationsCounter = countAutomatic;
            NotifyTormeraServerOnRecordingItems();
            //----
            UserDataEvents.eRadioRecordType type = UserDataEvents.eRadioRecordType.manual;
            if (recType == eRecordRipType.eRecordRipType_Manual)
                type = UserDataEvents.eRadioRecordType.manual;
            else if (recType == eRecordRipType.eRecordRipType_Automatic)
                type = UserDataEvents.eRadioRecordType.autorip;
            else if (recType == eRecordRipType.eRecordRipType_WishItem)
                type = UserDataEvents.eRadioRecordType.whislist;

            UserDataEvents.RadioStationRecord(streamUId, type, start);
        }

        /// <summary>
        /// Playback and recording are reported as started only for successful connections. An
        /// undefined record type means no recording is reported.
        /// </summary>
        public void ReportConnectState(string streamUId, string stationUId, string mirrorUrl, bool connectOk, bool useFPLib, eRecordRipType recType, bool isPlay)
        {
            Logger.Instance().WriteLog(LogLevels.INFO, string.Format(
              "ReportConnectState streamUId={0}, mirrorUrl={1}, recType={2}, connectOk={3}, isPlay={4}",
              streamUId, mirrorUrl, recType, connectOk, isPlay));
          
            UserDataEvents.RadioStationConnect(streamUId, stationUId, mirrorUrl, connectOk, useFPLib);
            if (connectOk)
            {
                if (isPlay)
                {
                    ReportPlayState(streamUId, true);
                }
                if (recType != eRecordRipType.eRecordRipType_Undefined)
                {
                    ReportRecordState(streamUId, recType, true);
                }
            }

        }

        /// <summary>
        /// Unlike connect, stops are reported regardless of success. Each disconnect also removes
        /// the UID from _connectedServers through ReportRecordState when a type is known.
        /// </summary>
        public void ReportDisconnectState(string streamUId, eRecordRipType recType, bool isPlay, string stopCode)
        {
            Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format(
           "ReportDisconnectState streamUId={0}, recType={1}, stopCode={2}, isPlay={3}",
            streamUId, recType, stopCode,  isPlay));
           
            if (isPlay)
            {
                ReportPlayState(streamUId, false);
            }
            if (recType != eRecordRipType.eRecordRipType_Undefined)
            {
                ReportRecordState(streamUId, recType, false);
            }
            UserDataEvents.RadioStationDisconnect(streamUId, stopCode);
        }


        public void ReportTrackEndEvent(string id, string streamUId, bool fpCut, int lengthSec, string trackName,
                                        string origTrackName, bool bSuccess, int missingBeginMs,
                                        int missingEndMs, string separationQuality, int ripMode)
        {
            UserDataEvents.RadioStationEndOfTrack(id, streamUId, fpCut, lengthSec, trackName, origTrackName, bSuccess, missingBeginMs, missingEndMs,
                                          separationQuality, ripMode);
        }
        #endregion

        #region //Sorting

        /// <summary>
        /// A refresh is sent only when the sort type actually changes. The new type is saved to
        /// config and set on the static QueryBuilder setting first.
        /// </summary>
        public void ChangeStationsSorting(eStationsSortType sortType)
        {
            if (!QueryBuilder.SortType.Equals(sortType))
            {
                _autoCfg.setSortType((int)sortType);
                QueryBuilder.SortType = sortType;
                navigationAPI.refreshCurrentView("radio");
            }
        }

        #endregion

        #region //RedioLeftSideRestrictions

        /// <summary>
        /// The restrictions object reports whether anything changed, and only then is the view
        /// reloaded.
        /// </summary>
        public void ChangeLeftSideRestrictionValue(string newValue, string newLeftSideOwnItems)
        {
            if (_leftSideRestrictions.ChangeRestrictionValues(newValue, newLeftSideOwnItems))
            {
                ApplyLeftSideRestriction();
            }
        }

        /// <summary>
        /// Changing the navigation type always goes home instead of reloading the current view.
        /// </summary>
        public void ChangeLeftSideNavigationType(eLeftSideNavigationType newType)
        {
            if (_leftSideRestrictions.ChangeRestrictionType(newType))
            {
                _rtDataModel.IsLeftSideColumnTabChanged = true;
                navigationAPI.navigateHome(false);
            }
        }

        public void ChangeLayoutView()
        {
            if (_leftSideRestrictions.ChangeLayoutView())
            {
                ApplyLeftSideRestriction();
            }
        }

        /// <summary>
        /// Reapplies the restrictions by view type. Main and search views are requested again with
        /// the flag set to true, and every other view uses applyLeftSideRestriction.
        /// </summary>
        public void ApplyLeftSideRestriction()
        {
            switch (CurrentRadioNavigationType)
            {
                case eRadioViewNavigationType.main:
                    navigationAPI.navigateHome(true);
                    break;
                case eRadioViewNavigationType.search:
                    navigationAPI.navigateSearch(SearchQuery, true);
                    break;
                default:
                    navigationAPI.applyLeftSideRestriction();
                    break;
            }
        }

        #endregion

        #region // View helper functions
        /// <summary>
        /// Requests the current view again: home, search, the last list view with a null URL, or
        /// the single station with a null stream item. Afterwards the server is told the recording
        /// state again.
        /// </summary>
        private void ReloadLastView()
        {
            if (!_rtDataModel.RipDataContext.IsSingleStationViewVisible)
            {
                if (CurrentRadioNavigationType == eRadioViewNavigationType.main)
                {
                    NewApiNavigateHome();
                }
                else if (CurrentRadioNavigationType == eRadioViewNavigationType.search)
                {
                    NewApiNavigateSearch(SearchQuery);
                }
                else
                {
                    navigationAPI.navigateTo(null, _serverRequestResurceRevisionHelper.GetBasePath("radio"), false, "radio");
                }
            }
            else
            {
                navigationAPI.singleStation(null, _serverRequestResurceRevisionHelper.GetBasePath("radio"));
            }
            //---
            NotifyTormeraServerOnRecordingItems();
        }
        #endregion

        #region // Drag & Drop interface implementations
        /// <summary>
        /// Works out drop permission in two steps. First, the target resource must list the dragged
        /// item's class name in AllowedDropTarget, which gives ALLOWED. Then, if the item under the
        /// drop point accepts that class, the result becomes REPLACE_FAV_LIST_ALLOWED if the first
        /// step passed, or REORDERING_FAV_LIST_ALLOWED if it did not.
        /// </summary>
        public DragInfo.eDropTarget GetDragTarget(DropInfo dropInfo)
        {
            
            DragInfo.eDropTarget retVal = DragInfo.eDropTarget.NOT_ALLOWED;
            int dragIndex = dropInfo.DragInfo.Index;
            int dropIndex = dropInfo.InsertIndex;
            String dropTargetResource = dropInfo.Subresource;
            String dragSourceResource = dropInfo.DragInfo.Subresource;
            RTListItem dragItem = _rtDataModel.GetItemFromSubResource(dragIndex, dragSourceResource);
            RTListItem dropItem = _rtDataModel.GetItemFromSubResource(dropIndex, dropTargetResource);
            if (AllowedDropTarget != null)
            {
                List<String> dropResourceTypes = null;
                if (AllowedDropTarget.TryGetValue(dropTargetResource, out dropResourceTypes))
                {
                    if (dragItem != null && dropResourceTypes.Contains(dragItem.JDataClassName))
                    {
                        retVal = DragInfo.eDropTarget.ALLOWED;
                    }
                }
            }

            if (dragItem != null && dropItem != null)
            {
                if (dropItem.DropTargetForTypes.Contains(dragItem.JDataClassName))
                {
                    if (retVal == DragInfo.eDropTarget.ALLOWED)
                    {
                        retVal = DragInfo.eDropTarget.REPLACE_FAV_LIST_ALLOWED;
                    }
                    else
                    {
                        retVal = DragInfo.eDropTarget.REORDERING_FAV_LIST_ALLOWED;
                    }
                }
            }
            // For an empty-space drop onto a resource with no allowed types, NOT_ALLOWED is stored
            // on dropInfo.DragInfo, and retVal is returned as computed above.
            if (dropInfo.DropOnEmptySpace && !IsDropOnListAllowed(dragSourceResource))
            {
                dropInfo.DragInfo.DropTarget = DragInfo.eDropTarget.NOT_ALLOWED;
            }

            return retVal;
        }

        public bool CanDragItem(DragInfo dragInfo)
        {
            RTListItem dragItem = _rtDataModel.GetItemFromSubResource(dragInfo.Index, dragInfo.Subresource);
            if (dragItem != null)
            {
                return dragItem.IsDragSource;
            }

            return false;
        }

        /// <summary>
        /// Over an item, the target item's accepted types decide. On empty space or in any other
        /// position, the target resource's list in AllowedDropTarget decides. A missing item or
        /// list gives false.
        /// </summary>
        public bool CanDropItem(DropInfo dropInfo)
        {
            int sourceItemIndex = -1;
            int targetItemIndex = -1;

            DropInfo.defaultTranslateDragAndDropItems(dropInfo, ref sourceItemIndex,
                ref targetItemIndex);

            if (!dropInfo.DropOnEmptySpace && dropInfo.DropSourceItemPosition == DropInfo.eDropSourceItemPosition.OverList)
            {
                RTListItem dragItem = _rtDataModel.GetItemFromSubResource(sourceItemIndex, dropInfo.DragInfo.Subresource);
                RTListItem targetItem = _rtDataModel.GetItemFromSubResource(targetItemIndex, dropInfo.Subresource);

                if (dragItem != null && targetItem != null)
                {
                    return targetItem.DropTargetForTypes.Contains(dragItem.JDataClassName);
                }
            }
            else
            {
                List<String> dropResourceTypes;
                RTListItem dragItem = _rtDataModel.GetItemFromSubResource(sourceItemIndex, dropInfo.DragInfo.Subresource);
                if (dragItem != null && AllowedDropTarget != null && AllowedDropTarget.TryGetValue(dropInfo.Subresource, out dropResourceTypes))
                {
                    if (dropResourceTypes.Contains(dragItem.JDataClassName))
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// True if any item in the resource accepts at least one type. An empty resource gives
        /// false.
        /// </summary>
        public bool IsDropOnItemAllowed(string resourceName)
        {
            for (int i = 0; i < _rtDataModel.GetResourceItemsCount(resourceName); i++)
            {
                RTListItem item = _rtDataModel.GetItemFromSubResource(i, resourceName);
                if (item != null && item.DropTargetForTypes != null && item.DropTargetForTypes.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the resource has a non-empty list of allowed types.
        /// </summary>
        public bool IsDropOnListAllowed(string resourceName)
        {
            if (AllowedDropTarget != null)
            {
                List<String> dropResourceTypes = null;
                if (AllowedDropTarget.TryGetValue(resourceName, out dropResourceTypes))
                {
                    if (dropResourceTypes != null && dropResourceTypes.Count > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region //Refresh
        /// <summary>
        /// Always refreshes radio. In a visible single-station view it also refreshes the
        /// suggestion and shows resources, but only those that have loaded at least once (revision
        /// above 0).
        /// </summary>
        public void refreshCurrentView()
        {
            navigationAPI.refreshCurrentView("radio");

            if (_rtDataModel.RipDataContext.CurrentSingleStation != null && _rtDataModel.RipDataContext.CurrentSingleStation.IsViewVisible)
            {
                if (_serverRequestResurceRevisionHelper.GetRevision("suggestion") > 0)
                {
                    navigationAPI.refreshCurrentView("suggestion");
                }
                if (_serverRequestResurceRevisionHelper.GetRevision("showsAndPodcats") > 0)
                {
                    navigationAPI.refreshCurrentView("showsAndPodcats");
                }
            }
        }
        #endregion
        #region //Search More Music here

        /// <summary>
        /// Each search method here does nothing when the search starter instance is null.
        /// </summary>
        public void SearchMoreMusicForAnServerItem(RTListServerItem itm)
        {
            IGUISearchStarter sLogic = GUISearchStarter.Instance;
            if (sLogic != null)
            {
                sLogic.startSearchForStation(itm.StreamItem);
            }
        }

        public void SearchMoreMusicForArtistAndTitle(string artist, string title)
        {
            IGUISearchStarter sLogic = GUISearchStarter.Instance;
            if (sLogic != null )
            {
                // Both the artist and the title must be non-empty.
                if (!string.IsNullOrEmpty(artist)
                    && !string.IsNullOrEmpty(title))
                {
                    sLogic.startSearchForArtistOrTrack(artist, title);
                }
            }
        }

        public void SearchMoreMusicForArtist(RTListServerItem itm)
        {
            IGUISearchStarter sLogic = GUISearchStarter.Instance;

            if (sLogic != null)
            {
                if (string.IsNullOrEmpty(itm?.ArtistName))
                    return;                

                sLogic.startSearchForArtistOrTrack(itm.ArtistName, null);
            }
        }

        /// <summary>
        /// Blank names are skipped, and each wish gets the placeholder UID. Nothing is sent if no
        /// handler is registered.
        /// </summary>
        public void AddArtistsToWishList(params String[] artistNames)
        {
            List<BaseWish> itemsToAdd = artistNames.Where(a=>!string.IsNullOrWhiteSpace(a)).Select(a => (BaseWish)new ArtistWish("UNDEFINED_WISH_UID", a)).ToList();
            BaseWish.wishOperationHandler?.Invoke(itemsToAdd, WishOperation.eAdd);
        }

        public void AddArtistsToWishList( List<RTListServerItem> itmList) => AddArtistsToWishList(itmList.Select(i => i.ArtistName).ToArray());

        public void SearchOnWikipediaForArtist(RTListServerItem itm) => IxroVex.Utils.BrowsingHelper.SearchOnWikipediaForArtist(itm.ArtistName);

        public void SearchOnGoogleForArtist(RTListServerItem itm) => IxroVex.Utils.BrowsingHelper.SearchOnGoogleForArtist(itm.ArtistName);

        #endregion

        #region //Rip restrictions
        public void UpdateRippingLimits()
        {
            LimitationBusinessLogic.UpdateLimits();
        }

        #endregion

        #region when tormera exit, are there scheduled jobs within next x hours?
        static public Action<String> ActionSearchStation = null;
        public static string affiliateID = String.Empty;

        /// <summary>
        /// Allows exit unless a scheduled job exists and the callback is set, in which case the
        /// callback's answer decides.
        /// </summary>
        private bool CanExitTormera()
        {
            bool isCritical = false;
            foreach(RecordingTimerJob job in _recordingTimerBusinessLogic.RecordingTimerDataModel.RecordingTimerList)
            {
                if (job.IsScheduled)
                {
                    isCritical = true;
                    break;
                }
            }

            if (isCritical)
            {
                if (scheduledTimersAllowTormeraToExit != null)
                {
                    return scheduledTimersAllowTormeraToExit();
                }
            }

            // default value
            return true;
        }
        #endregion

        #region // fake item in PQP

        //tis is needed when streamWishHunting is active(green arrows are on), but trackName is filtered out
        // but we want to ensure that recording is logged in PPQ

        private Dictionary<String, RTRecordingItemForPPQ> _fakePPQItems = new Dictionary<string, RTRecordingItemForPPQ>();
        /// <summary>
        /// Returns null when the stream has no fake item.
        /// </summary>
        private RTRecordingItemForPPQ getFakeRecordingItemForPPQ(String streamID)
        {
            RTRecordingItemForPPQ f = null;
            _fakePPQItems.TryGetValue(streamID, out f);
            return f;
        }
        /// <summary>
        /// Creates at most one fake queue item per stream; later calls only update its text.
        /// Wish-hunting streams get the wish-hunting source type and all others the manual one.
        /// With the debug flag set, the description is prefixed with the stream ID, but updated
        /// text is not.
        /// </summary>
        private void Add_FakeItemForPPQ(String streamID, TrackName trName)
        {
            RTRecordingItemForPPQ f = getFakeRecordingItemForPPQ(streamID);

            // fake item doesn't exist yet
            if (f == null)
            {
                SolneTor.SourceType srcType = SolneTor.SourceType.eSourceTypeRadioManual;
                RTRippingItem rippingItem = _rtDataModel.GetRunningItem(streamID);
                if (rippingItem != null && rippingItem.IsWishHunting)
                {
                   srcType = SolneTor.SourceType.eSourceTypeRadioWishhunting;
                }
                SolneTor.TormeraItemData data = new SolneTor.TormeraItemData(srcType);
                data.isFakeAutoripItem = true;
                if (RTListServerItem.IsDebugShowRipCutSDK)
                {
                    data.DescriptionInPPQ = streamID + " " + trName.Artist_Title();
                }
                else
                {
                    data.DescriptionInPPQ = trName.Artist_Title();
                }
                f = new RTRecordingItemForPPQ(data);

                _fakePPQItems.Add(streamID, f);
                _ppq.AddTormeraItem(data, f);
            }
            else
            {
                f.UpdateText(trName.Artist_Title());
            }
        }

        /// <summary>
        /// Marks the item Done before forgetting it. A stream without a fake item is ignored.
        /// </summary>
        private void Remove_FakeItemForPPQ(string streamID)
        {
            RTRecordingItemForPPQ f = getFakeRecordingItemForPPQ(streamID);

            if (f != null)
            {
                f.setState(JobStateType.Done);
                _fakePPQItems.Remove(streamID);
            }
        }
        #endregion

        #region // qa logging for broadcast info events (qaRadioLog)

        /// <summary>
        /// Records the connection so it can be reported again on a session change, then forwards
        /// it. This runs on the UI thread, so the list is only touched there.
        /// </summary>
        public void ReportBroadcastStreamConnectionSucceeded(string streamUId, string mirrorUrl, string icyHeader, long timeStamp, int requestNumber, bool isWishHunting)
        {
            UIDispatcher.BeginInvoke(() =>
            {
                _connectionSucceededInfo.Add(new ConnectionSucceededInfo(streamUId, mirrorUrl, icyHeader, timeStamp, isWishHunting));
                Logger.qaBroadcastStreamLog.DebugFormat("ReportBroadcastStreamConnectionSucceeded: streamUId={0}, mirrorUrl={1}, reqNr={2}", streamUId, mirrorUrl, requestNumber);

                _broadcastNotificationThread.NotifyBroadcastStreamConnectionSucceeded(streamUId, mirrorUrl, icyHeader, timeStamp, requestNumber);
            });
        }

        public void ReportBroadcastStreamConnectionEnded(string streamUId, string reason, string mirrorUrl, int requestNumber)
        {
            UIDispatcher.BeginInvoke(() =>
            {
                // Only the first entry for the UID is removed, so if a stream connected twice
                // without ending, one entry remains.
                int index = _connectionSucceededInfo.FindIndex(itm => itm.streamUId == streamUId);
                if (index >= 0)
                {
                    _connectionSucceededInfo.RemoveAt(index);
                }
                Logger.qaBroadcastStreamLog.DebugFormat("ReportBroadcastStreamConnectionEnded: streamUId={0}, reason={1}, url={2}, reqNr={3}", streamUId, reason, mirrorUrl, requestNumber);

                _broadcastNotificationThread.NotifyBroadcastStreamConnectionEnded(streamUId, reason, mirrorUrl, requestNumber);
            });
        }

        public void ReportBroadcastStreamConnectionFailed(string streamUId, string mirrorUrl, string httpStatus, int requestNumber)
        {
            UIDispatcher.BeginInvoke(() =>
            {
                int index = _connectionSucceededInfo.FindIndex(itm => itm.streamUId == streamUId);
                if (index >= 0)
                {
                    _connectionSucceededInfo.RemoveAt(index);
                }
                Logger.qaBroadcastStreamLog.DebugFormat("ReportBroadcastStreamConnectionFailed: streamUId={0}, httpStatus={1}, mirror={2}", streamUId, httpStatus, mirrorUrl);

                _broadcastNotificationThread.NotifyBroadcastStreamConnectionFailed(streamUId, mirrorUrl, httpStatus, requestNumber);
            });
        }

        public void ReportBroadcastTagChanged(string streamUId, string tagstring, Broadcast_TrackPosition pos, int requestNumber)
        {
              UIDispatcher.BeginInvoke(() =>
             {
                Logger.qaBroadcastStreamLog.DebugFormat("ReportBroadcastTagChanged: streamUId={0}, tagstring={1}, charSeq={2}, reqNr={3}", streamUId, tagstring, pos.characteristicSequence, requestNumber);

                _broadcastNotificationThread.NotifyBroadcastTagChanged(streamUId, tagstring, pos, requestNumber);
             });
        }

        public void ReportBroadcastTrackCutBegin(string streamUId, string songId, Broadcast_TrackPosition pos, string quality, int silenceQualityThresholdLevel, int requestNumber)
        {
            UIDispatcher.BeginInvoke(() =>
            {
                Logger.qaBroadcastStreamLog.DebugFormat("ReportBroadcastTrackCutBegin: streamUId={0},  charSeq={1}, songId={2}, silenceQualityThresholdLevel={3}, reqNr={4}",
                    streamUId, pos.characteristicSequence, songId, silenceQualityThresholdLevel, requestNumber);

                _broadcastNotificationThread.NotifyBroadcastTrackCutBegin(streamUId, pos, songId, quality, silenceQualityThresholdLevel, requestNumber);
            });
        }

        public void ReportBroadcastTrackCutEnd(string streamUId, string songId, Broadcast_TrackPosition pos, string quality, int silenceQualityThresholdLevel, int requestNumber)
        {
            UIDispatcher.BeginInvoke(() =>
            {
                Logger.qaBroadcastStreamLog.DebugFormat("ReportBroadcastTrackCutEnd: streamUId={0},  charSeq={1}, songId={2}, silenceQualityThresholdLevel={3}, reqNr={4}",
                    streamUId, pos.characteristicSequence, songId, silenceQualityThresholdLevel, requestNumber);

                _broadcastNotificationThread.NotifyBroadcastTrackCutEnd(streamUId, pos, songId, quality, silenceQualityThresholdLevel, requestNumber);
            });
        }

        #endregion

        #region // notification for wishlist failed -> stop stream

        public void StopStreamWishHunting(string streamUID)
        {
            UIDispatcher.BeginInvoke(()=>
            {
                RipManager.StopWishHuntingStream(streamUID);
            });        
        }
        #endregion

        #region // songHistory
        public void RebuildHistoryList(bool showOnlyLocalList)
        {
            _rtDataModel.LoadHistorySingleView(_songHistory.GetDisplayList(showOnlyLocalList, this.LastSingleViewUID), false);
        }
        public void AddNonProcessedTrackToHistory(HistoryTrack historyItem)
        {
            historyItem.RadioBsLogic = this;
            _songHistory.AddToLocalHistoryist(historyItem);
        }
        /// <summary>
        /// Newest first. The local list is copied and reversed, then entries that are completed, or
        /// play-only with a realignment, are taken up to MAX_SONGS_IN_HISTORY_FOR_CONTEXTMENU.
        /// </summary>
        public List<HistoryTrack> GetSongHistoryForStreamIdForContextMenu(String streamId)
        {
            List<HistoryTrack> fullStationList = new List<HistoryTrack>(_songHistory.getLocalList(streamId));
            fullStationList.Reverse();
            List<HistoryTrack> historyListInContexMenu = new List<HistoryTrack>();
            if (fullStationList != null)
            {
                foreach (HistoryTrack h in fullStationList)
                {
                    if ((h.PlayOnly && h.HasRealignment) || h.IsCompleted)
                    {
                        historyListInContexMenu.Add(h);
                        if (historyListInContexMenu.Count >= SongHistoryHelper.MAX_SONGS_IN_HISTORY_FOR_CONTEXTMENU) break;
                    }
                }
            }
            return historyListInContexMenu;
        }

        public void OnTrackSentToPPQ(string streamUId, string songId, string medialoadItemId, string medialoadItemWishlistUid)
        {
            this.MediaItemIDHelper.ItemSentToPPQ(streamUId, songId, medialoadItemId, medialoadItemWishlistUid);
        }
        /// <summary>
        /// Forwarded only while a single-station view is visible.
        /// </summary>
        public void NotifyHistoryItemPPQ_StateChanged(HistoryTrack h)
        {
            if (_rtDataModel.RipDataContext.IsSingleStationViewVisible && _rtDataModel.RipDataContext.CurrentSingleStation != null)
            {
                _songHistory.HistoryItem_FromPPQStateChanged(h);
            }
        }
        private Object _ppqNotification = new Object();
        /// <summary>
        /// The file data is deep-cloned under a lock on the caller's thread, and the copy is handed
        /// to the UI thread, so later changes to fileData do not reach the history.
        /// </summary>
        public void ReceivePPQItemAfterRealignment(SolneTor.RippedFileData fileData)
        {
            SolneTor.RippedFileData copyFileData = new SolneTor.RippedFileData();
            lock (_ppqNotification)
            {
                copyFileData = SolneTor.RippedFileData.DeepClone(fileData);
            }
            UIDispatcher.BeginInvoke(() =>
            {
                _songHistory.ReceiveHistorytrackFromPQQ(copyFileData);
            });
        }
        #endregion

        #region // pause or resume BroadcastAPI requests
        /// <summary>
        /// Sends the pause request to the server only when the revision helper's PauseResource
        /// returns true. ResumeResource below follows the same rule.
        /// </summary>
        public void PauseResource(string resourceName)
        {
            if (_serverRequestResurceRevisionHelper.PauseResource(resourceName))
            {
                BroadcastAPI.PauseResouce(resourceName).Request();
            }
        }

        public void ResumeResource(string resourceName)
        {
            if (_serverRequestResurceRevisionHelper.ResumeResource(resourceName))
            {
                BroadcastAPI.ResumeResouce(resourceName).Request();
            }
        }
        #endregion

        #region // ItemDisplaySetterInterface implementation
        public void setItemDisplay(Object o)
        {
            _rtDataModel.RipDataContext.SetDisplayItem(o);
        }

        public void setItemPlay(Object o)
        {
        }
        #endregion

        /// <summary>
        /// Filtering is used unless the app generation string equals one specific value or the
        /// debug flag for unfiltered state is set.
        /// </summary>
        private bool ShowOnlyStreamsWithGreenArrowForWishHunting()
        {  
            return GenUtils.GetTormeraAppGeneration()!="2099" && !_cmnCfg.getDebugShowUnfilteredWishlistState();
        }

        public object SingleStationGUIList { get; set; }

        public void Close_RecordingHintDialog()
        {
            _rtDataModel.RipDataContext.IsRecordingHintDlgCloseByUserAction = true;
        }

        public void setExternalServerItems(List<RTListServerItem> externalServerItems)
        {
            _rtDataModel.ExternalServerItems = externalServerItems;
        }

        /// <summary>
        /// Forwards to the shared display logic with the clicked item's display data and the
        /// single-station list. The cast with as gives null if SingleStationGUIList is not a
        /// PlayList.
        /// </summary>
        public LivingItemDisplayData navigateToSingleStation_and_StartPlaying(RTListServerItem serverItem, PlayList playList)
        {   
            //------
            return ItemDisplayAndPlayerBusinessLogic.Instance.ForwardBtn_For_RadioList(playList, serverItem.getDisplayItem() as LivingItemDisplayData, 
                                                                                               SingleStationGUIList as PlayList,
                                                                                               AutoRipCfg.getDebugDoNotStartPlayStationOnForwardBtn());
        }
    }
}
