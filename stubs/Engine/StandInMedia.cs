// Stands in for the engine's music organizer, capture core and post-processing queue: keeps the items it is given;
// reports the downloads as the engine does, and downloads nothing.
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using PostProcessing;
using SolneTor;

namespace EngineStandIn
{
    public class StandInMusicOrganizer : MusicOrganizerManagedBase
    {
        public override bool isOwnCollectionEmpty() { return true; }
        public override void LoadSkin() { }
        public override List<string> getMusicArtists() { return new List<string>(); }
        public override List<MoArtistInfo> getMusicArtistsInfo(string searchText) { return new List<MoArtistInfo>(); }
        public override List<MoFileInfo> getTracks(string searchText, bool onlyMusic) { return new List<MoFileInfo>(); }
        public override List<MaeCategoryInfo> getMaeCategoriesInfo(string searchText) { return new List<MaeCategoryInfo>(); }
        public override MoFileInfo getBestDuplicate(string artist, string title, bool isVideo) { return null; }
    }

    public class StandInCaptureCore : ICaptureCoreManaged, IOpenedSourcesMonitor, Capture.IDomainRecognizer, Capture.IBrowserUrlMonitor, Capture.IVideoUrlListRecorder
    {
        /// <summary>
        /// The engine is unlicensed here, so a screen recording gets the demo length (seconds).
        /// </summary>
        public const int DemoMaxRecordingSeconds = 120;

        private readonly Dictionary<Capture.CaptureFeature, bool> muted = new Dictionary<Capture.CaptureFeature, bool>();
        private readonly Dictionary<Capture.CaptureFeature, int> volumes = new Dictionary<Capture.CaptureFeature, int>();
        private Capture.ICaptureCoreListener listener;
        private Capture.IVideoUrlListRecorderListener urlListListener;

        public Capture.CaptureSessionMethod RunningSession { get; private set; } = Capture.CaptureSessionMethod.None;
        public List<Capture.VideoUrlRecorderItem> UrlList { get; private set; } = new List<Capture.VideoUrlRecorderItem>();
        public int VideoDetectionMinTop { get; private set; }
        public int VideoDetectionMinLeft { get; private set; }

        public IOpenedSourcesMonitor GetConvertedOpenedSourcesMonitor() { return this; }

        public void SetCaptureListener(Capture.ICaptureCoreListener listener) { this.listener = listener; }

        public bool StartCaptureSession(Capture.CaptureSessionMethod method, Capture.CaptureSessionInfo sessionInfo)
        {
            RunningSession = method;
            listener?.OnSessionStarted(method);
            return true;
        }

        public void StopCaptureSession(Capture.CaptureSessionMethod method)
        {
            if (RunningSession == method)
            {
                RunningSession = Capture.CaptureSessionMethod.None;
                listener?.OnSessionFinished();
            }
        }

        public Capture.IDomainRecognizer DomainRecognizer { get { return this; } }
        public Capture.IBrowserUrlMonitor BrowserUrlMonitor { get { return this; } }
        public Capture.IVideoUrlListRecorder VideoUrlListRecorder { get { return this; } }

        public string GetSiteHintSourceKey(string url)
        {
            System.Uri uri;
            return System.Uri.TryCreate(url, System.UriKind.Absolute, out uri) ? uri.Host : null;
        }

        public bool IsQueueRecordable(string url) { return GetSiteHintSourceKey(url) != null; }

        public bool IsCaptureFeatureMuted(Capture.CaptureFeature feature)
        {
            bool value;
            return muted.TryGetValue(feature, out value) && value;
        }

        public void SetCaptureFeatureMuted(Capture.CaptureFeature feature, bool muted) { this.muted[feature] = muted; }

        public int GetCaptureFeatureVolumeLevel(Capture.CaptureFeature feature)
        {
            int value;
            return volumes.TryGetValue(feature, out value) ? value : 100;
        }

        public void SetCaptureFeatureVolumeLevel(Capture.CaptureFeature feature, int volumeLevel) { volumes[feature] = volumeLevel; }

        public void DoCapturedItemAction(Capture.CapturedItem item, Capture.CapturedItemAction action)
        {
            if (action == Capture.CapturedItemAction.capturedItemActionCancel)
            {
                listener?.OnStreamRemoved(item);
            }
        }

        public bool IsRunningOnBattery() { return false; }

