using System;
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

        /// <summary>
        /// The name the engine gives the captured stream (the video's or track's title); empty while
        /// it knows none.
        /// </summary>
        public virtual string Title
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Whether the title holds the filter text, in any case; an empty filter text takes every item.
        /// </summary>
        public bool ContainsText(string filterText)
        {
            return string.IsNullOrEmpty(filterText) || (Title ?? string.Empty).IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
