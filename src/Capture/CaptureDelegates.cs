/*
 * Delegate types for a removed captured item, yes-or-no dialogs about browser, RAM and battery,
 * and the queued recording's succeeded and failed track counts.
 */
using ManagedInterfaces;

namespace Capture
{
    public delegate void ItemRemovedDelegate(CapturedItem item);

    public delegate bool ShowAskToOpenBrowserDialogDelegate();

    public delegate bool ShowNotEnoughRamToStartVideoRecordingDialogDelegate();

    public delegate bool ShowAverageRamForVideoRecordingDialogDelegate(ICaptureVideoConfig config);

    public delegate bool ShowComputerRunningOnBatteryDialogDelegate();

    public delegate void ShowQueuedRecordingResultsDialogDelegate(int succeededTrackCount, int failedTrackCount);
}
