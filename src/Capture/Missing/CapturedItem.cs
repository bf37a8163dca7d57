using CaptureCore;

namespace Capture
{
    /// <summary>
    /// One stream captured by the engine: the core item with its capture state and the item record
    /// it produces.
    /// </summary>
    public abstract class CapturedItem
    {
        public abstract ICaptureCoreItem CoreItem { get; }

        public abstract CaptureCoreTormeraItemBase TormeraItem { get; }

        public abstract bool IsStalled { get; }

        /// <summary>
        /// Local-time ticks of the moment the item stalled.
        /// </summary>
        public abstract long StalledTimeStamp { get; }

        public abstract void setVideoWasAlreadyRunningWhenRecordingStarted();
    }
}
