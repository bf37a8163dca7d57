namespace CaptureCore
{
    public enum VideoRecordingFeedbackState
    {
        OK,
        Warning,
        FramesWarning,
        Error,
        ErrorInPast
    }
}
