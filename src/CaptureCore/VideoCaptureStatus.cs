namespace CaptureCore
{
    /// <summary>
    /// Counters reported by the capture engine for a running video capture.
    /// </summary>
    public class VideoCaptureStatus
    {
        public double videoFrameDurationSec;

        public long capturedVideoFrames_byCapturer;
        public long missedVideoFrames_byCapturer;
        public long insertedVideoFrames_byCapturer;
        public long droppedVideoFrames_byCapturer;
        public long reconstructedVideoFrames_byCapturer;
        public long timeStampMSec;
        public long lastCapturedVideoFrameTimeStampMSec_byCapturer;
        public double overallCapturedVideoFrameRate_byCapturer;
        public double currentCapturedVideoFrameRate_byCapturer;

        public int freeVideoBuffers;
        public int allVideoBuffers;
        public int videoBufferOverflowCount;
        public long droppedVideoFrames_byVideoBufferOverflow;
        public double droppedAudioDurationSec_byAudioBufferOverflow;
        public double droppedAudioDurationSec_byVideoBufferOverflow;

        public int freeAudioBuffers;
        public int allAudioBuffers;
        public int audioBufferOverflowCount;

        public double currentQuality;
        public double totalQuality;

        public long droppedVideoFrames_byEncoder;
        public long insertedVideoFrames_byEncoder;
        public double overallDroppedAndInsertedVideoFrameSec_byEncoder;
        public double currentDroppedAndInsertedVideoFrameRate_byEncoder;

        public VSyncStatus vsyncStatus;

        public class VSyncStatus
        {
            public AudioStatus audio;
            public VideoStatus video;
        }

        public class AudioStatus
        {
            public double movieTime;
            public long frameNumber;
            public long originalFrameNumber;
            public double audioDelay;
            public double audioVideoSyncOffset;
        }

        public class VideoStatus
        {
            public double movieTime;
            public long frameNumber;
            public long originalFrameNumber;
            public double videoDelay;
            public long currentFramesLost;
            public long totalFramesLost;
        }
    }
}
