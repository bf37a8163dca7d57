// Stands in for the engine's music organizer, capture core and post-processing queue: keeps the items it is given, processes none.
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using PostProcessing;
using SolneTor;

namespace EngineStandIn
{
    /// <summary>
    /// The own collection is the files the organizer is told about (Files); it scans no folders and
    /// reads no tags. A search text matches the artist or title, ignoring case; an empty one matches all.
    /// </summary>
    public class StandInMusicOrganizer : MusicOrganizerManagedBase
    {
        public List<MoFileInfo> Files { get; } = new List<MoFileInfo>();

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

    public class StandInPostProcessing : IPostProcessing
    {
        public List<PPQJob> Jobs { get; } = new List<PPQJob>();
        public List<BroadcastItemState> Downloads { get; } = new List<BroadcastItemState>();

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
        public void startDownload(BroadcastItemState item, SourceType sourceType, EnumTormeraFeatures feature) { Downloads.Add(item); }
        public void startDownloads(IEnumerable<BroadcastItemState> items, SourceType sourceType, bool asAudio, EnumTormeraFeatures features) { Downloads.AddRange(items); }
        public void stopDownloads(IEnumerable<BroadcastItemState> items) { Downloads.RemoveAll(d => items.Contains(d)); }
    }
}
