/*
 * Models one captured audio stream: its id, the process it comes from, per-channel signal
 * strength, the current item and a data quality state. OnStarted resets quality to NoDataReceived
 * and starts a 100 ms dispatcher timer whose ticks call the abstract onDataQualityTimer. OnStopped
 * stops the timer, resets quality, detaches and clears the item. A quality change raises both a
 * property notification and the separate DataQualityChanged event that the owning recording
 * listens to. Visibility is decided from multiple-player mode, the process name and whether either
 * channel has ever shown a nonzero signal.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using ManagedInterfaces;

namespace Capture
{
    public abstract class SoundRecordingStream : BindableObject
    {
        /// <summary>
        /// Created with each stream; the constructor's call to initDataQualityTimer wires the
        /// handler and interval, so the timer is ready for the first OnStarted.
        /// </summary>
        DispatcherTimer dataQualityTimer = new DispatcherTimer();

        /// <summary>
        /// Reset to 0 on each start; in this class nothing else reads or changes it, so that is
        /// left to subclasses.
        /// </summary>
        protected int _dataQualityTimer_Ticks = 0;
        /// <summary>
        /// The time from which DataQuality_NoDataReceived_Interval is measured; it is reset on each
        /// start and by subclasses through DataQuality_NoDataReceived_Interval_Init.
        /// </summary>
        DateTime dataQuality_NoDataReceived_StartTime = DateTime.Now;

        ESoundRecordingDataQuality dataQuality = ESoundRecordingDataQuality.NoDataReceived;
        int dataQuality_NoDataReceived_Interval = 0;

        int signalStrengthLeft = 0;
        int signalStrengthRight = 0;

        CapturedItem currentItem = null;

        bool isStreamVisible = false;
        bool supportMultiplePlayersMode = false;

        /// <summary>
        /// Latched flags: each is set true by the first nonzero signal on its channel and is not
        /// cleared anywhere in this class.
        /// </summary>
        bool leftChanelHasActiveVolumeLevel = false;
        bool rightChanelHasActiveVolumeLevel = false;

        public SoundRecordingStream(int streamId)
        { 
            initDataQualityTimer();

            Id = streamId;
        }

        public int Id { get; protected set; }

        public void Attach( int streamId )
        {
            Id = streamId;
        }

        public void Detach()
        {
            Id = -1;
        }

        public bool IsAttached()
        {
            // -1 marks a detached stream: it is the value Detach writes and the id given to a
            // single-mode stream.
            return (Id != -1);
        }

        public void OnStarted()
        { 
            // Quality starts over at NoDataReceived before the timer begins checking.
            DataQuality = ESoundRecordingDataQuality.NoDataReceived;

            startDataQualityTimer();
        }

        public void OnStopped()
        { 
            stopDataQualityTimer();

            DataQuality = ESoundRecordingDataQuality.NoDataReceived;

            // After this, IsAttached returns false, so CountAttached no longer counts this stream.
            Detach();

            CurrentItem = null;
        }

        void initDataQualityTimer()
        { 
            dataQualityTimer.Tick += dataQualityTimer_Tick;
            // A 100 ms tick interval gives about ten quality checks per second.
            dataQualityTimer.Interval = new TimeSpan( 0, 0, 0, 0, 100 );
        }

        void startDataQualityTimer()
        {
            // Restarts the no-data clock, so the interval counts from this start.
            DataQuality_NoDataReceived_Interval_Init();

            _dataQualityTimer_Ticks = 0;

            dataQualityTimer.Start();
        }
        void stopDataQualityTimer()
        {
            dataQualityTimer.Stop();
        }
        void dataQualityTimer_Tick( object sender, EventArgs e )
        {
            onDataQualityTimer();
        }

        protected abstract void onDataQualityTimer();

        protected void DataQuality_NoDataReceived_Interval_Init()
        { 
            dataQuality_NoDataReceived_StartTime = DateTime.Now;

            DataQuality_NoDataReceived_Interval = 0;
        }

        protected void DataQuality_NoDataReceived_Interval_Update()
        { 
            // Whole seconds since the start time, truncated; for example, 2.9 s elapsed gives 2.
            DataQuality_NoDataReceived_Interval = (int) (DateTime.Now - dataQuality_NoDataReceived_StartTime).TotalSeconds;
        }

        public ESoundRecordingDataQuality DataQuality
        { 
            get { return dataQuality; }
            protected set
            { 
                // DataQualityChanged fires only when SetAndNotify returns true, and that value
                // decides whether the separate event is raised.
                if (SetAndNotify( ref dataQuality, value, nameof(DataQuality) ))
                {
                    if (DataQualityChanged != null)
                        DataQualityChanged( this, new PropertyChangedEventArgs( nameof(DataQuality) ) );
                }
            }
        }
        public event PropertyChangedEventHandler DataQualityChanged;

        public int DataQuality_NoDataReceived_Interval 
        { 
            get { return dataQuality_NoDataReceived_Interval; }
            protected set
            { 
                SetAndNotify( ref dataQuality_NoDataReceived_Interval, value, nameof(DataQuality_NoDataReceived_Interval) );
            }
        }

        public int SignalStrengthLeft
        { 
            get { return signalStrengthLeft; }
            set
            { 
                SetAndNotify( ref signalStrengthLeft, value, nameof(SignalStrengthLeft) );

                // The first nonzero signal latches the channel as active and rechecks visibility.
                // For a browser or sound card stream in multiple mode, this can then turn
                // visibility on.
                if (value != 0 && !leftChanelHasActiveVolumeLevel)
                {
                    LeftChanelHasActiveVolumeLevel = true;
                    CheckForStreamVisibility();
                }
            }
        }
        public int SignalStrengthRight
        { 
            get { return signalStrengthRight; }
            set
            { 
                SetAndNotify( ref signalStrengthRight, value, nameof(SignalStrengthRight) );
                if (value != 0 && !rightChanelHasActiveVolumeLevel)
                {
                    RightChanelHasActiveVolumeLevel = true;
                    CheckForStreamVisibility();
                }
            }
        }

        public CapturedItem CurrentItem
        {
            get { return currentItem; }
            set
            {
                SetAndNotify( ref currentItem, value, nameof(CurrentItem) );
            }
        }

        public bool IsStreamVisible
        {
            get { return isStreamVisible; }
            protected set
            {
                SetAndNotify( ref isStreamVisible, value, nameof(IsStreamVisible) );
            }
        }

        public string ProcessName { get; protected set; }

        public void SetProcessName( string name )
        {
            ProcessName = name;
        }

        public bool SupportMultiplePlayersMode 
        { 
            get { return supportMultiplePlayersMode; }
            protected set
            { 
                SetAndNotify( ref supportMultiplePlayersMode, value, nameof(SupportMultiplePlayersMode) );
            }
        }

        public void SetMultiplePlayersMode( bool isSupported )
        { 
            SupportMultiplePlayersMode = isSupported;
        }


        public bool LeftChanelHasActiveVolumeLevel 
        { 
            get { return leftChanelHasActiveVolumeLevel; }
            protected set
            { 
                SetAndNotify( ref leftChanelHasActiveVolumeLevel, value, nameof (LeftChanelHasActiveVolumeLevel) );
            }
        }

        public bool RightChanelHasActiveVolumeLevel 
        { 
            get { return rightChanelHasActiveVolumeLevel; }
            protected set
            { 
                SetAndNotify( ref rightChanelHasActiveVolumeLevel, value, nameof(RightChanelHasActiveVolumeLevel) );
            }
        }

        public void CheckForStreamVisibility()
        {
            // This method never hides a stream that is already visible.
            if (IsStreamVisible)
            {
                // do nothing if already visible
            }
            else
            // No multiple player mode normally means that we're doing an Audiobook and have now only 1 Stream anyway
            if (!SupportMultiplePlayersMode)
            {
                IsStreamVisible = true;

                // Players support multiple players instance (Spotify, ...)
            }
            else
            if (SupportMultiplePlayersMode && !IsRecordingFromBrowsersOrSoundCard() )
            { 
                IsStreamVisible = true;
            }
            else
            if (SupportMultiplePlayersMode && IsRecordingFromBrowsersOrSoundCard() && (LeftChanelHasActiveVolumeLevel || RightChanelHasActiveVolumeLevel))
            {
                IsStreamVisible = true;

                // Browser support multiple player (IBurp, Escapist Magazine, AM Anime Music, ...)
            }
            else
            {
                IsStreamVisible = false;
            }
        }

        public bool IsRecordingFromBrowsersOrSoundCard()
        {
            // A null or empty process name counts the same as a browser. Any other name is matched
            // exactly against a fixed list of browser executables, so it must already be lower
            // case, as OnStreamingProcessCreated supplies it.
            if (string.IsNullOrEmpty(ProcessName) || 
                ProcessName.Equals("chrome.exe") || ProcessName.Equals("firefox.exe") || ProcessName.Equals("opera.exe") || ProcessName.Equals("iexplore.exe") || ProcessName.Equals("edge.exe") || ProcessName.Equals("safari.exe") )
            // SoundCards do have the same behaviour as Browsers, so we just treat them the same!
            { 
                return true;
            }

            return false;
        }
    }
}
