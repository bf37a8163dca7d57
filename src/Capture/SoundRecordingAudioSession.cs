namespace Capture
{
    /// <summary>
    /// Base of the sessions that record sound; SoundRecording tracks the streams.
    /// </summary>
    public abstract class SoundRecordingAudioSession : CaptureSession
    {
        protected SoundRecordingAudioSession(ICaptureDataModel dataModel, CaptureSessionMethod sessionType, CaptureFeature captureFeature)
            : base(dataModel, sessionType, captureFeature)
        {
        }

        SoundRecordingBase soundRecording = null;
        public SoundRecordingBase SoundRecording
        {
            get { return soundRecording; }
            protected set { SetAndNotify(ref soundRecording, value, "SoundRecording"); }
        }
    }
}
