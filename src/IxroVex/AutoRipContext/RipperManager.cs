/*
 * Decides which radio streams are ripped or played at any moment, keeping them under a bandwidth
 * ceiling and under separate user limits for automatic and wish-hunting ripping. Each running
 * stream is an RTRippingItem in _rippingItems, matched by StreamUID with an IRippingWrapper in
 * _runningThreads. Stopping a stream moves its wrapper to _dyingThreads until OnRipperStopped
 * reports it gone, and no stream can start while its wrapper is dying. Manual, automatic,
 * wish-hunting and recording-timer starts go through StartItem, play-only starts through
 * StartPlay, and both may stop lower-priority streams to make room. A periodic DispatcherTimer
 * judges measured throughput and raises or lowers _maxAlowedBandwidth, adding or dropping
 * automatic streams to match.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using log4net;
using BelsaTra.Utils;
using AutoRip;
using TormeraPlayer.PlayerContext.Player;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// The timers are DispatcherTimers built with the default constructor, so their ticks run on
    /// the dispatcher of the thread that constructed this object, interleaved with the public calls
    /// that change the same lists.
    /// </summary>
    public class RipperManager : AutoRip.IRipperManagerLimits
    {
        /// <summary>
        /// Factory for wrappers. It stays null until SetRipManagerWrapper is called, and StartItem
        /// and StartPlay call CreateRippingWrapper on it, so it must be set before any stream is
        /// started.
        /// </summary>
        private AutoRip.IRipManagerWrapper ripManagerWrapper;

        RTBusinessLogic _bussinesLogic = null;

        #region Private members

        /// <summary>
        /// Built from the auto-rip threshold config. It supplies StartBandwidth, MaxBitrate,
        /// BandwidthIncrementStep, the tick interval for a given server count and the stop/start
        /// verdict on each tick.
        /// </summary>
        BandwidthThreshold _bandwidthThreshold = null;
        /// <summary>
        /// Its interval is recomputed from the running server count only when the timer is
        /// restarted; see StartBandwidthManagementTimer.
        /// </summary>
        DispatcherTimer _bandwidthSpanTimer;

        RTDataModel _radioDataModel = null;
        RipServerPickupMechanism _pickUpMechanism = null;
        /// <summary>
        /// Holds one entry per running stream, play-only ones included, so every bitrate sum and
        /// count property below also covers streams that are only being listened to.
        /// </summary>
        List<RTRippingItem> _rippingItems = null;
        /// <summary>
        /// Matched with _rippingItems by StreamUID; most lookups use FirstOrDefault, so at most one
        /// wrapper per stream is expected.
        /// </summary>
        List<IRippingWrapper> _runningThreads = null;
        /// <summary>
        /// Wrappers that were told to stop but whose stop has not yet been reported through
        /// OnRipperStopped. Every start path refuses a stream that is still here.
        /// </summary>
        List<IRippingWrapper> _dyingThreads = null;

        //Dispatcher stores ref to main dispather, created on constructor
        Dispatcher _mainDispatcher = null;
        /// <summary>
        /// Acts as a 10-second one-shot: OnRipperStopped starts it when the last server goes away,
        /// and its tick only stops it again.
        /// </summary>
        DispatcherTimer _stopReporterTimer = null;


        /// <summary>
        /// Its RipActive and RipPassive flags are set when StartItem starts a rip and cleared by
        /// OnRipperStopped once no servers remain.
        /// </summary>
        RipActionUpdater _tormeraAction = null;

        /// <summary>
        /// Set_AutoRip_Limits treats int.MaxValue as no limit. With the initial 0,
        /// Check_Automatic_UserLimits fails every stream (0 &lt; 0 is false) until limits are set.
        /// </summary>
        int _autoRip_serverLimit = 0;
        int _autoRip_bandwidthLimit = 0;
        /// <summary>
        /// The current bandwidth ceiling for all running streams. It starts at StartBandwidth, is
        /// lowered and raised by the bandwidth tick, and is recomputed by Set_AutoRip_Limits.
        /// </summary>
        int _maxAlowedBandwidth;

        /// <summary>
        /// The initial 0 makes StartListenEventHandler reject every stream with a positive bitrate
        /// until Set_WishHunting_Limits has been called.
        /// </summary>
        int _wishHuntingRip_serverLimit = 0;
        int _wishHuntingRip_bandwidthLimit = 0;

        bool _isAutomaticRunning = false;

        /// <summary>
        /// WMARunnginServers counts AAC+ and WMA streams together against this cap.
        /// </summary>
        readonly int MAX_WMA_THREADS = 3;

        /// <summary>
        /// TooManyItemsInQueue compares GetNumberOfActiveAutoRipsFromPPQ against this, and
        /// automatic filling stops once the count is exceeded.
        /// </summary>
        readonly int DONT_ADD_NEW_SERVER_QUEUE_ITEMS_LIMIT = 40;
        /// <summary>
        /// While this timer runs, a soft stop is in progress: streams end as their tracks finish,
        /// and the tick forces StopAutomatic when the time-out expires.
        /// </summary>
        DispatcherTimer _softStopTimer;

        private Dictionary<String, int> _mapForStartStopListenEvents = new Dictionary<string, int>(); // Key = streamUID, Value = counter
        /// <summary>
        /// Cooldown counter: a shouldStop verdict sets it to 2, and each later shouldStart verdict
        /// only counts it down until it is back to 0.
        /// </summary>
        private int _addCounterOnAutomatic = 0;
        #endregion

        public RipperManager(RTBusinessLogic bsLogic, RTDataModel dtModel, ITormeraInterfaces tormeraInterface)
        {
            _bussinesLogic = bsLogic;
            _radioDataModel = dtModel;
            // Reads the threshold config once here; later config changes do not reach this
            // instance.
            _bandwidthThreshold = new BandwidthThreshold(RSConfigWrapper.Instance.getAutoRipConfig().getRippingThresholdConfig());
            _tormeraAction = new RipActionUpdater();
            _dyingThreads = new List<IRippingWrapper>();
            _runningThreads = new List<IRippingWrapper>();
            _rippingItems = new List<RTRippingItem>();
            _pickUpMechanism = new RipServerPickupMechanism();
            // Dispatcher.FromThread returns null if the constructing thread has no dispatcher.
            _mainDispatcher = Dispatcher.FromThread(Thread.CurrentThread);

            _bandwidthSpanTimer = new DispatcherTimer();
            _bandwidthSpanTimer.Tick += bandwidthSpanTimer_Tick;
            // Automatic ripping begins under StartBandwidth as its ceiling; Set_AutoRip_Limits may
            // replace this later.
            _maxAlowedBandwidth = _bandwidthThreshold.StartBandwidth;

            _stopReporterTimer = new DispatcherTimer();
            _stopReporterTimer.Interval = new TimeSpan(0, 0, 10);
            _stopReporterTimer.Tick += stopReporterTimer_Tick;

            _softStopTimer = new DispatcherTimer();
            // The config value is read as minutes: TimeSpan(0, 5, 0), for example, is five
            // minutes.
            _softStopTimer.Interval = new TimeSpan(0, RSConfigWrapper.Instance.getAutoRipConfig().getSoftStopTimeOut(), 0);
            _softStopTimer.Tick += softStopTimer_Tick;
        }

        #region public methods/properties

        public bool IsAutomaticRunning
        {
            get { return _isAutomaticRunning; }
            set { _isAutomaticRunning = value; }
        }

        public bool IsSoftStopActive
        {
            // A soft stop ends when this timer stops, which happens in Stop_SoftStop,
            // StopAutomatic or OnRipperStopped.
            get { return _softStopTimer.IsEnabled; }
        }

        public int RunningBandwidth
        {
            get {
                // Sums the bitrate of every entry, play-only streams included, and returns 0 for
                // an empty list. Example: streams at 128 and 192 give 320.
                return _rippingItems.Select(itm => itm.StreamItem.Bitrate).Sum();
            }
        }

        public int AutomaticRunningBandwidth
        {
            get
            {
                return _rippingItems.Where(itm => itm.IsAutomatic)
                                       .Select(itm => itm.StreamItem.Bitrate).Sum();
            }
        }

        public int WishHuntingRunningBandwidth
        {
            get
            {
                return _rippingItems.Where(itm => itm.IsWishHunting)
                                       .Select(itm => itm.StreamItem.Bitrate).Sum();
            }
        }

        /// <summary>
        /// Leaves out streams flagged as just started through UpdateJustStarted, so the bandwidth
        /// tick does not judge throughput on streams that have barely begun.
        /// </summary>
        public int RunningBandwidthNotJustStarted
        {
            get
            {
                return _rippingItems.Where(itm => itm.IsJustStarted == false)
                                        .Select(itm => itm.StreamItem.Bitrate).Sum();
            }
        }

        public long TotalDownladedLastRefresh
        {
           
            get 
            {
                // Reading this property has side effects. It sums DownloadedLastRefresh, then
                // zeroes DownloadedBytes on every stream that is not just started. The bandwidth
                // tick reads it once per tick.
                var downloaded = _rippingItems.Select(itm => itm.DownloadedLastRefresh).Sum();
                _rippingItems.ForEach(itm => {
                    if (itm.IsJustStarted == false) {
                        itm.DownloadedBytes = 0;
                    }
                });
                return downloaded; 
            }
        }

        public int RunningServers
        {
            get { return _rippingItems.Count; }
        }

        public int NotJustStartedServersCount
        {
            get
            {
                return _rippingItems.Count(itm => itm.IsJustStarted == false);
            }
        }

        public int AutomaticRunningServers
        {
            get
            {
                return _rippingItems.Count(itm => itm.IsAutomatic);
            }
        }

        /// <summary>
        /// AAC+ and WMA streams share one count; FindNextServer and MustStopWMA compare it with
        /// MAX_WMA_THREADS.
        /// </summary>
        public int WMARunnginServers
        {
            get
            {
                return _rippingItems.Count(
                    itm => itm.StreamItem.StreamType == AutoRip.eStreamType.aacp_stream ||
                           itm.StreamItem.StreamType == AutoRip.eStreamType.wma_stream);
            }
        }

        public int WishhuntingRunningServers
        {
            get
            {
                return _rippingItems.Count(
                    itm => itm.IsWishHunting);
            }
        }

        public bool IsRoomFull
        {
            get { 
               
                // Full means reached, not exceeded. Example: a ceiling of 512 with streams at 384
                // and 128 gives 512 >= 512, so the room is full.
                if ((RunningBandwidth) >= (_maxAlowedBandwidth)) 
                    return true; 
                else 
                    return false; 
            }
        }

        #endregion

        #region timers
        /// <summary>
        /// Only ends the 10-second window; OnRipperStopped reads IsEnabled so it does not restart
        /// the timer while it is still running.
        /// </summary>
        private void stopReporterTimer_Tick(object sender, EventArgs e)
        {
            _stopReporterTimer.Stop();
        }

        /// <summary>
        /// The time-out forces the end: all automatic streams are killed even if their tracks have
        /// not finished. The true argument tells the business logic that the time-out ended it,
        /// whereas OnRipperStopped passes false.
        /// </summary>
        private void softStopTimer_Tick(object sender, EventArgs e)
        {
            StopAutomatic();
            _bussinesLogic.ShowSoftStopFinnishMessage(true);
        }

        void StopBandwidthManagementTimer()
        {
            if (_bandwidthSpanTimer.IsEnabled)
            {
                _bandwidthSpanTimer.Stop();
                // Clears the threshold's LastTime only when the timer was actually running, so a
                // repeated stop leaves it untouched.
                _bandwidthThreshold.LastTime = 0;
            }
        }

        void StartBandwidthManagementTimer()
        {
            if (_bandwidthSpanTimer.IsEnabled == false)
            {
                // Runs only when the timer is stopped, so callers that need the interval to follow
                // a new server count stop the timer first and then start it.
                TimeSpan timpespan = _bandwidthThreshold.GetTimerTickcount(RunningServers);
                _bandwidthSpanTimer.Interval = timpespan;
                _bandwidthSpanTimer.Start();
            }  
        }

        void bandwidthSpanTimer_Tick(object sender, EventArgs e)
        {
            // Judges throughput only over streams that are not just started. Reading
            // TotalDownladedLastRefresh here also resets their byte counters for the next period.
            BandwidthThreshold.eAction action = _bandwidthThreshold.CheckAction(RunningBandwidthNotJustStarted, TotalDownladedLastRefresh, NotJustStartedServersCount);
            if (action == BandwidthThreshold.eAction.shouldStop)
            {
                if (IsAutomaticRunning == true)
                {
                    // Dropping a stream on a stop verdict happens only when the automatic server
                    // limit is above 100 or exactly -1; int.MaxValue, the setter's no-limit value,
                    // passes this check.
                    if (_autoRip_serverLimit > 100 || _autoRip_serverLimit == -1)
                    {
                        RTRippingItem worstitem = FindWorstRunningItem();
                        if (worstitem != null &&
                            worstitem.IsListening == false)
                        {
                            // Kills the worst stream at any priority level, unless it is the one
                            // being listened to, and lowers the ceiling by its bitrate. Example: a
                            // ceiling of 1024 with a worst stream at 128 becomes 896.
                            KillItem(worstitem.StreamItem.StreamUID, eKillItemCode.span_timer);
                            _maxAlowedBandwidth -= worstitem.StreamItem.Bitrate;
                        }
                    }
                }
                // Set on every stop verdict, whether or not anything was killed, so the next two
                // start verdicts are skipped.
                _addCounterOnAutomatic = 2;
            }
            else if (action == BandwidthThreshold.eAction.shouldStart)
            {
                if (_addCounterOnAutomatic == 0)
                {
                    // Grows the ceiling only while it stays below MaxBitrate plus the current
                    // bandwidth. Example: a ceiling of 1000, a step of 128, MaxBitrate 320 and 800
                    // running give 1128 < 1120, which is false, so the ceiling stays at 1000.
                    if (_maxAlowedBandwidth + _bandwidthThreshold.BandwidthIncrementStep < (_bandwidthThreshold.MaxBitrate + RunningBandwidth))
                    {
                        _maxAlowedBandwidth += _bandwidthThreshold.BandwidthIncrementStep;
                    }

                    if (IsAutomaticRunning)
                    {
                        // During a soft stop no new automatic stream is added; the ceiling may
                        // still have grown above.
                        if (IsSoftStopActive == true)
                            return;

                        RTStreamItem bestItem = Find_Automatic_BestServer();
                        if (bestItem != null && TooManyItemsInQueue() == false)
                        {
                            // The timer is stopped around StartItemAutomatic and restarted
                            // afterwards, so the next interval follows the new server count.
                            StopBandwidthManagementTimer();
                            StartItemAutomatic(bestItem);
                            StartBandwidthManagementTimer();
                        }
                    }
                }

                if (_addCounterOnAutomatic > 0)
                    _addCounterOnAutomatic--;
            }
        }

        public void SetRipManagerWrapper(AutoRip.IRipManagerWrapper rm)
        {
            ripManagerWrapper = rm;
        }

        #endregion

        #region private methods

       
        //Check if a stream of the same station is in the list, Null if not found
        private RTRippingItem FindDuplicateItem(string stationUID)
        {
            // Used by FindNextServer to keep at most one stream per station running.
            RTRippingItem item = _rippingItems.FirstOrDefault(itm => itm.StreamItem.StationUID == stationUID);
            if (item != null)
                return item;
            else 
                return null;
        }

        private RTRippingItem FindRunningItem(string streamUid)
        {
            RTRippingItem item = _rippingItems.FirstOrDefault(itm => itm.StreamItem.StreamUID == streamUid);
            if (item != null)
                return item;
            else
                return null;
        }

        private RTRippingItem FindPlayingItem()
        {
            RTRippingItem item = _rippingItems.FirstOrDefault(itm => itm.IsListening == true);
            if (item != null)
                return item;
            else 
                return null;
        }

        private RTRippingItem FindWorstRunningItem()
        {
            string uid = string.Empty;
            var rPriorityManager = new RipPriorityManager();
            // Searches up to MAXPRIO_LEVEL with WMA stopping off. It returns null if the priority
            // manager's UID matches no running item.
            uid = rPriorityManager.GetWorstRunningItem(_rippingItems, RipPriorityManager.MAXPRIO_LEVEL, false);
            return _rippingItems.FirstOrDefault(itm => itm.StreamItem.StreamUID == uid);
        }

        private RTRippingItem FindWorstRunningItem(eRipMode ripMode)
        {
            string uid = string.Empty;
            var rPriorityManager = new RipPriorityManager();

            // Restricts the search to streams of the given mode, so limit changes for one mode
            // never kill streams of another. Modes without a branch here, such as recording_job,
            // keep the initial uid.
            if (ripMode == eRipMode.automatic)
            {
                uid = rPriorityManager.GetWorst_Automatic_RunningItem(_rippingItems);
            }
            else if (ripMode == eRipMode.manual || ripMode == eRipMode.manual_countinous)
            {
                uid = rPriorityManager.GetWorst_Manual_RunningItem(_rippingItems);
            }
            else if (ripMode == eRipMode.wishunting)
            {
                uid = rPriorityManager.GetWorst_WishHunting_RunningItem(_rippingItems);
            }

            return _rippingItems.FirstOrDefault(itm => itm.StreamItem.StreamUID == uid);
        }

        //try find next server that is not listening in running, add to dublicate list
        private RTStreamItem FindNextServer(int maxBitrate = -1)
        {
            RTStreamItem itm = null;
            // Each call consumes candidates from the pickup mechanism; skipped candidates are not
            // offered again until ResetIndex is called.
            while ((itm = _pickUpMechanism.GetNext()) != null)
            {
                // A maxBitrate of -1 means no bitrate cap; any other value drops candidates above
                // it.
                if (maxBitrate != -1 && itm.Bitrate > maxBitrate)
                {
                    continue;
                }

                if (FindRunningItem(itm.StreamUID) != null)
                    continue;

                if (FindDuplicateItem(itm.StationUID) != null)
                    continue;

                if (_dyingThreads.FirstOrDefault(witm => witm.StreamUID == itm.StreamUID) != null)
                    continue;

                if (_bussinesLogic.FailedSrvManager.IsServerFailed(itm.StreamUID) == true)
                    continue;

                // An AAC+ or WMA candidate is skipped once three such streams are running.
                if ((itm.StreamType == eStreamType.aacp_stream || itm.StreamType == eStreamType.wma_stream) &&
                                                      WMARunnginServers >= MAX_WMA_THREADS)
                    continue;

                return itm;
            }
            return null;
        }

        private bool CheckUserLimits(RTStreamItem itm, eRipMode ripMode)
        {

            // Manual and recording-timer modes have no user limits, so they always pass.
            if (ripMode == eRipMode.automatic)
            {
                return Check_Automatic_UserLimits(itm);
            }
            else if (ripMode == eRipMode.wishunting)
            {
                return Check_WishHunting_UserLimits(itm);
            }
            return true;
        }

        private bool Check_Automatic_UserLimits(RTStreamItem itm)
        {
            // Both conditions must hold. Example: a limit of 5 servers and 1000 bandwidth, with 3
            // automatic streams using 900, rejects a 128 stream because 900 + 128 = 1028 > 1000.
            if (AutomaticRunningServers < _autoRip_serverLimit &&
                            (AutomaticRunningBandwidth + itm.Bitrate) <= _autoRip_bandwidthLimit)
                return true;
            else
                return false;
        }

        private bool Check_WishHunting_UserLimits(RTStreamItem itm)
        {
            // The server side counts only wish-hunting streams, but the bandwidth side adds the
            // candidate to RunningBandwidth, the sum over every running stream.
            if (WishhuntingRunningServers < _wishHuntingRip_serverLimit &&
                                            (RunningBandwidth + itm.Bitrate) <= _wishHuntingRip_bandwidthLimit)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks only the server count; the bandwidth is checked later through
        /// Check_WishHunting_UserLimits.
        /// </summary>
        public bool ShouldITryStartWishHuntingItem()
        {
            return WishhuntingRunningServers < _wishHuntingRip_serverLimit;
        }

        private double RipModeToPriorityItemLevel(eRipMode ripMode, bool isItemFavorite)
        {
            var rPriorityManager = new RipPriorityManager();
            RipPriorityManager.ePriorityType itemRipType = RipPriorityManager.ePriorityType.none;
            bool manualItemWillRip = false;
            // Manual modes map to the manual type with manualItemWillRip set. Wish hunting and
            // recording jobs map to their own types, and automatic keeps the none type.
            switch (ripMode)
            {
                case eRipMode.manual:
                case eRipMode.manual_countinous:
                    itemRipType = RipPriorityManager.ePriorityType.manual;
                    manualItemWillRip = true;
                    break;
                case eRipMode.wishunting:
                    itemRipType = RipPriorityManager.ePriorityType.wishhunting;
                    manualItemWillRip = false;
                    break;
                case eRipMode.recording_job:
                    itemRipType = RipPriorityManager.ePriorityType.rectimer;
                    manualItemWillRip = false;
                    break;
            }

            return rPriorityManager.GetStartLevelPriority(itemRipType, isItemFavorite, manualItemWillRip);
        }

        private bool MakeRoom(eRipMode ripMode, RTStreamItem item)
        {
            var rPriorityManager = new RipPriorityManager();
            RipPriorityManager.ePriorityType itemRipType = RipPriorityManager.ePriorityType.none;
            bool manualItemWillRip = false;
            switch (ripMode)
            {
                case eRipMode.manual:
                case eRipMode.manual_countinous:
                    itemRipType = RipPriorityManager.ePriorityType.manual;
                    manualItemWillRip = true;
                    break;
                case eRipMode.wishunting:
                    itemRipType = RipPriorityManager.ePriorityType.wishhunting;
                    manualItemWillRip = false;
                    break;
                case eRipMode.recording_job:
                    itemRipType = RipPriorityManager.ePriorityType.rectimer;
                    manualItemWillRip = false;
                    break;
            }

            // Keeps removing streams while the new stream does not fit under the ceiling, or while
            // it is AAC+ or WMA and exactly three such streams run.
            while (((RunningBandwidth + item.Bitrate) > _maxAlowedBandwidth) || 
                                                this.MustStopWMA(item) == true)
            {
                bool mustStopWMA = false;
                // Only a manual start asks the priority manager to favour stopping an AAC+ or WMA
                // stream.
                if (itemRipType == RipPriorityManager.ePriorityType.manual)
                {
                    mustStopWMA = this.MustStopWMA(item);
                }
                // The level depends only on the new stream's type and favourite flag, so it is the
                // same on every pass; only the running list shrinks.
                var getMaxReplacedLevel = rPriorityManager.GetStartLevelPriority(itemRipType, item.IsFavorite, manualItemWillRip);
                var itemUid = rPriorityManager.GetWorstRunningItem(_rippingItems, getMaxReplacedLevel, mustStopWMA);
                var replaced = FindRunningItem(itemUid);

                // No stream of a low enough priority is left. Streams killed on earlier passes
                // stay killed although the start fails.
                if (replaced == null)
                {
                    return false;
                }

                // KillItem removes the stream from _rippingItems, so the next loop test sees less
                // bandwidth and one fewer WMA stream.
                KillItem(replaced.StreamItem.StreamUID, eKillItemCode.start_new_server);
            }
            return true;
        }

        public bool StartRecTimerItem(RecordingTimerJob recJob)
        {
            // A job without a stream item fails at once, with status failed and stop code unknown.
            if (recJob.StreamItem == null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO,
                    string.Format("StartRecTimerItem falied becuase ServerItem is null ( streamID={0} )", recJob.StreamUID));

                recJob.RecordingStatus = eRecordingTimerStatus.failed;
                recJob.StopCode = eRecordingTimerStopCode.unknown;
                return false;
            }

            if (_dyingThreads.FirstOrDefault(ditm => ditm.StreamUID == recJob.StreamUID) != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO,
                    string.Format("StartRecTimerItem falied becuase streamID={0} is dying", recJob.StreamUID));
                return false;
            }

            RTRippingItem foundRunning = FindRunningItem(recJob.StreamUID);
            if (foundRunning != null)
            {
                // The stream already serves a recording timer, so a second job on it is refused
                // with server_running.
                if (foundRunning.IsRecordingTimer == true)
                {
                    recJob.RecordingStatus = eRecordingTimerStatus.failed;
                    recJob.StopCode = eRecordingTimerStopCode.server_running;
                    return false;
                }
                else 
                {
                    // The stream is already running for another reason, so the job attaches to it
                    // without making room; the wrapper is switched to recording-timer mode.
                    foundRunning.IsRecordingTimer = true;
                    foundRunning.IsDownloading = true;
                    recJob.StopCode = eRecordingTimerStopCode.none;
                    recJob.RecordingStatus = eRecordingTimerStatus.running;
                    var riptem = _runningThreads.FirstOrDefault(itm => itm.StreamUID == recJob.StreamUID);
                    if (riptem != null)
                    {
                        riptem.SetRecordingTimer();
                    }
                    return true;
                }
            }
            else 
            {
                // Any false from StartItem, whether the item is invalid, dying or there is no
                // room, is reported as bandwidth_limit.
                bool ret = StartItem(recJob.StreamItem, eRipMode.recording_job, recJob.Comment);
                if (ret == false)
                {
                    recJob.RecordingStatus = eRecordingTimerStatus.failed;
                    recJob.StopCode = eRecordingTimerStopCode.bandwidth_limit;
                }
                else 
                {
                    var ritem = FindRunningItem(recJob.StreamItem.StreamUID);
                    if (ritem != null)
                    {
                        ritem.IsRecordingTimer = true;
                    }
                    recJob.StopCode = eRecordingTimerStopCode.none;
                    recJob.RecordingStatus = eRecordingTimerStatus.running;
                }
                return ret;
            }
        }

        private bool StartItem(RTStreamItem item, eRipMode ripMode, string recordingJobComment = null)
        {
            // Both manual modes skip MakeRoom, so a manual start can exceed the bandwidth ceiling
            // and the WMA cap in MakeRoom.
            bool continous_enabled = (ripMode == eRipMode.manual || ripMode == eRipMode.manual_countinous);
            
            if (item.IsInvalidServerItem())
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, 
                    string.Format("StartItem failed item is invalid streamId={0}, ripMode={1}", item.StreamUID, ripMode));
                return false;
            }

            if (_dyingThreads.FirstOrDefault(ditm => ditm.StreamUID == item.StreamUID) != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, 
                    string.Format("StartItem falied becuase streamID={0} is dying", item.StreamUID));
                return false;
            }

            if (continous_enabled == false)
            {
                if (MakeRoom(ripMode, item) == false)
                {
                    return false;
                }
            }
        
            // The timer is stopped before the stream is added, so the restart below computes its
            // interval with the new server count.
            StopBandwidthManagementTimer();
            //item can run, to the job
            RTRippingItem runningItem = new RTRippingItem(item);
            IRippingWrapper newWrapper = ripManagerWrapper.CreateRippingWrapper(runningItem);
            runningItem.IsDownloading = true;

            // The mode decides both the running item's flags and how the wrapper starts. An
            // unknown mode leaves the wrapper created but not started, although it is still added
            // below.
            switch (ripMode)
            { 
                case eRipMode.manual:
                    newWrapper.StartManual(false);
                    runningItem.IsContinous = false;
                    runningItem.IsManual = true;
                    break;
                case eRipMode.manual_countinous:
                    runningItem.IsContinous = true;
                    runningItem.IsManual = true;
                    newWrapper.StartManual(true);
                    break;
                case eRipMode.automatic:
                    runningItem.IsAutomatic = true;
                    newWrapper.StartAutomatic();
                    break;
                case eRipMode.wishunting:
                    runningItem.IsWishHunting = true;
                    newWrapper.Start_NEW_WishHunting(item.extendedStreamData);
                    break;
                case eRipMode.recording_job:
                    newWrapper.StartRecordingTimer(recordingJobComment);
                    runningItem.IsRecordingTimer = true;
                    break;
                default:
                    break;
            }

            // The wrapper and the item are added together, so the item's StreamUID finds its
            // wrapper in _runningThreads from now on.
            _runningThreads.Add(newWrapper);
            _rippingItems.Add(runningItem);
            _radioDataModel.AddRunningItems(runningItem);

            // At least the stream just added is running, so this restarts the timer every time.
            if (RunningServers > 0)
            {
                StartBandwidthManagementTimer();
            }

            _tormeraAction.RipPassive = true;
            _tormeraAction.RipActive = true;
        

            return true;
        }


        private bool MustStopWMA(RTStreamItem srvToStart)
        {
            // Tests for exactly MAX_WMA_THREADS rather than at least that many.
            if ((srvToStart.StreamType == eStreamType.aacp_stream ||
                     srvToStart.StreamType == eStreamType.wma_stream) &&
                                         MAX_WMA_THREADS == WMARunnginServers)
                return true;
            else
                return false;
        }

        #endregion

        #region METHODS THAT CALLS FROM JABBER INTERFACE -  Provider for  Wishhunting requests and Events

        public void StartListenEventHandler(jData.broadcaststream.radio.ExtendedStreambase streamData)
        {
            // Counts listeners per stream in _mapForStartStopListenEvents. The first start event
            // of a stream may start a wish-hunting rip, later events only raise the count, and
            // StopListenEventHandler stops the stream when the count falls back to 0.
            Logger.qaBroadcastStreamLog.DebugFormat("Begin StartListenEventHandler streamUID={0}", streamData.streamUID);
            RTStreamItem item = new RTStreamItem();
            item.initFromExtendedStreamBase(streamData);

            // A stream whose own bitrate is above the wish-hunting bandwidth limit can never fit,
            // so it is dropped before any counting.
            if (_wishHuntingRip_bandwidthLimit < item.Bitrate)
            {
                Logger.Instance().WriteLog(LogLevels.logDEBUG,
                    string.Format("StartListenEventHandler falied becuase bitrate ({0}) for streamID={1} is higher than selected bandwidth", item.Bitrate, item.StreamUID));
                return;
            }

            // A stream already counted takes its next listener whatever the limits say.
            if (!_mapForStartStopListenEvents.ContainsKey(streamData.streamUID) && Check_WishHunting_UserLimits(item) == false)
            {
                Logger.Instance().WriteLog(LogLevels.logDEBUG,
                    string.Format("StartListenEventHandler falied becuase there is not enough space: streamID={0}", item.StreamUID));
                return;
            }

            if (_dyingThreads.FirstOrDefault(ditm => ditm.StreamUID == item.StreamUID) != null)
            {
                Logger.Instance().WriteLog(LogLevels.logDEBUG, 
                    string.Format("StartListenEventHandler falied becuase streamID={0} is dying", item.StreamUID));
                return;
            }

            
            
            int val = 0;
            // Only the first event of a stream starts anything, and only if the stream is not
            // running yet, for example as a manual rip.
            if (_mapForStartStopListenEvents.TryGetValue(streamData.streamUID, out val) == false)
            {
                RTRippingItem foundRunning = FindRunningItem(streamData.streamUID);
                if (foundRunning == null)
                {
                    item.MetaTags = true;
                    // The result of StartItem is not checked; the listener is counted below either
                    // way.
                    StartItem(item, eRipMode.wishunting);
                }
            }

            // Example: two start events for one stream leave a count of 2; the first stop event
            // lowers it to 1 and the second calls StopDownloading.
            val++;
            _mapForStartStopListenEvents[streamData.streamUID] = val;
            Logger.qaBroadcastStreamLog.DebugFormat("End StartListenEventHandler streamUID={0}, count={1}", 
                                                                               streamData.streamUID, val);
        }

        public void StopListenEventHandler(string streamUID)
        {
            int val = 0;
            // Stop events for a stream without a count change nothing and are only logged.
            if (_mapForStartStopListenEvents.TryGetValue(streamUID, out val) == true)
            {
                val -= 1;
                if (val == 0)
                {
                    // Runs even if the stream was already running, for example manually, before
                    // its first start event, because the count was created for it then.
                    StopDownloading(streamUID, eKillItemCode.stop_event_from_server);
                    _mapForStartStopListenEvents.Remove(streamUID);
                }
                else 
                {
                    _mapForStartStopListenEvents[streamUID] = val;
                }
            }
            Logger.qaBroadcastStreamLog.DebugFormat("StopListenEventHandler streamUID={0}, count={1}", streamUID, val);
        }

        private void SetRippingWrapperAsManualRipping(string streamUID, bool continous)
        {
            var runringthread = _runningThreads.FirstOrDefault(itm => itm.StreamUID == streamUID);
            if (runringthread != null)
            {
                runringthread.SetManual(continous);
            }
        }

        public bool StartItemManual(RTStreamItem item, bool continous)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "StartItemManual streamID=" + item.StreamUID);
            if (_dyingThreads.FirstOrDefault(ditm => ditm.StreamUID == item.StreamUID) != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO,
                    string.Format("StartItemManual falied becuase streamID={0} is dying", item.StreamUID));
                return false;
            }

            RTRippingItem foundRunning = FindRunningItem(item.StreamUID);
            // A play-only stream is turned into a manual rip in place: no new wrapper is made and
            // no room is cleared.
            if (foundRunning != null && foundRunning.IsListening == true && foundRunning.IsDownloading == false)
            {
                foundRunning.IsDownloading = true;
                foundRunning.IsManual = true;
                SetRippingWrapperAsManualRipping(foundRunning.StreamItem.StreamUID, continous);
                foundRunning.IsContinous = continous;
                _radioDataModel.UpdateRunningItem(foundRunning);
                _bussinesLogic.ListSelectionChanged();
                return true;
            }
            else if (foundRunning != null && foundRunning.IsDownloading == true)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO,
                    string.Format("SKIP StartItemManual becuase streamID={0} is already running", item.StreamUID));
                return false;
            }

            // A new manual stream goes through StartItem, which skips MakeRoom for manual modes.
            return StartItem(item, continous == true ? eRipMode.manual_countinous : eRipMode.manual);
        }

        private bool TooManyItemsInQueue()
        {
            // True only when the count is above 40; a count of exactly 40 still allows new
            // automatic streams.
            if (_bussinesLogic.ManagedRadioBussinessLogic.GetNumberOfActiveAutoRipsFromPPQ() > DONT_ADD_NEW_SERVER_QUEUE_ITEMS_LIMIT)
                return true;
            return false;
        }

        private bool StartItemAutomatic(RTStreamItem item )
        {
            // A stream whose own bitrate is above the automatic bandwidth limit is refused here,
            // before StartItem.
            if (_autoRip_bandwidthLimit < item.Bitrate)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO,
                    string.Format("StartItemAutomatic falied becuase bitrate ({0}) for streamID={1} is higher than selected bandwidth", item.Bitrate, item.StreamUID));
                return false;
            }
            
            return StartItem(item, eRipMode.automatic);
        }

        //called from main
        public bool StartPlay(RTStreamItem item)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "StartPlay stream_id=" + item.StreamUID);
            // Pressing play on the stream that is already playing stops it and returns false, so
            // the call toggles playback.
            if (_dyingThreads.FirstOrDefault(ditm => ditm.StreamUID == item.StreamUID) != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO,
                    string.Format("StartPlay falied becuase streamID={0} is dying", item.StreamUID));
                return false;
            }

            //if playing -> switch.
            RTRippingItem foundPlayingOrNull = FindPlayingItem();
            // Only one stream is played at a time, so any stream that is playing is stopped first,
            // even when the new request is for a different stream.
            if (foundPlayingOrNull != null)
            {
                StopPlay();
                if (foundPlayingOrNull.StreamItem.StreamUID.Equals(item.StreamUID))
                    return false;
            }


            RTRippingItem foundRunning = FindRunningItem(item.StreamUID);
            if (foundRunning != null)
            {
                //found running item, it can be downloading or listening, set the item to play if it's donwloding
                if (foundRunning.IsDownloading == true && foundRunning.IsListening == false)
                {
                    // A stream already being ripped starts playing through its existing wrapper;
                    // no extra bandwidth is needed.
                    IRippingWrapper riptem = _runningThreads.FirstOrDefault(itm => itm.StreamUID == item.StreamUID);
                    if (riptem != null)
                    {
                        riptem.SetPlay(true);
                    }
                    foundRunning.IsListening = true;
                    _radioDataModel.UpdateRunningItem(foundRunning);
                    _bussinesLogic.OnPlayStarted(item.StreamUID);
                }
                else if (foundRunning.IsActive == false)
                {
                    // The timer is stopped here; the restart at the end of the method gives it an
                    // interval for the reduced server count.
                    StopBandwidthManagementTimer();
                    // This branch is for a stream that is found but not active. When the room is
                    // full, the currently playing stream is dropped first, then streams are
                    // cleared by priority until there is room.
                    if (IsRoomFull)
                    {
                        //try to remove playing only stream, find PlayingItem again
                        if (foundPlayingOrNull != null)
                        {
                            KillItem(foundPlayingOrNull.StreamItem.StreamUID, eKillItemCode.start_new_server);
                        }

                        var rPriorityManager = new RipPriorityManager();
                        bool wmaMustStop;
                        wmaMustStop = MustStopWMA(item);
                        // Only enough servers to free room are killed; the loop also ends when no
                        // running item is left to remove.
                        while (IsRoomFull)
                        {
                            var itemUid = rPriorityManager.GetWorstRunningItem(_rippingItems, 
                                RipPriorityManager.MAXPRIO_LEVEL, wmaMustStop);
                            var replaced = FindRunningItem(itemUid);
                            if (replaced != null)
                            {
                                KillItem(replaced.StreamItem.StreamUID, eKillItemCode.start_new_server);
                            }
                            else break;
                        }
                        
                    }
                }
            }
            else
            {
                // A stream that is not running starts play-only. It skips MakeRoom and the user
                // limits, but its bitrate then counts toward RunningBandwidth.
                RTRippingItem newitem = new RTRippingItem(item);
                IRippingWrapper wrapper = ripManagerWrapper.CreateRippingWrapper(newitem);
                // If the factory returns no wrapper, nothing is added and the method still returns
                // true.
                if (wrapper != null)
                {
                    newitem.IsListening = true;
                    wrapper.StartPlayOnly();
                    _bussinesLogic.OnPlayStarted(item.StreamUID);
                    _runningThreads.Add(wrapper);
                    _rippingItems.Add(newitem);
                    _radioDataModel.AddRunningItems(newitem);
                }
            }

            // Restarts the timer only if it was stopped above or had never been started; a running
            // timer keeps its interval.
            if (RunningServers > 0)
            {
                StartBandwidthManagementTimer();
            }

            return true;
        }

        #endregion
        #region METHODS THAT CALLS FROM RADIO BUSINGE LOGIC INTERFACE (Calls off)
        private bool IsAutomaticUserLimitFull
        {
            get 
            {
                // A bandwidth limit takes precedence: when one is set, the server limit is
                // ignored. Example: a limit of 1000 and a limit of 2 servers, with 3 automatic
                // streams using 600, is not full.
                if (_autoRip_bandwidthLimit != int.MaxValue)
                {
                    if (AutomaticRunningBandwidth >= _autoRip_bandwidthLimit)
                        return true;
                }
                else if (_autoRip_serverLimit != int.MaxValue)
                {
                    if (AutomaticRunningServers >= _autoRip_serverLimit)
                        return true;
                }

                return false; 
            }
        }

        private int GetMaxBitrateForAutomaticServer()
        {
            // Example: an automatic bandwidth limit of 1000, no server limit, 600 automatic, a
            // ceiling of 900 and 700 running overall give 400, then Math.Min(900 - 700, 400) =
            // 200.
            int ret_bitrate = -1;
            if (_autoRip_bandwidthLimit != int.MaxValue)
            {
                ret_bitrate = _autoRip_bandwidthLimit - AutomaticRunningBandwidth;
            }

            if (_autoRip_serverLimit != int.MaxValue)
            {
                // When a server limit is set it overrides the bandwidth-limit result, so with both
                // limits set the ceiling decides the cap.
                ret_bitrate = _maxAlowedBandwidth - AutomaticRunningBandwidth;
            }

            if (_autoRip_serverLimit == int.MaxValue && _autoRip_bandwidthLimit == int.MaxValue)
            {
                ret_bitrate = _maxAlowedBandwidth - RunningBandwidth;
            }
            // The result is never above the free room under the ceiling, and it can be 0 or
            // negative when the room is already full.
            ret_bitrate = Math.Min(_maxAlowedBandwidth - RunningBandwidth, ret_bitrate);

            return ret_bitrate;
        }

        //Automatic pickup mechanizm
        private RTStreamItem Find_Automatic_BestServer(bool resetSearchIndex=true)
        {
            RTStreamItem bestItem = null;

            // Fill_Automatic_Room passes false after resetting once itself, so each call resumes
            // the scan where the previous one stopped instead of offering the same rejected
            // candidates again.
            if (resetSearchIndex)
            {
                _pickUpMechanism.ResetIndex();
            }

            // The bitrate cap is recomputed for every candidate, so each start shrinks the cap for
            // the following ones.
            while ((!IsAutomaticUserLimitFull) && (!IsRoomFull) && (bestItem = FindNextServer(GetMaxBitrateForAutomaticServer())) != null)
            {
                // A candidate that passes FindNextServer can still break the automatic server or
                // bandwidth limit; it is skipped and the scan goes on.
                if (Check_Automatic_UserLimits(bestItem) == false)
                {
                    continue;
                }

                return bestItem;
            }

            return null;
        }

        //Automatic pickup mechanizm
        void Fill_Automatic_Room()
        {
            RTStreamItem bestItem = null;
            if (IsAutomaticRunning == true && IsSoftStopActive == false)
            {
                _pickUpMechanism.ResetIndex();

                // Starts candidates one by one until none fits or the queue count passes its
                // limit. A failed StartItemAutomatic does not end the loop, because the scan has
                // already moved past that candidate.
                while ((bestItem = Find_Automatic_BestServer(false)) != null &&
                                                 TooManyItemsInQueue() == false)
                {
                    StartItemAutomatic(bestItem);  
                }
            }
        }

        //will NOT Kill stream that are being ripped at current where the car was stopped by the user!
        public void StartAutomatic(List<RTStreamItem> src)
        {
            // Streams that are already running keep going; only the pickup source and the
            // failed-server list are replaced.
            IsAutomaticRunning = true;
            _tormeraAction.RipPassive = true;

            _bussinesLogic.FailedSrvManager.ClearFaliedServerList();

            _pickUpMechanism.InitSource(src);
            StopBandwidthManagementTimer();
            Fill_Automatic_Room();

            // StartItem restarts the timer after each start, and the timer was stopped just above,
            // so it is off here only when nothing was started. This branch is therefore taken when
            // streams were already running but none was added.
            if (RunningServers > 0 && _bandwidthSpanTimer.IsEnabled == false)
            {
                _radioDataModel.RippingButtonState = EnumRippingButtonState.StateCollapseAll_ProgramRipping;
            }
            else
            {
                _radioDataModel.RippingButtonState = EnumRippingButtonState.StateRippingAll;
                // RipPassive is cleared here even if StartItem set it during the fill.
                _tormeraAction.RipPassive = false;
            }

            StartBandwidthManagementTimer();
        }

        private void KillItem(string streamUID, eKillItemCode stopCode)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("KillItem id={0}, stopCode={1}", streamUID, stopCode));
            // The dying check only logs; the kill still goes ahead.
            if (_dyingThreads.FirstOrDefault(ditm => ditm.StreamUID == streamUID) != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, 
                    string.Format("KillItem falied becuase streamID={0} is dying", streamUID));
            }

            RTRippingItem foundRunning = FindRunningItem(streamUID);
            if (foundRunning != null)
            {
                IRippingWrapper wrapper = _runningThreads.FirstOrDefault(itm => itm.StreamUID == streamUID);
                if (wrapper != null)
                {
                    // The wrapper is told to stop before the flags are cleared, and it reports the
                    // end later through OnRipperStopped.
                    wrapper.Stop((int)stopCode);
                }
                
                if (foundRunning.IsListening == true)
                {
                    foundRunning.IsListening = false;
                    if (wrapper != null)
                    {
                        wrapper.SetPlay(false);
                    }
                    _bussinesLogic.OnPlayStopped(streamUID);
                }

                // IsAutomatic and IsManual are left as they are; only the download, continuous,
                // recording-timer and wish-hunting flags are cleared.
                foundRunning.IsDownloading = false;
                foundRunning.IsContinous = false;
                foundRunning.IsRecordingTimer = false;
                foundRunning.IsWishHunting = false;
                _radioDataModel.UpdateRunningItem(foundRunning);
                // The item leaves the running list at once, so bandwidth and count properties drop
                // before OnRipperStopped arrives.
                _rippingItems.Remove(foundRunning);
                
                if (wrapper != null)
                {
                    _runningThreads.Remove(wrapper);
                    // The dying wrapper blocks any restart of this stream until OnRipperStopped
                    // removes it.
                    _dyingThreads.Add(wrapper);
                }
            }
        }

        public void StopWishHuntingStream(string streamUID)
        {
            if (_dyingThreads.FirstOrDefault(ditm => ditm.StreamUID == streamUID) != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO,
                    string.Format("StopWishHuntingStream falied becuase streamID={0} is dying", streamUID));
                return;
            }

            RTRippingItem foundRunning = FindRunningItem(streamUID);
            if (foundRunning != null)
            {
                // Only a wish-hunting stream that nobody is listening to is stopped; a played
                // stream keeps running.
                if (foundRunning.IsWishHunting == true && foundRunning.IsListening == false)
                {
                    Logger.Instance().WriteLog(LogLevels.logINFO, "StopWishHuntingStream id=" + streamUID);
                    IRippingWrapper wrapper = _runningThreads.FirstOrDefault(itm => itm.StreamUID == streamUID);
                    foundRunning.IsDownloading = false;
                    foundRunning.IsWishHunting = false;
                    foundRunning.IsRecordingTimer = false;
                    foundRunning.IsContinous = false;
                    wrapper.Stop((int)eKillItemCode.wish_ended);
                    _rippingItems.Remove(foundRunning);
                    _runningThreads.Remove(wrapper);
                    _dyingThreads.Add(wrapper);
                    _radioDataModel.UpdateRunningItem(foundRunning);
                    _bussinesLogic.ListSelectionChanged();
                }
            }
        }

        public void StopDownloading(string streamUID, eKillItemCode killCode = eKillItemCode.user_request)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "StopDownloading id=" + streamUID);
            if (_dyingThreads.FirstOrDefault(ditm => ditm.StreamUID == streamUID) != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO,
                    string.Format("StopDownloading falied becuase streamID={0} is dying", streamUID));
                return;
            }

            RTRippingItem foundRunning = FindRunningItem(streamUID);
            if (foundRunning != null)
            {
                IRippingWrapper wrapper = _runningThreads.FirstOrDefault(itm => itm.StreamUID == streamUID);

                foundRunning.IsDownloading = false;
                foundRunning.IsWishHunting = false;
                foundRunning.IsRecordingTimer = false;
                foundRunning.IsContinous = false;

                // A stream that is being listened to is not stopped. Its wrapper switches to
                // play-only, and the item stays in the lists and keeps counting its bitrate.
                if (foundRunning.IsListening == true)
                {
                    wrapper.SwitchPlayOnly();
                }
                else
                {
                    wrapper.Stop((int)killCode);
                    _rippingItems.Remove(foundRunning);
                    _runningThreads.Remove(wrapper);
                    _dyingThreads.Add(wrapper);
                }

                _radioDataModel.UpdateRunningItem(foundRunning);
                _bussinesLogic.ListSelectionChanged();
            }
        }

        public void StopPlay()
        {
            // At most one stream is expected to be playing; FindPlayingItem takes the first one
            // flagged as listening.
            RTRippingItem foundRunningOrNull = FindPlayingItem();
            if (foundRunningOrNull != null)
            {
                if (_dyingThreads.FirstOrDefault(ditm => ditm.StreamUID == foundRunningOrNull.StreamItem.StreamUID) != null)
                {
                    Logger.Instance().WriteLog(LogLevels.logINFO,
                        string.Format("StopPlay falied becuase streamID={0} is dying", foundRunningOrNull.StreamItem.StreamUID));
                }

                foundRunningOrNull.IsListening = false;
                _radioDataModel.UpdateRunningItem(foundRunningOrNull);
                _bussinesLogic.OnPlayStopped(foundRunningOrNull.StreamItem.StreamUID);
                IRippingWrapper wrapper = _runningThreads.FirstOrDefault(itm => itm.StreamUID == foundRunningOrNull.StreamItem.StreamUID);
                // A stream that was only played, not ripped, has nothing left to do and is stopped
                // and moved to the dying list.
                if (foundRunningOrNull.IsDownloading == false)
                {
                    _rippingItems.Remove(foundRunningOrNull);
                    wrapper = _runningThreads.FirstOrDefault(itm => itm.StreamUID == foundRunningOrNull.StreamItem.StreamUID);
                    if (wrapper != null)
                    {
                        wrapper.Stop((int)(eKillItemCode.user_request));
                        _runningThreads.Remove(wrapper);
                        _dyingThreads.Add(wrapper);
                    }
                }

                // For a play-only item, wrapper has already been stopped and moved to the dying
                // list at this point.
                if (wrapper != null)
                {
                    wrapper.SetPlay(false);
                }
            }
        }

        private void StopServerList(List<RTRippingItem> lst)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "StopServerList count=" + lst.Count);
            // Each stream is stopped with the user_request code through StopDownloading, so played
            // streams fall back to play-only.
            foreach (RTRippingItem srv in lst)
            {
                StopDownloading(srv.StreamItem.StreamUID);
            }
        }

        public void StopAll()
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "StopAll");

            // The soft stop is ended first, so StopAutomatic finds no active soft-stop timer.
            // Wish-hunting streams are not stopped here; StopWishHunting_OnExit and
            // StopWishHunting_OnSessionChanged handle those.
            Stop_SoftStop();
            StopPlay();
            StopRecoringTimers();
            StopAutomatic();
            StopManual();
        }

        public void StopRecoringTimers()
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "StopRecoringTimers");
            // ToList takes a copy, because KillItem removes items from _rippingItems and
            // enumerating the live list while it changes would throw.
            List<RTRippingItem> recordingItems = _rippingItems.Where(itm => itm.IsRecordingTimer == true ).ToList();

            foreach (RTRippingItem itm in recordingItems)
            {
                KillItem(itm.StreamItem.StreamUID, eKillItemCode.user_request);
            }
        }

        public void StopAutomatic()
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "StopAutomatic");
            _radioDataModel.RippingGenre = null;

            if (IsSoftStopActive == true)
            {
                _softStopTimer.Stop();
            }

            // The flag is cleared before any kill, so a later Fill_Automatic_Room, for example
            // from OnRipperStopped, starts no new automatic stream.
            IsAutomaticRunning = false;
            List<RTRippingItem> autoItems = _rippingItems.Where(itm => itm.IsAutomatic == true).ToList();

            foreach (RTRippingItem itm in autoItems)
			{
                KillItem(itm.StreamItem.StreamUID, eKillItemCode.user_request);
            }

            _bussinesLogic.UpdateUIHelperOnStopAutomatic();
        }

        public void StopManual()
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "StopManual");
            List<RTRippingItem> manualItem = _rippingItems.Where(itm => itm.IsManual == true ).ToList();

            foreach (RTRippingItem itm in manualItem)
            {
                KillItem(itm.StreamItem.StreamUID, eKillItemCode.user_request);
            }
        }

        public void StopWishHunting_OnExit()
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "StopWishHunting_OnExit");
            List<RTRippingItem> wishItems = _rippingItems.Where(itm => itm.IsWishHunting == true ).ToList();

            foreach (RTRippingItem itm in wishItems)
            {
                KillItem(itm.StreamItem.StreamUID, eKillItemCode.user_request);
            }
        }

        public void StopWishHunting_OnSessionChanged()
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "StopWishHunting_OnSessionChanged");
            List<RTRippingItem> wishItems = _rippingItems.Where(itm => itm.IsWishHunting == true ).ToList();
            
            foreach (RTRippingItem itm in wishItems)
            {
                KillItem(itm.StreamItem.StreamUID, eKillItemCode.session_changed);
            }
        }

        public void Start_SoftStop()
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "Start_SoftStop, IsSoftStopActive=" + IsSoftStopActive);
            if (IsSoftStopActive == false)
            {
                _radioDataModel.RippingButtonState = EnumRippingButtonState.StateSoftStop;
                _softStopTimer.Start();
                // Streams without a valid track are stopped now, whatever their mode. The others
                // run on until OnTrackDone kills them or the soft-stop timer fires.
                List<RTRippingItem> lst = _rippingItems.Where(itm => itm.HasValidTrack == false).ToList();
                StopServerList(lst);
            }
        }

        public void Stop_SoftStop()
        {
            _softStopTimer.Stop();
            _radioDataModel.RippingButtonState = EnumRippingButtonState.StateCollapseAll_ProgramRipping;
        }

        public void OnRipperStopped(string streamUID, int stopCode)
        {
            

            RTRippingItem foundRunning = FindRunningItem(streamUID);
            if (foundRunning != null)
            {
                // The item may already have been removed by KillItem; the lookup then finds
                // nothing and this step is skipped.
                foundRunning.SetStopped();
                _rippingItems.Remove(foundRunning);
            }

            IRippingWrapper wrapper = _runningThreads.FirstOrDefault(itm => itm.StreamUID == streamUID);
            Logger.Instance().WriteLog(LogLevels.logINFO, "OnRipperStopped id=" + streamUID);

            if (wrapper != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "OnRipperStopped FOUND on running Items id=" + streamUID);
                _runningThreads.Remove(wrapper);
            }

            // A stopped wrapper is dropped from both lists, so the stream can be started again
            // afterwards.
            wrapper = _dyingThreads.FirstOrDefault(itm => itm.StreamUID == streamUID);
            if (wrapper != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "OnRipperStopped FOUND on _dyingThreads Items id=" + streamUID);
                _dyingThreads.Remove(wrapper);
                wrapper = null;
            }

            // A stop caused by the bandwidth tick does not refill the room, so the slot it just
            // freed is not taken again at once. Other stops refill while the ceiling is above the
            // running bandwidth.
            if ((stopCode != (int)eKillItemCode.span_timer) &&
                                       _maxAlowedBandwidth > RunningBandwidth)
            {
                Fill_Automatic_Room();
            }

            // A soft stop ends by itself once the last automatic stream is gone; false tells the
            // business logic that the time-out did not end it.
            if (IsSoftStopActive == true)
            {
                if (IsAutomaticRunning == true && AutomaticRunningServers == 0)
                {
                    //Stop automatic.
                    IsAutomaticRunning = false;
                    _softStopTimer.Stop();
                    _bussinesLogic.UpdateUIHelperOnStopAutomatic();
                    _bussinesLogic.ShowSoftStopFinnishMessage(false);
                }
            }

            // With no servers left, the action flags are cleared and the 10-second stop window
            // starts, unless it is already running.
            if (RunningServers == 0)
            {
                _tormeraAction.RipActive = false;
                _tormeraAction.RipPassive = false;
                if (_stopReporterTimer.IsEnabled == false)
                {
                     _stopReporterTimer.Start();
                }
            }
            // The timer is stopped and started again so its interval follows the smaller server
            // count.
            if(RunningServers > 0)
            {
                StopBandwidthManagementTimer();
                StartBandwidthManagementTimer();
            }

            _bussinesLogic.ListSelectionChanged();
        }

        public void OnTrackDone(string streamUID)
        {
            // During a soft stop any stream is killed when its track finishes, not only automatic
            // ones.
            if (IsSoftStopActive == true)
            {
                KillItem(streamUID, eKillItemCode.soft_stop);
            }
        }

        #endregion

        void UpdateMaxAllwoedBandwidth()
        {
        }

        #region Set Limits

        public void Set_WishHunting_Limits(int maxRippingThreads, int maxBandwidth)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, 
                string.Format("Set_WishHunting_Limits NEW values: maxRippingThreads={0}, maxBandwidth={1} ; OLD values: serverLimit={2},bandwidthLimit={3}",
                maxRippingThreads, maxBandwidth, _wishHuntingRip_serverLimit, _wishHuntingRip_bandwidthLimit));

            //if user didnt make any change then dont need to do anything
            if (maxRippingThreads == _wishHuntingRip_serverLimit && maxBandwidth == _wishHuntingRip_bandwidthLimit)
                return;

            // The timer is stopped while streams are trimmed and started again at the end, even
            // when no servers remain.
            StopBandwidthManagementTimer();
            _wishHuntingRip_serverLimit = maxRippingThreads;
            _wishHuntingRip_bandwidthLimit = maxBandwidth;

            //delete unnecessary items from Running List based on the new limits.
            if (_wishHuntingRip_serverLimit < WishhuntingRunningServers ||
                _wishHuntingRip_bandwidthLimit < WishHuntingRunningBandwidth)
            {
                // similar task as in bandwidth span timer. take action over worst item untill all set limits ok.
                while (_wishHuntingRip_serverLimit < WishhuntingRunningServers ||
                        _wishHuntingRip_bandwidthLimit < WishHuntingRunningBandwidth)
                {
                    // in case of new limits find worst item only among the same ripping mode.
                    RTRippingItem worstitem = FindWorstRunningItem(eRipMode.wishunting);
                    // If no wish-hunting stream is left to remove, the loop ends even if the
                    // limits are still exceeded.
                    if (worstitem != null)
                    {
                        KillItem(worstitem.StreamItem.StreamUID, eKillItemCode.new_limit);
                    }
                    else break;
                }
            }

            StartBandwidthManagementTimer();
        }
        public void Set_AutoRip_Limits(int maxRippingThreads, int maxBandwidth)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO,
                string.Format("Set_AutoRip_Limits NEW values: maxRippingThreads={0}, maxBandwidth={1} ; OLD values: serverLimit={2},bandwidthLimit={3}",
                maxRippingThreads, maxBandwidth, _autoRip_serverLimit, _autoRip_bandwidthLimit));
            //if user didnt make any change then dont need to do anything
            if (maxRippingThreads == _autoRip_serverLimit && maxBandwidth == _autoRip_bandwidthLimit)
                return;

            StopBandwidthManagementTimer();
            _autoRip_serverLimit = maxRippingThreads;
            _autoRip_bandwidthLimit = maxBandwidth;
           

            // A server-only limit sets the ceiling to MaxBitrate times the server count. Example:
            // MaxBitrate 320 and 4 servers give 1280.
            if (_autoRip_serverLimit != int.MaxValue && _autoRip_bandwidthLimit == int.MaxValue)
            {
                _maxAlowedBandwidth = _bandwidthThreshold.MaxBitrate * _autoRip_serverLimit;
            }

            if (_autoRip_serverLimit == int.MaxValue && _autoRip_bandwidthLimit != int.MaxValue)
            {
                _maxAlowedBandwidth = _autoRip_bandwidthLimit;
            }

            // With no limits at all, the ceiling becomes twice the running bandwidth, or twice
            // StartBandwidth when nothing runs. With both limits set, none of these branches
            // applies and the ceiling is left unchanged.
            if (_autoRip_serverLimit == int.MaxValue && _autoRip_bandwidthLimit == int.MaxValue)
            {
                if (RunningBandwidth != 0)
                    _maxAlowedBandwidth = RunningBandwidth * 2;
                else
                    _maxAlowedBandwidth = _bandwidthThreshold.StartBandwidth * 2;
            }

            //delete unnecessary items from Running List based on the new limits.
            if (_autoRip_serverLimit < AutomaticRunningServers ||
                _autoRip_bandwidthLimit < AutomaticRunningBandwidth)
            {
                // similar task as in bandwidth span timer. take action over worst item untill all set limits ok.
                while (_autoRip_serverLimit < AutomaticRunningServers ||
                        _autoRip_bandwidthLimit < AutomaticRunningBandwidth)
                {
                    // in case of new limits find worst item only among the same ripping mode.
                    RTRippingItem worstitem = FindWorstRunningItem(eRipMode.automatic);
                    // Only automatic streams are trimmed; wish-hunting and manual streams are left
                    // alone.
                    if (worstitem != null)
                    {
                        KillItem(worstitem.StreamItem.StreamUID, eKillItemCode.new_limit);
                    }
                    else break;
                }
            }
            // add items in case that running items are less than limits
            else if (_autoRip_serverLimit > AutomaticRunningServers ||
                     _autoRip_bandwidthLimit > AutomaticRunningBandwidth)
            {
                // Streams are added only while automatic ripping runs and no soft stop is active;
                // otherwise the raised limits wait for the bandwidth tick.
                if (IsAutomaticRunning && IsSoftStopActive == false)
                {
                    //make sure _maxAlowedBandwidth is between limits.
                    if (_autoRip_serverLimit == int.MaxValue && _autoRip_bandwidthLimit == int.MaxValue)
                        _maxAlowedBandwidth = Math.Max(_maxAlowedBandwidth, _bandwidthThreshold.StartBandwidth);
                    else
                    {
                        // With both limits set, the server-based ceiling is assigned last and so
                        // wins over the bandwidth limit.
                        if (_autoRip_bandwidthLimit != int.MaxValue)
                        {
                            _maxAlowedBandwidth = _autoRip_bandwidthLimit;
                        }
                        if (_autoRip_serverLimit != int.MaxValue)
                        {
                            _maxAlowedBandwidth = _bandwidthThreshold.MaxBitrate * _autoRip_serverLimit;
                        }
                    }

                    RTStreamItem bestItem = null;
                    _pickUpMechanism.ResetIndex();
                    // Candidates are capped by GetMaxBitrateForAutomaticServer. A rejected
                    // StartItemAutomatic only moves the scan to the next candidate.
                    while ((bestItem = FindNextServer(GetMaxBitrateForAutomaticServer())) != null &&
                            TooManyItemsInQueue() == false)
                    {
                        if (AutomaticRunningServers >= _autoRip_serverLimit)
                        {
                            break;
                        }

                        // Counts wish-hunting streams together with automatic ones against the
                        // ceiling.
                        if ((AutomaticRunningBandwidth + WishHuntingRunningBandwidth) > _maxAlowedBandwidth)
                        {
                            break;
                        }

                        StartItemAutomatic(bestItem);
                    }
                }
            }

            if (RunningServers > 0)
            {
                StartBandwidthManagementTimer();
            }
        }
        #endregion

        #region Updates
        public void UpdateDownloadedBytes(string streamUID, long downloadedBytes)
        {
            RTRippingItem item = FindRunningItem(streamUID);
            if (item != null)
            {
                // Adds to the running total; TotalDownladedLastRefresh later resets it for streams
                // that are not just started.
                item.DownloadedBytes += downloadedBytes;
            }
        }

        public void UpdateJustStarted(string streamUID, bool justStarted)
        {
            RTRippingItem item = FindRunningItem(streamUID);
            if (item != null)
            {
                // While set, the stream is left out of the throughput figures that the bandwidth
                // tick judges, and its byte counter is not reset.
                item.IsJustStarted = justStarted;
            }
        }

        #endregion

        public void ResetRequestNumberForAllStreams()
        {
            // Only wrappers still running are reset; dying wrappers are skipped.
            _runningThreads.ForEach(itm => itm.ResetRequestNumber());
        }

        private bool IsStreamStartedByStartListenEvent(String streamID)
        {
            int val = -1;
            // True while the stream holds a listener count from StartListenEventHandler, whatever
            // the count is.
            if (_mapForStartStopListenEvents.TryGetValue(streamID, out val))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        static AutoRip.Broadcast_TrackPosition StreamPosition_to_Broadcast_TrackPosition(jData.broadcaststream.StreamPosition stPos)
        {
            AutoRip.Broadcast_TrackPosition resultPos = new AutoRip.Broadcast_TrackPosition();

            // A null position gives a default-constructed result with every field unset.
            if (stPos != null)
            {
                resultPos.bytecount = stPos.bytecount;
                resultPos.bytecountLocal = stPos.bytecountLocal;
                resultPos.characteristicSequence = stPos.characteristicSequence;
                resultPos.pollutedPart = stPos.pollutedPart;
                resultPos.sequenceOffset = stPos.sequenceOffset;
                // Int64.TryParse writes 0 into time when the text is not a valid number.
                Int64.TryParse(stPos.time, out resultPos.time);
            }

            return resultPos;
        }

        /// <summary>
        /// Passed as an int to IRippingWrapper.Stop; OnRipperStopped compares its int stopCode with
        /// span_timer, so the numeric values must stay stable.
        /// </summary>
        public enum eKillItemCode 
        {
            new_limit = 2,
            span_timer = 3,
            start_new_server = 4,
            user_request = 6,
            soft_stop = 7,
            wish_ended = 11,
            stop_event_from_server = 16,
            session_changed = 17,
        }

        /// <summary>
        /// Chooses the wrapper start call and the item flags in StartItem, and the priority type
        /// used by MakeRoom.
        /// </summary>
        private enum eRipMode
        {
            manual = 0,
            manual_countinous = 1,
            wishunting = 2,
            automatic = 3,
            recording_job = 4,
        }
    }
}