        // Nothing is recorded, so no time passes in a recording and no playback is found.
        public int GetCaptureRecordedDuration() { return 0; }
        public int GetMaxRecordingDurationByLicense() { return DemoMaxRecordingSeconds; }
        public void SetVideoDetectionMinTop(int value) { VideoDetectionMinTop = value; }
        public void SetVideoDetectionMinLeft(int value) { VideoDetectionMinLeft = value; }
        public bool DetectVideo() { return RunningSession != Capture.CaptureSessionMethod.None; }
        public bool HasDetectedPlayback() { return false; }
        public bool HasRecordingStalled() { return false; }
        public bool IsRecording() { return RunningSession != Capture.CaptureSessionMethod.None; }

        public void SetListener(Capture.IVideoUrlListRecorderListener listener) { urlListListener = listener; }
        public void SetUrlList(List<Capture.VideoUrlRecorderItem> urlList) { UrlList = urlList; }

        /// <summary>
        /// Schedules each URL in turn, as the engine does, and records none of them.
        /// </summary>
        public void Start(string browserId)
        {
            urlListListener.OnSchedulingStarted();
            foreach (Capture.VideoUrlRecorderItem item in UrlList)
            {
                if (urlListListener.ShouldStopScheduling())
                {
                    break;
                }
                urlListListener.OnItemSchedulingStarted(item);
                urlListListener.OnItemSchedulingEnded(item);
            }
            urlListListener.OnSchedulingEnded();
        }

        public void Stop() { }
        public void Skip() { }
    }

    /// <summary>
    /// The engine's post-processing queue. A download runs only when the licence manager allows
    /// the features it is started with; it is processing until it is stopped or, after
    /// DownloadSeconds of a simulated download (nothing is fetched), finished, which is reported.
    /// </summary>
    public class StandInPostProcessing : IPostProcessing
    {
        private readonly IFeaturesValidator featuresValidator;

        public StandInPostProcessing(IFeaturesValidator featuresValidator)
        {
            this.featuresValidator = featuresValidator;
        }

        public List<PPQJob> Jobs { get; } = new List<PPQJob>();
        public int DownloadSeconds { get; set; } = 10;

        /// <summary>
        /// The running downloads, each with the timer that finishes it.
        /// </summary>
        private readonly Dictionary<BroadcastItemState, System.Threading.Timer> downloads = new Dictionary<BroadcastItemState, System.Threading.Timer>();

        public event System.Action<BroadcastItemState> DownloadFinished;

        /// <summary>
        /// Queues the job; as the engine does, it reports when the queue holds a wish-hunting
        /// recording (the stand-in processes none, so it stays queued).
        /// </summary>
        public void AddTormeraItem(TormeraItemData itemData, PPQJob job)
        {
            Jobs.Add(job);
            if (itemData.Source == SourceType.eSourceTypeRadioWishhunting)
            {
                IxroVex.AllActionsActivityStatesHandler.Instance.ppqHasWishFulfillingItems = true;
            }
        }

        public void startDownload(BroadcastItemState item, SourceType sourceType, EnumTormeraFeatures feature)
        {
            startDownloads(new[] { item }, sourceType, false, feature);
        }

        public void startDownloads(IEnumerable<BroadcastItemState> items, SourceType sourceType, bool asAudio, EnumTormeraFeatures features)
        {
            if (!featuresValidator.isFeatureAllowed(features, false))
            {
                return;
            }
            foreach (BroadcastItemState item in items.ToList())
            {
                lock (downloads)
                {
                    if (downloads.ContainsKey(item))
                    {
                        continue;
                    }
                    item.IsProcessing = true;
                    item.IsDownloading = true;
                    downloads[item] = new System.Threading.Timer(state => FinishDownload(item), null, DownloadSeconds * 1000, System.Threading.Timeout.Infinite);
                }
            }
        }

        public void stopDownloads(IEnumerable<BroadcastItemState> items)
        {
            foreach (BroadcastItemState item in items.ToList())
            {
                if (end(item))
                {
                    item.IsDownloading = false;
                    item.IsProcessing = false;
                }
            }
        }

        /// <summary>
        /// The engine's report that a running download has finished.
        /// </summary>
        public void FinishDownload(BroadcastItemState item)
        {
            if (end(item))
            {
                BelsaTra.Utils.UIDispatcher.BeginInvoke(() =>
                {
                    item.IsDownloading = false;
                    item.IsProcessing = false;
                    DownloadFinished?.Invoke(item);
                });
            }
        }

        private bool end(BroadcastItemState item)
        {
            lock (downloads)
            {
                System.Threading.Timer timer;
                if (!downloads.TryGetValue(item, out timer))
                {
                    return false;
                }
                timer.Dispose();
                downloads.Remove(item);
                return true;
            }
        }
    }
}
