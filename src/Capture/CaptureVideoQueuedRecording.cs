/*
 * Runs a batch recording of a queue of video URLs on a worker thread. Start stores the session and
 * browser id, launches Run and blocks until Run has reset its counters and set _keepRunning. Run
 * hands the unscheduled queue entries to the URL list recorder, starts capture through the UI
 * dispatcher, and then polls each second until it is stopped, the active session ends, or a demo
 * license has processed one track. The recorder's listener callbacks mark the current entry, move
 * it into RecordingItems when a capture arrives, and tally the results. Afterwards recording
 * stops, dialogs report the outcome and the remaining entries are reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using ManagedInterfaces;
using BelsaTra.Utils;
using Dialog_API;

namespace Capture
{
    public class CaptureVideoQueuedRecording : BindableObject, ICaptureVideoQueuedRecording, IVideoUrlListRecorderListener
    {
        public CaptureVideoQueuedRecording(ICaptureDataModel captureDataModel, IBrowserUrlMonitor browserUrlMonitor, IVideoUrlListRecorder urlListRecorder )
        {
            // After the constructor runs, queue changes keep HasQueuedItems current and, during a
            // run, resend the URL list to the recorder, while recording list changes keep
            // HasRecordingItems current.
            _captureDataModel = captureDataModel;
            _browserUrlMonitor = browserUrlMonitor;
            _urlListRecorder = urlListRecorder;
            Helper = new SiteHintHelper(_captureDataModel);

            // The queue gets the same helper so it can resolve site hints for its own URLs;
            // subscribing through the queuedItems field works because this setter has just
            // assigned it.
            QueuedItems = new QueuedItemCollection(Helper);
            queuedItems.CollectionChanged += QueuedItems_CollectionChanged;
            recordingItems.CollectionChanged += RecordingItems_CollectionChanged;
        }

        /// <summary>
        /// Must run before Start, because Run, ShouldStopScheduling and both pre-buy dialogs call
        /// the license manager without checking it.
        /// </summary>
        public void Init(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        /// <summary>
        /// Points storage at the configured file and appends the loaded entries after any already
        /// queued; each Add raises CollectionChanged, so HasQueuedItems follows.
        /// </summary>
        public void Load()
        {
            _storage.SetFilePath(_captureDataModel.VideoDataModel.Config.QueuedRecordingStorageFilePath);
            _storage.Load(QueuedItems);
        }

        public void Save()
        {
            _storage.Save(QueuedItems);
        }

        public IBrowserUrlMonitor BrowserUrlMonitor
        {
            get
            {
                return _browserUrlMonitor;
            }
        }

        public SiteHintHelper Helper
        {
            get;
            private set;
        }

        /// <summary>
        /// Uses the site hint of the first queued URL, copied with the queued-recording flag set;
        /// when the queue is empty or that URL has no hint, it falls back to the SaveAll method
        /// info.
        /// </summary>
        public CaptureSessionInfo GetCaptureSessionInfo()
        {
            bool isQueuedRecording = true;
            SiteSessionInfo firstSiteHint = QueuedItems.GetFirstSiteHint();
            CaptureSessionInfo sessionInfo = firstSiteHint != null ? firstSiteHint.Copy(isQueuedRecording) : null;
            if (sessionInfo == null)
                sessionInfo = CaptureSessionInfo.getMethodSessionInfo(CaptureSessionMethod.SaveAll, false, isQueuedRecording);
            return sessionInfo;
        }

        /// <summary>
        /// Holds the start/stop lock until the worker signals _threadStarted, so a concurrent Stop
        /// cannot clear _keepRunning before Run sets it to true and then be overwritten. It returns
        /// true in every case.
        /// </summary>
        public bool Start( VideoSession videoSession, string siteHintBrowserId)
        {
            Monitor.Enter(_startStopLocker);

            _videoSession = videoSession;
            _siteHintBrowserId = siteHintBrowserId;

            // Captures from a previous run are dropped so that the results dialog and
            // WaitForLastItem see only this run.
            recordingItems.Clear();

            _threadStarted = new ManualResetEvent(false);
            _thread = new Thread(Run);
            _thread.Start();
            // Run signals after resetting its state but before any dialog or playback, so Start
            // does not wait for those.
            _threadStarted.WaitOne();

            Monitor.Exit(_startStopLocker);

            return true;
        }

        /// <summary>
        /// Only clears the flag; the loop in Run notices it within about a second, the recorder
        /// sees it through ShouldStopScheduling, and Run then performs the shutdown.
        /// </summary>
        public void Stop( )
        {
            Monitor.Enter(_startStopLocker);
            _keepRunning = false;
            Monitor.Exit(_startStopLocker);
        }

        private void Run()
        {
            Logger.Instance().WriteLog(LogLevels.logERROR, "CaptureVideoQueuedRecording.Run(): begin");

            // TrackCount is taken before playback, because entries leave the queue as their
            // captures arrive and Count shrinks during the run.
            TrackCount = queuedItems.Count;

            _currentItem = null;
            CurrentTrackNumber = 0;

            _processedTrackCount = 0;
            _failedTrackCount = 0;
            _succeededTrackCount = 0;

            IsStarted = true;
            _keepRunning = true;
            // The signal comes after _keepRunning is true, so the loop below cannot exit on a
            // stale false from an earlier run.
            _threadStarted.Set();

            // Non-demo licenses skip this; for a demo license the dialog is shown on the worker
            // thread before playback begins.
            ShowPreBuyDialog_Start();

            // StartPlayback sleeps one second after starting the recorder, so recording begins
            // about a second after the URL list is handed over.
            StartPlayback();
            StartRecording();

            ICaptureVideoConfig config = _captureDataModel.VideoDataModel.Config;

            // When enabled in the config, testing mode cancels each track's capture after a budget
            // counted in ticks of the loop below.
            TestingMode testingMode = new TestingMode(config.QueuedRecordingTestingEnabled, config.QueuedRecordingTestingTimePerTrack, _captureDataModel);

            while ( _keepRunning)
            {
                if (_captureDataModel.VideoDataModel.ActiveSession == null)
                {
                    break;
                }

                // A demo license allows one processed track: once OnItemSchedulingEnded counts it,
                // the loop ends, and ShouldStopScheduling applies the same rule to the recorder.
                if (_licenseManager.IsDemoLicense() && _processedTrackCount > 0) {
                    break; }

                // This one-second tick bounds how long Stop takes to be noticed and is the time
                // unit of the testing budget.
                Thread.Sleep(1000);
                testingMode.Check(_currentItem);
            }

            StopRecording();
            StopPlayback();

            // Gives the most recent capture up to 10000 ms to finish, so that it is less often
            // counted as still running in the results.
            WaitForLastItem(10000);

            ShowPreBuyDialog_End();

            ShowResultsDialog();

            // Resetting clears IsScheduled, so entries left in the queue are offered to the
            // recorder again on the next Start.
            foreach (QueuedItem item in QueuedItems)
            {
                item.Reset();
            }

            IsStarted = false;

            Logger.Instance().WriteLog(LogLevels.logERROR, "CaptureVideoQueuedRecording.Run(): end");
        }

        public bool IsStarting
        {
            get
            {
                return isStarting;
            }
            set
            {
                // TrackCount is refreshed from the current queue size only when SetAndNotify
                // reports a change and the new value is true.
                if (SetAndNotify(ref isStarting, value, "IsStarting"))
                {
                    if (IsStarting)
                        TrackCount = queuedItems.Count;
                }
            }
        }

        public bool IsStarted
        {
            get
            {
                return isStarted;
            }
            set
            {
                SetAndNotify(ref isStarted, value, "IsStarted");
            }
        }
       
        public int TrackCount
        {
            get
            {
                return trackCount;
            }
            protected set
            {
                SetAndNotify(ref trackCount, value, "TrackCount");
            }
        }

        public int CurrentTrackNumber
        {
            get
            {
                return currentTrackNumber;
            }
            protected set
            {
                SetAndNotify(ref currentTrackNumber, value, "CurrentTrackNumber");
            }
        }

        public void SkipCurrentTrack()
        {
            // Delegates to the URL list recorder; this class keeps no skip state of its own.
            _urlListRecorder.Skip();
        }

        private void ShowPreBuyDialog_Start()
        {
            if (!_licenseManager.IsDemoLicense())
                return;

            ShowPreBuyDialog(preBuyNowFeatures.T24_BatchRecording);
        }

        private void ShowPreBuyDialog_End()
        {
            if (!_licenseManager.IsDemoLicense())
                return;

            ShowPreBuyDialog(preBuyNowFeatures.T24_BatchRecording_End);
        }

        private void ShowPreBuyDialog(preBuyNowFeatures preBuyFeature )
        {
            bool buyNowClicked=false;
            DialogAPI.Instance.ShowPreBuyDialog(preBuyFeature, out buyNowClicked);
            // After Buy Now, the feature-unavailable prompt is shown with the buy-now context
            // switched off, and the context is switched back on afterwards.
            if (buyNowClicked)
            {
                DialogAPI.Instance.CanShowBuyNowContext = false;
                DialogAPI.Instance.featureUnavailable(EnumTormeraFeatures.ENABLE_TORMERA_LITE_ALLOW_BACKGROUND_SAVE);
                DialogAPI.Instance.CanShowBuyNowContext = true;
            }
        }

        /// <summary>
        /// Polls the last captured item every 100 ms while it is running; with 10000 ms that is at
        /// most 100 checks. It returns at once when nothing was captured.
        /// </summary>
        private void WaitForLastItem(int timeoutMs)
        {
            CapturedItem item = RecordingItems.Count > 0 ? RecordingItems[RecordingItems.Count - 1] : null;
            if (item != null)
            {
                int dtMs = 100;
                while(item.TormeraItem.isRunning() && timeoutMs > 0)
                {
                    Thread.Sleep(dtMs);
                    timeoutMs -= dtMs;
                }
            }
        }

        private void ShowResultsDialog()
        {
            // Successes are counted from captures flagged IsInMO. Failures are the processed
            // tracks minus successes and still-running captures; for example, 5 processed, 3
            // succeeded and 1 running give 1 failed.
            int succeededTrackCount = RecordingItems.Count(item => item.TormeraItem.IsInMO);
            int stillRunningTrackCount = RecordingItems.Count(item => item.TormeraItem.isRunning());

            int failedTrackCount = _processedTrackCount - succeededTrackCount - stillRunningTrackCount;

            CaptureUICallbacks.ShowQueuedRecordingResultsDialog.Invoke(succeededTrackCount, failedTrackCount);
        }

        /// <summary>
        /// Skips entries already marked IsScheduled, so a list resent during a run holds only URLs
        /// not yet handed out. The Id lets the callbacks find the matching queue entry.
        /// </summary>
        private List<VideoUrlRecorderItem> GetVideoUrlRecorderItemList()
        {
            List<VideoUrlRecorderItem> videoUrlItemsList = new List<VideoUrlRecorderItem>();

            foreach (QueuedItem queuedItem in QueuedItems)
            {
                if (queuedItem.IsScheduled)
                    continue;

                VideoUrlRecorderItem videoUrlItem = new VideoUrlRecorderItem();
                videoUrlItem.Url = queuedItem.Url;
                videoUrlItem.Id = queuedItem.Id;
                videoUrlItemsList.Add(videoUrlItem);
            }

            return videoUrlItemsList;
        }

        private void StartPlayback()
        {
            // The listener is set before Start so that callbacks for the first URL already reach
            // this object.
            _urlListRecorder.SetListener(this);

           List<VideoUrlRecorderItem> videoUrlItemsList =  GetVideoUrlRecorderItemList();

           _urlListRecorder.SetUrlList(videoUrlItemsList);
           _urlListRecorder.Start(_siteHintBrowserId);

            Thread.Sleep(1000);
        }

        private void StopPlayback()
        {
            _urlListRecorder.Stop();
             
        }

        private void StartRecording()
        {
            {
                // The session call is marshalled through the UI dispatcher rather than made
                // directly on the worker thread.
                UIDispatcher.Invoke((() =>
                {
                    _videoSession.startCaptureSessionRecording();
               }));
            }
        }

        private void StopRecording()
        {
            UIDispatcher.Invoke(() =>
            {
                // The check is needed because Run may have left its loop precisely because the
                // active session was already gone.
                if (_captureDataModel.VideoDataModel.ActiveSession != null)
                    _captureDataModel.VideoDataModel.StopCaptureSession();
           });
        }

        public bool IsQueueRecordable(string url)
        {
            bool isQueueListRecordable = _captureDataModel.DomainRecognizer.IsQueueRecordable(url);
            return isQueueListRecordable;
        }

        /// <summary>
        /// Keeps the sites that the domain recognizer accepts, in the order returned by
        /// getAllSites.
        /// </summary>
        public List<SiteSessionInfo> GetQueueRecordableSites()
        {
            List<SiteSessionInfo> sites = new List<SiteSessionInfo>();

            List<SiteSessionInfo> allSites = _captureDataModel.VideoDataModel.getAllSites();
            foreach (SiteSessionInfo siteSessionInfo in allSites)
            {
                if (_captureDataModel.DomainRecognizer.IsQueueRecordable(siteSessionInfo.SiteUrl))
                    sites.Add(siteSessionInfo);
            }

            return sites;
        }

        public void OnNewRecordingItem( CapturedItem item)
        {            
            // Binds only the first capture that arrives while an entry is being scheduled;
            // IsRecording makes later captures for that entry be ignored. Removing the entry fires
            // QueuedItems_CollectionChanged, which resends the list, and the entry stays reachable
            // through _currentItem until scheduling ends.
            if (_currentItem != null)
            {
                if (!_currentItem.IsRecording)
                {
                    _currentItem.IsRecording = true;
                    _currentItem.RecordingItem = item;
                    RecordingItems.Add(item);
                    QueuedItems.Remove(_currentItem);
                }
            }
        }

        public QueuedItemCollection QueuedItems
        {
            get
            {
                return queuedItems;
            }
            protected set
            {
                SetAndNotify(ref queuedItems, value, "QueuedItems");
            }
        }

        public bool HasQueuedItems
        {
            get
            {
                return hasQueuedItems;
            }
            set
            {
                SetAndNotify(ref hasQueuedItems, value, "HasQueuedItems");
            }
        }

        private void QueuedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // During a run, every queue change, including the removal in OnNewRecordingItem and
            // removals through RemovedQueuedItem, resends the unscheduled URLs to the recorder.
            HasQueuedItems = queuedItems.Count > 0;

            if (IsStarted)
            {
                List<VideoUrlRecorderItem> videoUrlItemsList = GetVideoUrlRecorderItemList();
                _urlListRecorder.SetUrlList(videoUrlItemsList);
            }
        }

        public void RemovedQueuedItem( QueuedItem item )
        {
            QueuedItems.Remove(item);
        }

        public ObservableCollection<CapturedItem> RecordingItems
        {
            get
            {
                return recordingItems;
            }
            protected set
            {
                SetAndNotify(ref recordingItems, value, "RecordingItems");
            }
        }

        public bool HasRecordingItems
        {
            get
            {
                return hasRecordingItems;
            }
            set
            {
                SetAndNotify(ref hasRecordingItems, value, "HasRecordingItems");
            }
        }

        private void RecordingItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            HasRecordingItems = recordingItems.Count > 0;
        }

        public void RemoveRecordingItem( CapturedItem item )
        {
            recordingItems.Remove(item);
        }

        public void OnSchedulingStarted()
        {
        }

        public void OnSchedulingEnded()
        {
         // Ends the worker loop on its next tick once the recorder reports that scheduling has
         // ended.
         _keepRunning = false;
        }

        public void OnItemSchedulingStarted(VideoUrlRecorderItem item)
        {
            Logger.Instance().WriteLog(LogLevels.logERROR, string.Format("CaptureVideoQueuedRecording.OnItemSchedulingStarted(): {0} - {1}", item.Id, item.Url));

            if (CurrentTrackNumber <= TrackCount)
                CurrentTrackNumber++;

            // The entry is matched by Id. If it has already been removed from the queue,
            // _currentItem stays null and no capture is bound for this item.
            _currentItem = QueuedItems.FirstOrDefault(queuedItem => queuedItem.Id == item.Id);
            if ( _currentItem != null )
            {
                _currentItem.IsScheduling = true;
                // Setting IsScheduled keeps this entry out of any URL list resent later in the
                // run.
                _currentItem.IsScheduled = true;
            }
        }

        public void OnItemSchedulingEnded(VideoUrlRecorderItem item)
        {
            Logger.Instance().WriteLog(LogLevels.logERROR, string.Format("CaptureVideoQueuedRecording.OnItemSchedulingEnded(): {0} - {1}", item.Id, item.Url));

            // Every ended item counts as processed, even when no entry was found. With an entry,
            // it counts as failed when no capture was bound or the capture reports IsFailed.
            _processedTrackCount++;
            if (_currentItem != null)
            {
                _currentItem.IsScheduling = false;

                if (_currentItem.RecordingItem != null)
                {
                    if (_currentItem.RecordingItem.TormeraItem.IsFailed)
                        _failedTrackCount++;
                    else
                        _succeededTrackCount++;
                }
                else
                {
                    _failedTrackCount++;
                }

                // Clearing this stops later captures from being bound to the finished entry.
                _currentItem = null;
            }

            
        }

        /// <summary>
        /// Polled by the recorder. It returns true after Stop or the end of scheduling, after one
        /// processed track under a demo license, or once the video session is stopped or stopping.
        /// </summary>
        public bool ShouldStopScheduling()
        {
            if (!_keepRunning)
            {
                return true;
            }

            if (_licenseManager.IsDemoLicense() && _processedTrackCount > 0)
            {
                return true;
            }

            if (_videoSession != null && _videoSession.IsStoppedOrStopping)
            {
                return true;
            }

            return false;
        }

/// <summary>
/// Counts loop ticks per queue entry: a new current entry starts a fresh budget, and once that
/// budget runs out the entry's capture is cancelled a single time.
/// </summary>
private class TestingMode
        {
            private bool _isEnabled = false;
            private int _timePerTrack = 60;
            private ICaptureDataModel _captureDataModel = null;

            private TestingItem _testingItem = null;

            public TestingMode(bool isEnabled, int timePerTrack, ICaptureDataModel captureDataModel)
            {
                _isEnabled = isEnabled;
                _timePerTrack = timePerTrack;
                _captureDataModel = captureDataModel;
            }

            /// <summary>
            /// Example with timePerTrack 3: the first tick for an entry creates its TestingItem,
            /// and three later ticks bring the count to 0 and stop it. A null current entry leaves
            /// the old TestingItem in place, so an entry that returns keeps counting.
            /// </summary>
            public void Check(QueuedItem currentItem)
            {
                if (!_isEnabled)
                    return;

                if (_testingItem == null || _testingItem.QueuedItem != currentItem)
                {
                    if (currentItem != null)
                        _testingItem = new TestingItem(currentItem, _timePerTrack, _captureDataModel);
                }
                else
                {
                    if (_testingItem.HasRunOutOfTime())
                    {
                        _testingItem.Stop();
                    }
                }
            }

            private class TestingItem
            {
                public TestingItem(QueuedItem queuedItem, int testingTime, ICaptureDataModel captureDataModel)
                {
                    QueuedItem = queuedItem;
                    _testingTime = testingTime;
                    _captureDataModel = captureDataModel;
                }

                public bool HasRunOutOfTime()
                {
                    // Decrements on every call, so the budget is measured in Check calls, and it
                    // keeps going below zero after it expires.
                    return --_testingTime <= 0;
                }

                public void Stop()
                {
                    // The guard keeps the cancel from being queued again on each later expired
                    // tick.
                    if (!_isAlreadyStopped)
                    {
                        _isAlreadyStopped = true;

                        UIDispatcher.BeginInvoke(() =>
                        {
                            // The cancel runs later on the UI dispatcher and does nothing if the
                            // entry never got a capture.
                            if (_captureDataModel != null && QueuedItem != null && QueuedItem.RecordingItem != null)
                                _captureDataModel.doAction(QueuedItem.RecordingItem, CapturedItemAction.capturedItemActionCancel);
                       });
                    }
                }

                public QueuedItem QueuedItem
                {
                    get;
                    protected set;
                }

                private bool _isAlreadyStopped = false;
                private int _testingTime = 120;

                private ICaptureDataModel _captureDataModel = null;
            }
        }

        /// <summary>
        /// Ids come from a static counter shared by all entries starting at 1, and the recorder
        /// callbacks use them to match items back to entries.
        /// </summary>
        public class QueuedItem
        {
            public QueuedItem(string url)
            {
                Url = url;
                Id = NextId;
                Reset();
            }

            public void Reset()
            {
                IsScheduled = false;
                IsScheduling = false;
                IsRecording = false;
            }

            public string Url { get; set; }
            public int Id { get; set; }
            public string PortalName { get; set; }
            public string MovieName { get; set; }
            public bool IsScheduled { get; set; }
            public bool IsScheduling { get; set; }
            public bool IsRecording { get; set; }
            public CapturedItem RecordingItem { get; set; }

            private static int NextId
            {
                get
                {
                    // Post-increment returns the current value before advancing it, so the first
                    // entry gets 1 and the next gets 2.
                    return _nextId++;
                }
            }

            private static int _nextId = 1;
        }

        public class QueuedItemCollection : ObservableCollection<QueuedItem>
        {
            public QueuedItemCollection(SiteHintHelper helper)
            {
                _helper = helper;
            }

            public SiteSessionInfo GetFirstSiteHint()
            {
                SiteSessionInfo firstSiteHint = null;
                // Only the first entry is consulted; the result is null when the queue is empty or
                // the helper has no hint for that URL.
                if (this.Count > 0)
                {
                    CaptureVideoQueuedRecording.QueuedItem firstItem = this[0];
                    firstSiteHint = _helper.GetSiteHintByUrl(firstItem.Url);
                }
                return firstSiteHint;
            }

            public List<SiteSessionInfo> GetSiteHints()
            {
                List<SiteSessionInfo> result = new List<SiteSessionInfo>();

                foreach (QueuedItem item in this)
                {
                    SiteSessionInfo siteHint = _helper.GetSiteHintByUrl(item.Url);
                    // Keeps distinct hints in queue order; Contains decides duplicates by
                    // SiteSessionInfo equality.
                    if (siteHint != null && !result.Contains(siteHint))
                        result.Add(siteHint);
                }

                return result;
            }

            public List<SiteHintBrowser> GetCompatibleBrowsers()
            {
                List<SiteSessionInfo> siteHints = GetSiteHints();
                return _helper.GetCompatibleBrowsers(siteHints);
            }

            public SiteSessionInfo GetMaxVideoHeightSite()
            {
                List<SiteSessionInfo> siteHints = GetSiteHints();
                SiteSessionInfo siteHint = _helper.GetMaxVideoHeightSite(siteHints);
                return siteHint;
            }

            private SiteHintHelper _helper = null;
        }

        private ICaptureDataModel _captureDataModel = null;
        private IBrowserUrlMonitor _browserUrlMonitor = null;
        private IVideoUrlListRecorder _urlListRecorder = null;
        private ILicenseManager _licenseManager = null;
        private VideoSession _videoSession = null;
        private string _siteHintBrowserId = null;

        private bool isStarting = false;
        private bool isStarted = false;

        private int trackCount = 0;
        private int currentTrackNumber = 0;

        private QueuedItemCollection queuedItems = null;
        private bool hasQueuedItems = false;

        private ObservableCollection<CapturedItem> recordingItems = new ObservableCollection<CapturedItem>();
        private bool hasRecordingItems = false;

        private Thread _thread = null;

        /// <summary>
        /// Reset at the start of each run; _processedTrackCount feeds the demo limit and the failed
        /// count in the results dialog.
        /// </summary>
        private int _processedTrackCount = 0;
        private int _failedTrackCount = 0;
        private int _succeededTrackCount = 0;


        /// <summary>
        /// The entry currently being scheduled. It is set and cleared by the scheduling callbacks
        /// and read by OnNewRecordingItem and testing mode.
        /// </summary>
        private QueuedItem _currentItem = null;
        /// <summary>
        /// Written by Run, Stop and OnSchedulingEnded; read by the worker loop and
        /// ShouldStopScheduling.
        /// </summary>
        private bool _keepRunning = false;

        /// <summary>
        /// Serializes Start and Stop; Start holds it until the worker has signalled _threadStarted.
        /// </summary>
        private object _startStopLocker = new object();
        private ManualResetEvent _threadStarted = null;

        private CaptureVideoQueuedRecordingStorage _storage = new CaptureVideoQueuedRecordingStorage();
    }
}
