// Stands in for the engine's music organizer, capture core and post-processing queue: keeps the items it is given and
// reports their streams, sites and downloads as the engine does; records and downloads nothing.
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using PostProcessing;
using SolneTor;

namespace EngineStandIn
{
    /// <summary>
    /// The own collection is the media files of the user's music folder, named "Artist - Title", and
    /// those the organizer is told about (Files); it reads no tags. A search text matches the artist or
    /// title, ignoring case; an empty one matches all.
    /// </summary>
    public class StandInMusicOrganizer : MusicOrganizerManagedBase
    {
        private static readonly string[] musicExtensions = { ".mp3", ".m4a", ".aac", ".wma", ".ogg", ".flac", ".wav" };
        private static readonly string[] videoExtensions = { ".mp4", ".m4v", ".wmv", ".avi", ".mkv", ".flv" };

        public List<MoFileInfo> Files { get; } = new List<MoFileInfo>();

        /// <summary>
        /// Adds the media files under the folder (none when it does not exist).
        /// </summary>
        public void Scan(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !System.IO.Directory.Exists(folder))
            {
                return;
            }
            foreach (string path in System.IO.Directory.EnumerateFiles(folder, "*", System.IO.SearchOption.AllDirectories))
            {
                string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
                if (musicExtensions.Contains(extension) || videoExtensions.Contains(extension))
                {
                    string[] name = System.IO.Path.GetFileNameWithoutExtension(path).Split(new[] { " - " }, 2, System.StringSplitOptions.None);
                    Files.Add(new MoFileInfo { Path = path, Artist = name.Length == 2 ? name[0].Trim() : string.Empty,
                                               Title = name[name.Length - 1].Trim(), IsMusic = musicExtensions.Contains(extension) });
                }
            }
        }

