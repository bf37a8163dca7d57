using System.Collections.Generic;
using ManagedInterfaces;

namespace CaptureCore
{
    /// <summary>
    /// The capture engine's view of one captured stream.
    /// </summary>
    public interface ICaptureCoreItem
    {
        bool IsVideoWindowValid { get; }
        bool IsScreenCaptured { get; }
        MovieNameQuality MovieNameQuality { set; }
        int StreamingProcessId { get; }
        string MetaWebId { get; }
        VideoCaptureStatus VideoCaptureStatus { get; }
        IVideoRecordingFeedback VideoRecordingFeedback { get; }
        int VariancePercentage { get; }
        Dictionary<string, string> DebugInfo { get; set; }
    }
}
