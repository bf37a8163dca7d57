/*
 * Base for video capture sessions. It tracks items whose streams started, reports volume and mute
 * for video recording through the data model, estimates machine recording capability and drives a
 * once-per-second debug info timer. Starting records the session info, clears item tracking and
 * resets the stopped flag before the base start; stopping runs the base stop only once per start.
 * OnStreamStarted marks items that began within five seconds of session start and copies the
 * session's movie name quality into newly seen items. Setting HasDebugInfo starts or stops the
 * timer, whose ticks fill PerformanceInfo.DebugInfo and log it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Threading;

namespace Capture
{
    public abstract class VideoSession : CaptureSession
    {
        public static bool SimulateVideoFailureOnPerformanceButton = false;

        /// <summary>
        /// Five seconds: a stream starting within this time of SessionStartedTime is treated as
        /// already running when the session began.
        /// </summary>
        public static TimeSpan MinSecondsToDetectIfVideoWasAlreadyRunningWhenSessionStarted = new TimeSpan( 0, 0, 5 );

        DispatcherTimer debugInfoTimer;
        bool hasItems = false;
        CaptureCore.ICaptureCoreItem performanceInfo = null;

        /// <summary>
        /// Cached result of CalculateRecordingCapabilities, computed on the first
        /// GetRecordingCapabilities call and kept for the life of the object.
        /// </summary>
        RecordingCapabilities _recordingCapabilities = RecordingCapabilities.Good;  // by default
        bool _hasCalculatedRecordingCapabilities = false;

        bool _hasDebugInfo = false;

        protected VideoSession( ICaptureDataModel dataModel, CaptureSessionMethod sessionType, CaptureFeature captureFeature )
            : base( dataModel, sessionType, captureFeature )
        {
            debugInfoTimer = new DispatcherTimer();
            debugInfoTimer.Interval = TimeSpan.FromSeconds( 1 );

            debugInfoTimer.Tick += debugInfoTimer_Tick;
        }

        /// <summary>
        /// Items seen by OnStreamStarted and not yet removed; the list is cleared on both start and
        /// stop.
        /// </summary>
        List<CapturedItem> _allItems = new System.Collections.Generic.List<CapturedItem>();

        public override bool startCaptureSession( CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false )
        {
            // Cleared so that a stop after this start runs again.
            _sessionAlreadyStopped = false;
            _allItems.Clear();

            CurrentSessionInfo = sessionInfo;

            DebugInfoRetriever retriever = DebugInfoRetriever.Instance;

            return base.startCaptureSession( sessionInfo, runConfigurationWizard );
        }

        bool _sessionAlreadyStopped = false;
        public bool IsStoppedOrStopping
        {
            get { return _sessionAlreadyStopped; }
        }

        public override void stopCaptureSession()
        {
            // Issues have been seen with a pending SessionStopped, but currentSession being set to null afterwards so lets get paranoid and just clear the currentSession
            if (_sessionAlreadyStopped)
                return;

            // Set before the base stop, so a repeated call during or after it returns at once;
            // only startCaptureSession resets it.
            _sessionAlreadyStopped = true;

            base.stopCaptureSession();

            // The item list is emptied only after the base stop has run.
            _allItems.Clear();
        }

        public bool HasItems
        {
            get { return hasItems; }
            set
            {
                SetAndNotify( ref hasItems, value, "HasItems" );
            }
        }

        public CaptureCore.ICaptureCoreItem PerformanceInfo
        {
            get { return performanceInfo; }
            set
            {
                SetAndNotify( ref performanceInfo, value, "PerformanceInfo" );
            }
        }

        public enum RecordingCapabilities
        {
            Good,
            Average,
            Poor
        }

        public RecordingCapabilities GetRecordingCapabilities()
        {
            if (!_hasCalculatedRecordingCapabilities)
            {
                _recordingCapabilities = CalculateRecordingCapabilities();
                _hasCalculatedRecordingCapabilities = true;
            }

            return _recordingCapabilities;
        }

        RecordingCapabilities CalculateRecordingCapabilities()
        {
            // Examples: a reading of 2400 gives Good. A reading of 1600 gives Average if the CPU
            // name contains "core" in any case, Poor for other names, and Average if the name
            // cannot be read. A reading of 0 counts as unreadable and gives Good.
            uint max_speed = BelsaTra.Utils.MachineConfiguration.getCpuMaxClockSpeed();
            if (max_speed != 0)
            {
                if (max_speed >= 2000)
                { 
                    return RecordingCapabilities.Good;
                }
                else
                {
                    // poor if old!?

                    // cpu name?
                    string cpu_name = BelsaTra.Utils.MachineConfiguration.getCpuName();
                    if (!string.IsNullOrEmpty( cpu_name ))
                    {
                        string lower_case_cpu_name = cpu_name.ToLower();
                        if (lower_case_cpu_name.Contains( "core" ))
                            return RecordingCapabilities.Average;
                        else
                            return RecordingCapabilities.Poor;
                    }
                    else
                    {
                        BelsaTra.Utils.Logger.Instance().WriteLog( BelsaTra.Utils.LogLevels.WARNING, "CalculateRecordingCapabilities(): failed to read cpu name" );

                        return RecordingCapabilities.Average;
                    }
                }
            }
            else
            {
                BelsaTra.Utils.Logger.Instance().WriteLog( BelsaTra.Utils.LogLevels.WARNING, "CalculateRecordingCapabilities(): failed to read cpu max speed" );
                return RecordingCapabilities.Good;  // assume it's ok
            }
        }

        public List<SiteHintBrowser> GetAllBrowsers()
        { 
            List<SiteHintBrowser> browsers = new List<SiteHintBrowser>();

            // Only the first site with a non-null browser list contributes; break skips later
            // sites, and the result is empty if no site has a list.
            foreach (SiteSessionInfo site in _dataModel.VideoDataModel.getAllSites())
            {
                if (site.Browsers != null)
                {
                    browsers.AddRange( site.Browsers );
                    break;
                }
            }

            return browsers;
        }
        
        public override void OnStreamCreated( CapturedItem item )
        {
            base.OnStreamCreated( item );
        }

        public override void OnStreamStarted( CapturedItem item )
        {
            // Example: a stream starting 4 s after session start is marked (4 ≤ 5), one starting
            // exactly 5 s after is marked too, and one at 6 s is not.
            if (DateTime.Now - SessionStartedTime <= MinSecondsToDetectIfVideoWasAlreadyRunningWhenSessionStarted)
            {
                item.setVideoWasAlreadyRunningWhenRecordingStarted();
            }

            // Repeated starts of the same item add it only once and copy the movie name quality
            // only the first time, while the already-running mark applies on every call inside the
            // window.
            if (!_allItems.Contains( item ))
            {
                if (CurrentSessionInfo != null)
                {
                    item.CoreItem.MovieNameQuality = CurrentSessionInfo.MovieNameQuality;
                }

                _allItems.Add( item );
            }

            base.OnStreamStarted( item );
        }

        public override void OnStreamRemoved( CapturedItem item )
        {
            // Removing an item that is not in the list changes nothing.
            _allItems.Remove( item );

            base.OnStreamRemoved( item );
        }

        /// <summary>
        /// Re-raises both notifications without writing anything, so bound views read the values
        /// again from the data model.
        /// </summary>
        public void UpdateVolume()
        { 
            Notify( nameof( IsMuted ) );
            Notify( nameof( VolumeLevel ) );
        }

        public virtual bool IsMuted
		{
            get { return _dataModel.IsCaptureFeatureMuted( CaptureFeature.VideoRecording ); }
            set
            {
                if (value == _dataModel.IsCaptureFeatureMuted( CaptureFeature.VideoRecording ))
                    return; // no change

                _dataModel.SetCaptureFeatureMuted( CaptureFeature.VideoRecording ,value );
                Notify( nameof( IsMuted ) );
            }
        }

        public virtual int VolumeLevel
        { 
            get { return _dataModel.GetCaptureFeatureVolumeLevel( CaptureFeature.VideoRecording ); }
            set
            {
                if (value == _dataModel.GetCaptureFeatureVolumeLevel( CaptureFeature.VideoRecording ))
                    return; // no change

                _dataModel.SetCaptureFeatureVolumelevel( CaptureFeature.VideoRecording,value );
                Notify( nameof(VolumeLevel) );
            }
        }

        public bool HasDebugInfo
        {
            get { return _hasDebugInfo;  }
            set
            {
                // Only a real change starts or stops the timer; the notification below fires on
                // every set.
                if (_hasDebugInfo != value)
                {
                    _hasDebugInfo = value;

                    if (_hasDebugInfo)
                    {
                        if (!debugInfoTimer.IsEnabled)
                        {
                            debugInfoTimer.Start();
                        }
                    }
                    else
                    {
                        if (debugInfoTimer.IsEnabled)
                        {
                            debugInfoTimer.Stop();
                        }

                        // Turning debug info off also clears the last retrieved info on the
                        // performance item.
                        if (PerformanceInfo != null)
                            PerformanceInfo.DebugInfo = null;
                    }
                }

                Notify( "HasDebugInfo" );
            }
        }

        public bool VSyncAnalysis
        {
            // Stored in the data model's video config; the setter notifies on every set, whether
            // the value changed or not.
            get { return _dataModel.VideoDataModel.Config.VSyncAnalysis; }
            set
            {
                _dataModel.VideoDataModel.Config.VSyncAnalysis = value;

                Notify( "VSyncAnalysis" );
            }
        }

        void debugInfoTimer_Tick( object sender, EventArgs e )
        {
            if (PerformanceInfo != null)
            {
                // Each tick replaces DebugInfo and builds one comma-separated line for the trace
                // log; for example, two entries give "a: 1, b: 2". Nothing happens while
                // PerformanceInfo is null.
                PerformanceInfo.DebugInfo = DebugInfoRetriever.Instance.Retrieve( PerformanceInfo, VSyncAnalysis, ActiveTagPollingBroken );

                string debug_string = string.Empty;
                foreach (KeyValuePair<string, string> entry in PerformanceInfo.DebugInfo)
                { 
                    if (!string.IsNullOrEmpty( debug_string ))
                        debug_string += ", ";

                    debug_string += entry.Key + ": " + entry.Value;
                }

                BelsaTra.Utils.Logger.Instance().WriteLog( BelsaTra.Utils.LogLevels.TRACE, "DebugInfo: " + debug_string );
            }
        }
    }
}