        private static bool matches(string text, string searchText) { return (text ?? "").IndexOf(searchText ?? "", System.StringComparison.OrdinalIgnoreCase) >= 0; }
        private static bool same(string a, string b) { return string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase); }

        public override bool isOwnCollectionEmpty() { return Files.Count == 0; }
        public override void LoadSkin() { }
        public override List<string> getMusicArtists() { return getMusicArtistsInfo("").Select(a => a.Artist).ToList(); }

        public override List<MoArtistInfo> getMusicArtistsInfo(string searchText)
        {
            return getTracks("", true).Where(f => !string.IsNullOrEmpty(f.Artist) && matches(f.Artist, searchText)).GroupBy(f => f.Artist)
                                      .Select(g => new MoArtistInfo { Artist = g.Key, TrackCount = g.Count() }).ToList();
        }

        /// <summary>
        /// The music files (onlyMusic) or the other media files, as the dashboard lists them apart.
        /// </summary>
        public override List<MoFileInfo> getTracks(string searchText, bool onlyMusic)
        {
            return Files.Where(f => f.IsMusic == onlyMusic && (matches(f.Artist, searchText) || matches(f.Title, searchText))).ToList();
        }

        public override List<MaeCategoryInfo> getMaeCategoriesInfo(string searchText) { return new List<MaeCategoryInfo>(); }

        /// <summary>
        /// The copy of the track with the highest bitrate, a video for isVideo.
        /// </summary>
        public override MoFileInfo getBestDuplicate(string artist, string title, bool isVideo)
        {
            return Files.Where(f => f.IsMusic != isVideo && same(f.Artist, artist) && same(f.Title, title)).OrderByDescending(f => f.Bitrate).FirstOrDefault();
        }
    }

    public class StandInCaptureCore : ICaptureCoreManaged, IOpenedSourcesMonitor, Capture.IDomainRecognizer, Capture.IBrowserUrlMonitor, Capture.IVideoUrlListRecorder
    {
        /// <summary>
        /// The engine is unlicensed here, so a screen recording gets the demo length (seconds).
        /// </summary>
        public const int DemoMaxRecordingSeconds = 120;

        /// <summary>
        /// The capture sites the engine reports, kept with their data: name, address and capture
        /// method (the engine has them from the product's server). A site's source key is its host,
        /// as the domain recognizer gives it.
        /// </summary>
        private static readonly System.Tuple<string, string, Capture.CaptureSessionMethod>[] sites =
        {
            System.Tuple.Create("Video library", "https://video.example.com/", Capture.CaptureSessionMethod.SaveAll),
            System.Tuple.Create("Lecture hall", "https://lectures.example.org/", Capture.CaptureSessionMethod.RecordScreenAuto),
            System.Tuple.Create("Web radio", "https://radio.example.net/", Capture.CaptureSessionMethod.InternetRecordingAudio),
        };

        private readonly Dictionary<Capture.CaptureFeature, bool> muted = new Dictionary<Capture.CaptureFeature, bool>();
        private readonly Dictionary<Capture.CaptureFeature, int> volumes = new Dictionary<Capture.CaptureFeature, int>();
        private Capture.ICaptureCoreListener listener;
        private Capture.IVideoUrlListRecorderListener urlListListener;
        private System.DateTime sessionStart;
        private readonly List<StandInCapturedItem> streams = new List<StandInCapturedItem>();
        private readonly HashSet<int> scheduledIds = new HashSet<int>();
        private Capture.VideoUrlRecorderItem schedulingItem;
        private StandInCapturedItem schedulingStream;

        public Capture.CaptureSessionMethod RunningSession { get; private set; } = Capture.CaptureSessionMethod.None;
        public List<Capture.VideoUrlRecorderItem> UrlList { get; private set; } = new List<Capture.VideoUrlRecorderItem>();

        public IOpenedSourcesMonitor GetConvertedOpenedSourcesMonitor() { return this; }

        /// <summary>
        /// Reports the capture sites to the new listener.
        /// </summary>
        public void SetCaptureListener(Capture.ICaptureCoreListener listener)
        {
            this.listener = listener;
            listener?.OnSessionInformations(sessionsData());
        }

        private Capture.Server_CaptureSessionsData sessionsData()
        {
            var data = new Capture.Server_CaptureSessionsData();
            foreach (var site in sites)
            {
                var siteData = new Capture.Server_CaptureSiteData(site.Item1, site.Item2, site.Item3, GetSiteHintSourceKey(site.Item2));
                siteData.Browsers.Add(new StandInBrowser());
                data.Server_Sites.Add(siteData);
            }
            return data;
        }

        /// <summary>
        /// Starts the session (a further start of the running one records the next item; another
        /// method first finishes the running session) and reports a stream of the session's site
        /// created and started.
        /// </summary>
        public bool StartCaptureSession(Capture.CaptureSessionMethod method, Capture.CaptureSessionInfo sessionInfo)
        {
            if (RunningSession != method)
            {
                if (RunningSession != Capture.CaptureSessionMethod.None)
                {
                    StopCaptureSession(RunningSession);
                }
                RunningSession = method;
                sessionStart = System.DateTime.Now;
                listener?.OnSessionStarted(method);
            }
            bool isScreen = method == Capture.CaptureSessionMethod.RecordScreenAuto || method == Capture.CaptureSessionMethod.RecordScreenManual;
            var item = new StandInCapturedItem(sessionInfo?.SiteUrl, isScreen);
            streams.Add(item);
            if (schedulingItem != null && schedulingStream == null)
            {
                schedulingStream = item;
            }
            listener?.OnStreamCreated(item);
            listener?.OnStreamStarted(item);
            return true;
        }

        public void StopCaptureSession(Capture.CaptureSessionMethod method)
        {
            if (RunningSession == method)
            {
                RunningSession = Capture.CaptureSessionMethod.None;
                // a stream that ends with its session is saved
                streams.ForEach(item => { item.IsRunning = false; item.IsSaved = true; });
                streams.Clear();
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
                var stream = item as StandInCapturedItem;
                if (stream != null)
                {
                    stream.IsRunning = false;
                    streams.Remove(stream);
                }
                listener?.OnStreamRemoved(item);
                if (item == schedulingStream)
                {
                    endItemScheduling(true);
                }
            }
        }

        public bool IsRunningOnBattery() { return false; }

        /// <summary>
        /// Seconds since the running session started (nothing is recorded; no playback is found).
        /// </summary>
        public int GetCaptureRecordedDuration()
        {
            return RunningSession == Capture.CaptureSessionMethod.None ? 0 : (int)(System.DateTime.Now - sessionStart).TotalSeconds;
        }

        public int GetMaxRecordingDurationByLicense() { return DemoMaxRecordingSeconds; }
        // No video is detected on screen, so the detection area is not kept.
        public void SetVideoDetectionMinTop(int value) { }
        public void SetVideoDetectionMinLeft(int value) { }
        public bool DetectVideo() { return RunningSession != Capture.CaptureSessionMethod.None; }
        public bool HasDetectedPlayback() { return false; }
        public bool HasRecordingStalled() { return false; }
        public bool IsRecording() { return RunningSession != Capture.CaptureSessionMethod.None; }

        public void SetListener(Capture.IVideoUrlListRecorderListener listener) { urlListListener = listener; }
        public void SetUrlList(List<Capture.VideoUrlRecorderItem> urlList) { UrlList = urlList; }

        /// <summary>
        /// Schedules the first URL of the list. An item's scheduling ends when it is stopped,
        /// skipped or its stream (the first created while it is scheduled) is removed; then, unless
        /// the listener stops the scheduling, the next URL not yet scheduled follows, and when
        /// none is left the scheduling ends. Nothing is played or recorded.
        /// </summary>
        public void Start(string browserId)
        {
            scheduledIds.Clear();
            urlListListener.OnSchedulingStarted();
            scheduleNext();
        }

        public void Stop() { endItemScheduling(false); }
        public void Skip() { endItemScheduling(true); }

        private void scheduleNext()
        {
            schedulingStream = null;
            schedulingItem = UrlList.FirstOrDefault(item => !scheduledIds.Contains(item.Id));
            if (schedulingItem == null)
            {
                urlListListener.OnSchedulingEnded();
                return;
            }
            scheduledIds.Add(schedulingItem.Id);
            urlListListener.OnItemSchedulingStarted(schedulingItem);
        }

        private void endItemScheduling(bool next)
        {
            Capture.VideoUrlRecorderItem item = System.Threading.Interlocked.Exchange(ref schedulingItem, null);
            if (item == null)
            {
                return;
            }
            urlListListener.OnItemSchedulingEnded(item);
            if (next && !urlListListener.ShouldStopScheduling())
            {
                scheduleNext();
            }
            else
            {
                urlListListener.OnSchedulingEnded();
            }
        }
    }

    /// <summary>
    /// A stream the capture core reports, made from its session's site. It runs until its session
    /// stops, which saves it (it is then in the music organizer), or it is cancelled, which leaves it unsaved.
    /// </summary>
    public class StandInCapturedItem : Capture.CapturedItem, CaptureCore.ICaptureCoreItem
    {
        private class State : CaptureCore.CaptureCoreTormeraItemBase
        {
            public bool Running = true;
            public bool Saved;

            // The only activity state the program tells apart: with nothing recorded, an item
            // never completes without errors.
            public override ActivityStateType ActivityState { get { return ActivityStateType.COMPLETED_WITH_ERRORS; } }
            public override bool IsInMO { get { return Saved; } }
            public override bool IsFailed { get { return false; } }
            public override bool isRunning() { return Running; }
        }

        private readonly State state = new State();

        public StandInCapturedItem(string siteUrl, bool isScreenCaptured)
        {
            MetaWebId = siteUrl ?? string.Empty;
            IsScreenCaptured = isScreenCaptured;
        }

        public bool IsRunning { get { return state.Running; } set { state.Running = value; } }
        public bool IsSaved { get { return state.Saved; } set { state.Saved = value; } }

        public override CaptureCore.ICaptureCoreItem CoreItem { get { return this; } }
        public override CaptureCore.CaptureCoreTormeraItemBase TormeraItem { get { return state; } }
        // Named after its site, the only name the stand-in knows for it.
        public override string Title { get { return MetaWebId; } }
        public override bool IsStalled { get { return false; } }
        public override long StalledTimeStamp { get { return 0; } }
        public override void setVideoWasAlreadyRunningWhenRecordingStarted() { }

        public bool IsVideoWindowValid { get { return true; } }
        public bool IsScreenCaptured { get; private set; }
        public MovieNameQuality MovieNameQuality { get; set; }
        public int StreamingProcessId { get { return 0; } }
        public string MetaWebId { get; private set; }
        public CaptureCore.VideoCaptureStatus VideoCaptureStatus { get; } = new CaptureCore.VideoCaptureStatus();
        public CaptureCore.IVideoRecordingFeedback VideoRecordingFeedback { get; } = new CaptureCore.VideoRecordingFeedback();
        public int VariancePercentage { get { return 0; } }
        public Dictionary<string, string> DebugInfo { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The user's default browser, as the engine lists it for the capture sites: it opens a page;
    /// the stand-in does not watch the browser, so it never reports it running.
    /// </summary>
    public class StandInBrowser : Capture.SiteHintBrowser
    {
        public StandInBrowser()
        {
            Id = "default";
            Name = "Default browser";
            IsInstalled = true;
            IsDefault = true;
        }

        public override bool Launch(string url) { BelsaTra.Utils.BrowserHelper.OpenUrl(url); return true; }
        public override bool Launch(LaunchParams param) { return Launch(param.Url); }
        public override bool IsRunning() { return false; }
        public override bool IsRunning(out RunningParams param) { param = new RunningParams(); return false; }
        public override bool Kill() { return false; }
        public override bool Close() { return false; }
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
