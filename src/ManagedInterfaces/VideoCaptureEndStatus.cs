namespace ManagedInterfaces
{
    /// <summary>
    /// The capture engine's totals at the end of a video capture, sent with the usage reports.
    /// </summary>
    public class VideoCaptureEndStatus
    {
        public long capturedVideoFrames_byCapturer;
        public long missedVideoFrames_byCapturer;
        public long droppedVideoFrames_byCapturer;
        public long insertedVideoFrames_byCapturer;
        public long droppedVideoFrames_byVideoBufferOverflow;
        public long droppedVideoFrames_byEncoder;
        public long insertedVideoFrames_byEncoder;
        public int videoBufferOverflowCount;
        public double videoFrameDurationSec;
        public double droppedAudioDurationSec_byAudioBufferOverflow;
        public double droppedAudioDurationSec_byVideoBufferOverflow;
        public int audioBufferOverflowCount;
    }
}
