/*
 * Tracks sound recording as one or many SoundRecordingStream objects and exposes their combined
 * status for binding. OnStarted picks a mode. In single mode it creates one stream with id -1 and
 * holds it in Stream. In multiple-player mode, streams are added and removed per streaming process
 * through OnStreamingProcessCreated and OnStreamingProcessDestroyed, keyed by process id. Item
 * start and end events set or clear CurrentItem on the matching stream. Each stream's
 * DataQualityChanged event refreshes NoDataReceived and VolumeLevelTooLow, and changes to Streams
 * refresh HasOneStream and, in multiple mode, Stream. Mute and volume are read and written through
 * the data model for the sound recording feature.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using ManagedInterfaces;

namespace Capture
{
    public abstract class SoundRecordingBase : BindableObject
    {
        private ICaptureDataModel _captureDataModel = null;

        private bool isActive = false;

        private bool firstAudioDataReceived = false;
        
        private bool canHaveHighSpeedHooking = false;
        /// <summary>
        /// Backing field of CanHaveOptimizationsForAudiobooks; CanEnableOptimizationsForAudiobooks
        /// reads it directly.
        /// </summary>
        public bool canHaveOptimizationsForAudiobooks = false;

        /// <summary>
        /// Set on each OnStarted and read by every later event handler to choose single-stream or
        /// per-process behaviour.
        /// </summary>
        protected bool _allowMultiplePlayersInstances;

        /// <summary>
        /// Starts at 1 and is reset to 1 when multiple mode starts. It goes up by one when a
        /// non-browser stream is created and down by one when that stream is destroyed. Example:
        /// two such processes created gives 3; one destroyed gives 2.
        /// </summary>
        private int nextPlayerInstanceNumber = 1;

        private SoundRecordingStream stream = null;

        protected SoundRecordingBase(ICaptureDataModel dataModel)
        {

            _captureDataModel = dataModel;

            _allowMultiplePlayersInstances = false;

            Streams = new SoundRecordingStreamObservableCollection();
            // Subscribed once here, so every add, remove or clear of Streams updates HasOneStream
            // and, in multiple mode, the Stream shortcut.
            Streams.CollectionChanged += Streams_CollectionChanged;
            

        }

        public bool IsActive
        {
            get { return isActive; }
            protected set
            {
                SetAndNotify( ref isActive, value, nameof(IsActive) );
            }
        }

        public bool FirstAudioDataReceived
        {
            get { return firstAudioDataReceived; }
            set
            {
                // The names passed are the two derived CanEnable properties, because both depend
                // on this flag.
                SetAndNotify( ref firstAudioDataReceived, value, nameof(CanEnableHighSpeedHooking), nameof(CanEnableOptimizationsForAudiobooks) );
            }
        }

        public bool CanHaveHighSpeedHooking
        {
            get { return canHaveHighSpeedHooking; }
            set
            {
                SetAndNotify( ref canHaveHighSpeedHooking, value, nameof(CanHaveHighSpeedHooking), nameof(CanEnableHighSpeedHooking) );
            }
        }

        public bool CanEnableHighSpeedHooking
        {
            // True only while hooking is allowed and no audio data has arrived yet; for example,
            // allowed but with data already received gives false.
            get { return (CanHaveHighSpeedHooking && !firstAudioDataReceived); }            
        }

        public abstract bool IsHooking { get; }

        public abstract bool IsHighSpeedHookingEnabled { get; set; }

        public bool CanHaveOptimizationsForAudiobooks
        {
            get { return canHaveOptimizationsForAudiobooks; }
            set
            {
                SetAndNotify( ref canHaveOptimizationsForAudiobooks, value, nameof(CanHaveOptimizationsForAudiobooks), nameof(CanEnableOptimizationsForAudiobooks) );
            }
        }

        public bool CanEnableOptimizationsForAudiobooks
        {
            // Same rule as CanEnableHighSpeedHooking, applied to the audiobook option.
            get { return ((canHaveOptimizationsForAudiobooks)  && !firstAudioDataReceived); }
        }

        public abstract bool IsOptimizedForAudiobooks { get; set; }

        public bool IsMuted
        {
            get { return _captureDataModel.IsCaptureFeatureMuted( CaptureFeature.SoundRecording ); }
            set
            {
                _captureDataModel.SetCaptureFeatureMuted( CaptureFeature.SoundRecording, value );
                // Notifies on every set, even when the value is unchanged, unlike VolumeLevel.
                Notify( nameof(IsMuted) );
            }
        }

        public int VolumeLevel
        {
            get { return _captureDataModel.GetCaptureFeatureVolumeLevel( CaptureFeature.SoundRecording ); }
            set
            {
                // Compares against the data model's current value, so an equal write neither
                // reaches the data model nor raises a notification.
                if (value == _captureDataModel.GetCaptureFeatureVolumeLevel( CaptureFeature.SoundRecording ))
                    return; // no change

                _captureDataModel.SetCaptureFeatureVolumelevel( CaptureFeature.SoundRecording, value );
                Notify( nameof(VolumeLevel) );
            }
        }

        public void OnStarted( bool allowMultiplePlayersInstances )
        {
            _allowMultiplePlayersInstances = allowMultiplePlayersInstances;

            // Reset so both CanEnable options are available again for the new recording.
            FirstAudioDataReceived = false;

            // Streams from an earlier run are cleared before the mode decides what to add.
            Streams.ClearSafe();
            if (_allowMultiplePlayersInstances)
            {
                // In multiple mode no stream exists yet; streams appear later as streaming
                // processes are created.
                NextPlayerInstanceNumber = 1;
            }
            else
            {
                // Single mode uses one stream with id -1, the value IsAttached treats as not
                // attached.
                Stream = CreateStream( -1 );

                stream.CheckForStreamVisibility();

                // Adding the stream fires CollectionChanged; in single mode that handler leaves
                // Stream as set here.
                Streams.AddSafe( Stream );

                Stream.OnStarted();
                // Subscribed after OnStarted, so a quality change raised inside that OnStarted
                // call does not reach this handler.
                Stream.DataQualityChanged += Stream_DataQualityChanged;
            }

            IsActive = true;
        }

        public void OnStopped()
        { 
            if (_allowMultiplePlayersInstances)
            {
            }
            else
            {
                if (Stream != null)
                {
                    Stream.OnStopped();
                    // Unsubscribed before removal, so the discarded stream no longer triggers the
                    // combined notifications.
                    Stream.DataQualityChanged -= Stream_DataQualityChanged;

                    Streams.RemoveSafe( Stream );
                    Stream = null;
                }
            }

            // The final clear runs through the UI dispatcher. In multiple mode, streams still
            // present are removed here without a call to their OnStopped.
            BelsaTra.Utils.UIDispatcher.Invoke( delegate
            {
            Streams.ClearSafe();
            } );

            IsActive = false;
        }

        public void OnItemStarted( CapturedItem item )
        { 
            if (_allowMultiplePlayersInstances)
            { 
                BelsaTra.Utils.Logger.Instance().WriteLog( BelsaTra.Utils.LogLevels.DEBUG, $"CSoundRecording.OnItemStarted(): streamingProcessid: {item.CoreItem.StreamingProcessId}, itemId: {item.CoreItem.MetaWebId}" );

                // Looked up by streaming process id; an item whose process has no stream is
                // ignored.
                SoundRecordingStream stream = Streams.GetSafe( item.CoreItem.StreamingProcessId );
                if (stream != null)
                    stream.CurrentItem = item;
            }
            else
            {
                if (Stream != null)
                    Stream.CurrentItem = item;
            }
        }

        public void OnItemEnded( CapturedItem item )
        { 
            if (_allowMultiplePlayersInstances)
            { 
                BelsaTra.Utils.Logger.Instance().WriteLog( BelsaTra.Utils.LogLevels.DEBUG, $"CSoundRecording.OnItemEnded(): streamingProcessid: {item.CoreItem.StreamingProcessId}, itemId: {item.CoreItem.MetaWebId}" );

                SoundRecordingStream stream = Streams.GetSafe( item.CoreItem.StreamingProcessId );
                if (stream != null)
                {
                    // Cleared only if the stream still shows this item. Example: items A then B
                    // start on the same process and A ends afterwards; CurrentItem stays B.
                    if (stream.CurrentItem == item)
                        stream.CurrentItem = null;
                }
            }
            else
            {
                if (Stream != null && Stream.CurrentItem == item)
                    Stream.CurrentItem = null;
            }
        }

        public void OnStreamingProcessCreated( CaptureCore.StreamingProcessInfo processInfo )
        {
            if (_allowMultiplePlayersInstances)
            {
                BelsaTra.Utils.Logger.Instance().WriteLog( BelsaTra.Utils.LogLevels.DEBUG, $"CSoundRecording.OnStreamingProcessCreated(): streamingProcessid: {processInfo.ProcessId}" );

                SoundRecordingStream stream = Streams.GetSafe( processInfo.ProcessId );
                // A second creation for an existing process id is only logged as a warning.
                if (stream == null)
                { 
                    stream = CreateStream(processInfo.ProcessId);
                    // Mode and process name are set before the visibility check, because
                    // CheckForStreamVisibility depends on both.
                    stream.SetMultiplePlayersMode(_allowMultiplePlayersInstances);
                    stream.SetProcessName(processInfo.ExeFileName.ToLower());

                    stream.CheckForStreamVisibility();

                    // Browser and sound card streams do not count toward the player instance
                    // number; only other processes add 1.
                    if (!stream.IsRecordingFromBrowsersOrSoundCard())
                    {
                        NextPlayerInstanceNumber_Update(1);
                    }

                    Streams.AddSafe( stream );

                    stream.OnStarted();
                    stream.DataQualityChanged += Stream_DataQualityChanged;
                }
                else
                {
                    BelsaTra.Utils.Logger.Instance().WriteLog( BelsaTra.Utils.LogLevels.WARNING, $"CSoundRecording.OnStreamingProcessCreated(): streamingProcessid: {processInfo.ProcessId} already exists" );
                }
            }
        }
        
        public void OnStreamingProcessDestroyed( CaptureCore.StreamingProcessInfo processInfo )
        {
            if (_allowMultiplePlayersInstances)
            {
                BelsaTra.Utils.Logger.Instance().WriteLog( BelsaTra.Utils.LogLevels.DEBUG, $"CSoundRecording.OnStreamingProcessDestroyed(): streamingProcessid: {processInfo.ProcessId}" );

                SoundRecordingStream stream = Streams.GetSafe( processInfo.ProcessId );
                if (stream != null)
                {
                    // As there was a conflict with Browser and SoundCards and the player instance number was either incremented or decremented by 2 lets avoid this issue.
                    if (!stream.IsRecordingFromBrowsersOrSoundCard())
                    {
                        // Mirrors the increment in OnStreamingProcessCreated with the same process
                        // name test, so the creation and destruction of one process balance out.
                        NextPlayerInstanceNumber_Update(-1);
                    }

                    stream.OnStopped();
                    stream.DataQualityChanged -= Stream_DataQualityChanged;

                    // RemoveSafe runs on the UI dispatcher, and the resulting CollectionChanged
                    // updates Stream and HasOneStream.
                    Streams.RemoveSafe( stream );
                }
                else
                {
                    BelsaTra.Utils.Logger.Instance().WriteLog( BelsaTra.Utils.LogLevels.WARNING, $"CSoundRecording.OnStreamingProcessDestroyed(): streamingProcessid: {processInfo.ProcessId} not found" );
                }
            }
        }

        private void Streams_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            if (_allowMultiplePlayersInstances)
            {
                // In multiple mode Stream follows the collection: it is the single stream when
                // exactly one exists, otherwise null.
                Stream = Streams.GetTheOnlyOneSafe();
            }
            else
            {
                // do nothing
            }

            Notify( nameof(HasOneStream) );
        }

        private void Stream_DataQualityChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            // A quality change on any one stream re-raises both combined properties, since either
            // may have changed.
            Notify( nameof(NoDataReceived) );
            Notify( nameof(VolumeLevelTooLow) );
            
        }

        public bool NoDataReceived
        {
            // All returns true on an empty collection, so with no streams this reports no data
            // received.
            get { return Streams.HaveAllNoDataReceived(); }
        }

        public bool VolumeLevelTooLow
        {
            // True if at least one stream reports a too-low volume level; false when Streams is
            // empty.
            get { return Streams.HasAnyVolumeLevelTooLow(); }
        }

        public bool HasOneStream
        {
            get { return Streams.CountSafe == 1; }
        }

        public int NextPlayerInstanceNumber 
        { 
            get { return nextPlayerInstanceNumber; }
            set
            {
                // An equal value returns early, so neither the delayed UI notification nor
                // NextPlayerInstanceNumberChanged fires.
                if (nextPlayerInstanceNumber == value)
                    return;

                nextPlayerInstanceNumber = value;
                UIDelayedNotify( nameof(NextPlayerInstanceNumber));

                // Raised directly on the caller's thread, separately from the delayed UI
                // notification above.
                if (NextPlayerInstanceNumberChanged != null)
                    NextPlayerInstanceNumberChanged( this, new PropertyChangedEventArgs( nameof(NextPlayerInstanceNumber) ) );
            } 
        }
        public event PropertyChangedEventHandler NextPlayerInstanceNumberChanged;

        void NextPlayerInstanceNumber_Update( int count )
        {
            NextPlayerInstanceNumber += count;
        }

        /// <summary>
        /// Subclasses build the concrete stream; the id is -1 in single mode and the process id in
        /// multiple mode.
        /// </summary>
        protected abstract SoundRecordingStream CreateStream( int streamId );

        public SoundRecordingStream Stream
        {
            get { return stream; }
            set
            {
                SetAndNotify( ref stream, value, nameof(Stream) );
            }
        }

        public SoundRecordingStreamObservableCollection Streams { get; set; }
    }
}
