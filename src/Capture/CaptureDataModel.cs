/*
 * Routes the capture engine's callbacks to the video or sound view and builds both views with
 * their sessions. CaptureDataModel creates the video model, gives it a queued recording, creates
 * the audio model and registers itself with the engine as listener, so engine events reach the
 * views through it. Session start and finish pick one view, by the method or by which view has an
 * active session. Stream events go to both views, and also to the queue while it runs. Server
 * session data is split into sound and non-sound sites before either view gets it. Each video
 * session asks the engine to start only after its base start succeeds, and screen recording polls
 * once a second while it records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using BelsaTra.Utils;
using IxroVex;
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// What the capture engine reports to the program.
    /// </summary>
    public interface ICaptureCoreListener
    {
        /// <summary>
        /// Raised when the engine runs a session; CaptureDataModel chooses the audio or video view
        /// from the method alone.
        /// </summary>
        void OnSessionStarted(CaptureSessionMethod method);
        /// <summary>
        /// Carries no method, so the receiver must tell the running view by which one holds an
        /// active session.
        /// </summary>
        void OnSessionFinished();
        void OnStreamCreated(CapturedItem item);
        void OnStreamStarted(CapturedItem item);
        void OnStreamRemoved(CapturedItem item);
        /// <summary>
        /// Brings the server's method texts and site list; CaptureDataModel splits the sites by
        /// method before either view sees them.
        /// </summary>
        void OnSessionInformations(Server_CaptureSessionsData serverData);
        /// <summary>
        /// The player-process events concern only sound recordings and go to the audio view alone.
        /// </summary>
        void OnStreamingProcessCreated(CaptureCore.StreamingProcessInfo processInfo);
        void OnStreamingProcessDestroyed(CaptureCore.StreamingProcessInfo processInfo);
    }

    /// <summary>
    /// The program's capture data model: the video view with its four sessions and the queued
    /// recording, and the sound-recording view with its three, joined to the capture engine.
    /// </summary>
    public class CaptureDataModel : ICaptureDataModel, ICaptureCoreListener
    {
        /// <summary>
        /// The engine; both views and every session get the same instance, and the mute, volume and
        /// item-action calls below pass straight to it.
        /// </summary>
        readonly ICaptureCoreManaged core;
        readonly CaptureVideoDataModel video;
        readonly CaptureAudioDataModel audio;

        /// <summary>
        /// The order counts: video is built before its QueuedMode is set and initialised, and the
        /// listener is registered last, so a callback routed through it finds video, QueuedMode and
        /// audio already set.
        /// </summary>
        public CaptureDataModel(ICaptureCoreManaged core, ICaptureVideoConfig config, ILicenseManager licenseManager, IFeaturesValidator featuresValidator)
        {
            this.core = core;
            video = new CaptureVideoDataModel(this, core, config, featuresValidator);
            // QueuedMode is set from outside the video model, with the engine's browser URL
            // monitor and URL list recorder; OnStreamCreated reads QueuedMode.IsStarted, so it has
            // to exist before the engine can report streams.
            video.QueuedMode = new CaptureVideoQueuedRecording(this, core.BrowserUrlMonitor, core.VideoUrlListRecorder);
            video.QueuedMode.Init(licenseManager);
            audio = new CaptureAudioDataModel(this, core);
            core.SetCaptureListener(this);
        }

        public IDomainRecognizer DomainRecognizer => core.DomainRecognizer;
        public ICaptureVideoDataModel VideoDataModel => video;
        /// <summary>
        /// The audio view is exposed through its base type, as ICaptureDataModel declares it.
        /// </summary>
        public CommonAudioVideoDataModel AudioDataModel => audio;

        public bool IsCaptureFeatureMuted(CaptureFeature feature) => core.IsCaptureFeatureMuted(feature);
        public void SetCaptureFeatureMuted(CaptureFeature feature, bool muted) => core.SetCaptureFeatureMuted(feature, muted);
        public int GetCaptureFeatureVolumeLevel(CaptureFeature feature) => core.GetCaptureFeatureVolumeLevel(feature);
        public void SetCaptureFeatureVolumelevel(CaptureFeature feature, int volumeLevel) => core.SetCaptureFeatureVolumeLevel(feature, volumeLevel);
        /// <summary>
        /// Item actions such as cancel go to the engine for that item.
        /// </summary>
        public void doAction(CapturedItem item, CapturedItemAction action) => core.DoCapturedItemAction(item, action);

        /// <summary>
        /// A sound method's session is the audio view's, any other the video view's.
        /// </summary>
        public void OnSessionStarted(CaptureSessionMethod method)
        {
            // The audio model returns a session only for InternetRecordingAudio,
            // SoundRecordingContinuosly and SoundRecordingWithTagging; any other method, e.g.
            // SaveAll or RecordScreenManual, gets null here and goes to the video view.
            if (audio.GetCaptureSession(method) != null)
                audio.OnSessionStarted(method);
            else
                video.OnSessionStarted(method);
        }

        public void OnSessionFinished()
        {
            // audio.ActiveSession is set in audio.OnSessionStarted and cleared in its
            // OnSessionFinished, so a non-null value means a sound session is running; otherwise
            // the video view ends its own.
            if (audio.ActiveSession != null)
                audio.OnSessionFinished();
            else
                video.OnSessionFinished();
        }

        public void OnStreamCreated(CapturedItem item)
        {
            // Each stream event goes to both views: the video view only through its active
            // session, if it has one, while the audio model drops the item itself when no sound
            // session is active. During a SaveAll run, for example, the video session gets the
            // item and the audio model ignores it.
            video.ActiveSession?.OnStreamCreated(item);
            audio.OnStreamCreated(item);
            // The queued recording gets every new item while it is started, whatever session is
            // active.
            if (video.QueuedMode.IsStarted)
                video.QueuedMode.OnNewRecordingItem(item);
        }

        public void OnStreamStarted(CapturedItem item)
        {
            // Same split as for created streams; the audio model hands the item to its active
            // recording or does nothing.
            video.ActiveSession?.OnStreamStarted(item);
            audio.OnStreamStarted(item);
        }

        public void OnStreamRemoved(CapturedItem item)
        {
            // Removal reaches the video session and the audio model alike; each ignores it when it
            // has no active session.
            video.ActiveSession?.OnStreamRemoved(item);
            audio.OnStreamRemoved(item);
        }

        /// <summary>
        /// Player-process events go only to the audio model, which passes them to its active sound
        /// recording or drops them when none is active.
        /// </summary>
        public void OnStreamingProcessCreated(CaptureCore.StreamingProcessInfo processInfo) => audio.OnStreamingProcessCreated(processInfo);
        public void OnStreamingProcessDestroyed(CaptureCore.StreamingProcessInfo processInfo) => audio.OnStreamingProcessDestroyed(processInfo);

        /// <summary>
        /// Both views get the method texts; the sites of the sound methods go to the audio view, the
        /// others to the video view.
        /// </summary>
        public void OnSessionInformations(Server_CaptureSessionsData serverData)
        {
            // Each view gets its own copy from sitesOf, with the same disclaimer and method
            // entries but disjoint sites. This matters because the audio model clears the site
            // list it receives; with separate copies, the video view's list is untouched.
            video.SetSessionInformations(sitesOf(serverData, false));
            audio.SetSessionInformations(sitesOf(serverData, true));
        }

        /// <summary>
        /// Keeps a site when whether its method has an audio session equals sound. A PickVideo site
        /// gives null, so (false == sound) keeps it only for the video copy; an
        /// InternetRecordingAudio site is kept only for the audio copy.
        /// </summary>
        Server_CaptureSessionsData sitesOf(Server_CaptureSessionsData serverData, bool sound)
        {
            var data = new Server_CaptureSessionsData { Server_Disclaimer = serverData.Server_Disclaimer };
            // Every method entry goes to both copies, sound methods included, so each view sees
            // all the method texts.
            data.Server_Methods.AddRange(serverData.Server_Methods);
            foreach (Server_CaptureSiteData site in serverData.Server_Sites)
            {
                if ((audio.GetCaptureSession(site.Method) != null) == sound)
                    data.Server_Sites.Add(site);
            }
            return data;
        }
    }

    /// <summary>
    /// Video view model: builds the save-all, pick-video and two screen-recording sessions, and
    /// keeps a filtered list over the save-all session's items.
    /// </summary>
    public class CaptureVideoDataModel : ICaptureVideoDataModel
    {
        readonly ICaptureCoreManaged core;

        public CaptureVideoDataModel(ICaptureDataModel captureDataModel, ICaptureCoreManaged core, ICaptureVideoConfig config, IFeaturesValidator featuresValidator)
            : base(captureDataModel)
        {
            this.core = core;
            Config = config;
            _featuresValidator = featuresValidator;
            SaveAllVideoSession = new SaveAllVideoSession(captureDataModel, core);
            PickVideoSession = new PickVideoSession(captureDataModel, core);
            // Both screen-recording sessions are the same class; only the auto-detect flag
            // differs, true for the auto one and false for the manual one.
            RecordScreenAutoVideoSession = new RecordScreenVideoSession(captureDataModel, core, true);
            RecordScreenManualVideoSession = new RecordScreenVideoSession(captureDataModel, core, false);
            // Any change to the save-all items refilters, so FilteredItems follows added and
            // removed items with no explicit call.
            SaveAllVideoSession.CapturedItems.CollectionChanged += (s, e) => ApplyCurrentFilters();
            OnLicenseChanged();
        }

        /// <summary>
        /// Text filter kept between calls; SetFilterText replaces it and ApplyCurrentFilters reads
        /// it on each run.
        /// </summary>
        string filterText = string.Empty;

        public void SetSessionInformations(Server_CaptureSessionsData serverData) => setSessionInformations(serverData);

        /// <summary>
        /// Changing the filter kind rebuilds the list at once.
        /// </summary>
        public override void setCurrentVideoFilter(EVideoFilterType value)
        {
            CurrentVideoFilter = value;
            ApplyCurrentFilters();
        }

        // The engine tags what it records; the stand-in records nothing.
        public override void SetVideoSessionTags(TagsViewModel sessionTags) { }

        public override void setAutoDownloadVideo(bool value) => AutoDownloadVideo = value;

        public override bool ConvertVideoAsAudio { get; set; }

        /// <summary>
        /// True only while auto-download is on and the save-all session's current info has
        /// IsFernsehen set; with no current session info, the null check makes it false.
        /// </summary>
        public override bool IsTVRecordingStarted => AutoDownloadVideo && SaveAllVideoSession.CurrentSessionInfo?.IsFernsehen == true;

        /// <summary>
        /// Lists the save-all session's items whose title holds the filter text and whose state the
        /// filter type shows.
        /// </summary>
        public override void ApplyCurrentFilters()
        {
            // A fresh collection replaces FilteredItems on each run instead of editing the old
            // one. With filter ShowFailed and text "abc", an item passes only if
            // ContainsText("abc") holds and its IsFailed is set.
            var items = new ObservableCollection<CapturedItem>();
            foreach (CapturedItem item in SaveAllVideoSession.CapturedItems)
            {
                if (item.ContainsText(filterText) && isShownByFilter(item))
                    items.Add(item);
            }
            FilteredItems = items;
            CheckForItemsExisting();
        }

        /// <summary>
        /// Maps the filter kind to an item state; ShowAll and any value not listed show every item.
        /// </summary>
        bool isShownByFilter(CapturedItem item)
        {
            switch (CurrentVideoFilter)
            {
                case EVideoFilterType.ShowRecording:
                    // Items whose recording still runs count as recording.
                    return item.TormeraItem.isRunning();
                case EVideoFilterType.ShowSaved:
                    // The saved view keeps items whose IsInMO flag is set.
                    return item.TormeraItem.IsInMO;
                case EVideoFilterType.ShowFailed:
                    return item.TormeraItem.IsFailed;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Replaces the text and refilters straight away.
        /// </summary>
        public override void SetFilterText(string filterText)
        {
            this.filterText = filterText;
            ApplyCurrentFilters();
        }

        /// <summary>The session's streams are saved or failed when it ends: the lists show them so.</summary>
        public override void OnSessionFinished()
        {
            // Refiltering comes after the base call, so the list is built from the item states the
            // base leaves behind.
            base.OnSessionFinished();
            ApplyCurrentFilters();
        }

        public override string getReportProblemUrl() => GUIUtils.GetStringResource("SaveVideo_ReportProblemUrl");

        /// <summary>
        /// Link lookups answer with an empty format list and no description; a download request
        /// throws NotSupportedException.
        /// </summary>
        public override List<AlternativeQualityFormat> GetLinkAlternativeQualityFormats(string url) => new List<AlternativeQualityFormat>();
        public override LinkDescription GetLinkDescription(string url) => null;
        public override void DownloadLink(string link, List<PrimaryAlternativeQualityFormat> alternativeQualityFormatList, bool asAudio, CapturedItem item)
        {
            throw new NotSupportedException("Link download is not offered by this program");
        }

        /// <summary>
        /// The battery check is asked of the engine.
        /// </summary>
        public override bool IsRunningOnBattery() => core.IsRunningOnBattery();
    }

    public class SaveAllVideoSession : ISaveAllVideoSession
    {
        readonly ICaptureCoreManaged core;

        public SaveAllVideoSession(ICaptureDataModel dataModel, ICaptureCoreManaged core) : base(dataModel)
        {
            this.core = core;
        }

        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            // && short-circuits: the engine is asked to start only if the base start returns true,
            // and a failed engine start makes the result false.
            return base.startCaptureSession(sessionInfo, runConfigurationWizard) && core.StartCaptureSession(Type, sessionInfo);
        }

        /// <summary>
        /// Records the TV programme with its tags.
        /// </summary>
        public override bool startCaptureSessionFromTvTab(CaptureSessionInfo sessionInfo, bool playingInternally, TagsViewModel tags, bool runConfigurationWizard = false)
        {
            // Tags are set on the video model first, then the start goes through the video model
            // rather than straight to this session's own start.
            DataModel.VideoDataModel.SetVideoSessionTags(tags);
            return DataModel.VideoDataModel.StartCaptureSession(sessionInfo, runConfigurationWizard);
        }

        public override void stopCaptureSession()
        {
            // The engine stop is sent only while the session is not already stopped or stopping,
            // so repeated calls send it once; the base stop runs every time.
            if (!IsStoppedOrStopping)
                core.StopCaptureSession(Type);
            base.stopCaptureSession();
        }

        public override void startCaptureSessionRecording() => core.StartCaptureSession(Type, CurrentSessionInfo);
        public override void StopOperations() => stopCaptureSession();
        /// <summary>
        /// Cleanup resets the session without asking the engine to stop.
        /// </summary>
        public override void Cleanup() => resetSession();
    }

    public class PickVideoSession : IPickVideoSession
    {
        readonly ICaptureCoreManaged core;

        public PickVideoSession(ICaptureDataModel dataModel, ICaptureCoreManaged core) : base(dataModel)
        {
            this.core = core;
            // Pick-video keeps its own item list, separate from the save-all list the filters
            // read.
            CapturedItems = new ObservableCollection<CapturedItem>();
        }

        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            return base.startCaptureSession(sessionInfo, runConfigurationWizard) && core.StartCaptureSession(Type, sessionInfo);
        }

        public override void stopCaptureSession()
        {
            if (!IsStoppedOrStopping)
                core.StopCaptureSession(Type);
            base.stopCaptureSession();
        }

        public override void OnStreamCreated(CapturedItem item)
        {
            base.OnStreamCreated(item);
            // The base handles the item first; the list edit is then queued on UIDispatcher,
            // newest item at index 0, and UpdateProps runs in the same queued step.
            UIDispatcher.BeginInvoke(() => { CapturedItems.Insert(0, item); UpdateProps(); });
        }

        public override void OnStreamRemoved(CapturedItem item)
        {
            base.OnStreamRemoved(item);
            // Removal is queued on UIDispatcher in the same way as insertion.
            UIDispatcher.BeginInvoke(() => { CapturedItems.Remove(item); UpdateProps(); });
        }

        public override void startCaptureSessionRecording() => core.StartCaptureSession(Type, CurrentSessionInfo);
        public override void StopOperations() => stopCaptureSession();
        public override void Cleanup() => resetSession();
    }

    /// <summary>
    /// Screen recording, auto-detected or manual. While it records, a one-second poll stops it once
    /// the licence limit or the user's auto-stop time is passed.
    /// </summary>
    public class RecordScreenVideoSession : IRecordScreenVideoSession
    {
        readonly ICaptureCoreManaged core;
        /// <summary>
        /// DispatcherTimer ticks on the dispatcher thread; only onStateChanged starts or stops it.
        /// </summary>
        readonly DispatcherTimer pollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public RecordScreenVideoSession(ICaptureDataModel dataModel, ICaptureCoreManaged core, bool autoDetectVideo) : base(dataModel, autoDetectVideo)
        {
            this.core = core;
            // The tick handler is attached once, here; Poll does the work.
            pollTimer.Tick += (s, e) => Poll();
        }

        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            // The setup state is set before the base or the engine is asked, manual or auto by
            // IsManualRecordingSession.
            State = IsManualRecordingSession ? RecordScreenVideoSessionState.ManualSetup : RecordScreenVideoSessionState.AutoSetup;
            return base.startCaptureSession(sessionInfo, runConfigurationWizard) && core.StartCaptureSession(Type, sessionInfo);
        }

        public override void OnStreamStarted(CapturedItem item)
        {
            base.OnStreamStarted(item);
            // The started stream becomes the session's Item, and the Recording state is the one
            // onStateChanged starts the poll timer for.
            Item = item;
            State = RecordScreenVideoSessionState.Recording;
        }

        public override void stopCaptureSession()
        {
            if (!IsStoppedOrStopping)
                core.StopCaptureSession(Type);
            base.stopCaptureSession();
            // Stop also resets the screen-recording state, after the engine and the base have
            // stopped.
            resetRecordScreenVideoSession();
        }

        /// <summary>
        /// Stops the recording once HasRecordingReachedMaxDuration says so.
        /// </summary>
        public void Poll()
        {
            // A tick outside the Recording state does nothing, so only a running recording can be
            // cut off.
            if (State == RecordScreenVideoSessionState.Recording && HasRecordingReachedMaxDuration())
                stopCaptureSession();
        }

        protected override void onStateChanged()
        {
            // The timer runs only in Recording; any other state, e.g. Finalizing, stops it.
            if (State == RecordScreenVideoSessionState.Recording)
                pollTimer.Start();
            else
                pollTimer.Stop();
        }

        public override void SetVideoDetectionMinTop(int value) => core.SetVideoDetectionMinTop(value);
        public override void SetVideoDetectionMinLeft(int value) => core.SetVideoDetectionMinLeft(value);
        public override bool DetectVideo() => core.DetectVideo();
        public override bool HasDetectedPlayback() => core.HasDetectedPlayback();
        /// <summary>
        /// The recorded duration and the licence limit both come from the engine.
        /// </summary>
        protected override int getCaptureRecordedDuration() => core.GetCaptureRecordedDuration();
        protected override int getMaxRecordingDurationByLicense() => core.GetMaxRecordingDurationByLicense();
        public override bool HasRecordingStalled() => core.HasRecordingStalled();
        public override bool IsRecording() => core.IsRecording();
        public override void startCaptureSessionRecording() => core.StartCaptureSession(Type, CurrentSessionInfo);
        public override void StopOperations() => stopCaptureSession();
        /// <summary>
        /// Cleanup resets the screen-recording state but sends no stop to the engine.
        /// </summary>
        public override void Cleanup() => resetRecordScreenVideoSession();
    }
}
