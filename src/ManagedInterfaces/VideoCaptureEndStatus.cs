namespace ManagedInterfaces
{
    /// <summary>
    /// The capture engine's counters at the end of a video capture (reported with the conversion telemetry).
    /// </summary>
    public class VideoCaptureEndStatus : CaptureCore.VideoCaptureStatus
    {
    }
}
