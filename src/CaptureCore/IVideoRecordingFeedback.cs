namespace CaptureCore
{
    public interface IVideoRecordingFeedback
    {
        VideoRecordingFeedbackState State { get; }
        bool VideoBuffer_HasIssues { get; }
        int VideoBuffer_FreeBuffersPercent { get; }
        int VideoBuffer_DroppedVideoDurationSec { get; }
        int VideoBuffer_IssueCount { get; }
        bool Encoder_HasIssues { get; }
        double Encoder_OverallDroppedAndInsertedVideoFrameSec { get; }
        int Encoder_CurrentDroppedAndInsertedVideoFrameRate { get; }
        double OverallCapturedVideoFrameRate { get; }
        double CurrentCapturedVideoFrameRate { get; }
        double LastNSecAverageCapturedVideoFrameRate { get; }
        int IntervalWithFramesErrorsSec { get; }
        int IntervalWithErrorsSec { get; }
    }
}
