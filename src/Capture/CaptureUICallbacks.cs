/*
 * Static hook points through which capture code asks the UI for confirmations and dialogs; the UI
 * assigns them and capture code calls them. CanStartRecording treats an unassigned RAM or battery
 * hook as permission to continue.
 */
using ManagedInterfaces;
using BelsaTra.Utils;

#nullable disable
namespace Capture
{
  public class CaptureUICallbacks
  {
    public static CaptureUICallbacks.EnforceNonHsdSystemDefaultPlaybackDeviceDialogDelegate EnforceNonHsdSystemDefaultPlaybackDeviceDialog = null;
    public static ShowAskToOpenBrowserDialogDelegate ShowAskToOpenBrowserDialog;
    public static ShowNotEnoughRamToStartVideoRecordingDialogDelegate ShowNotEnoughRamToStartVideoRecordingDialog;
    public static ShowAverageRamForVideoRecordingDialogDelegate ShowAverageRamForVideoRecordingDialog;
    public static ShowComputerRunningOnBatteryDialogDelegate ShowComputerRunningOnBatteryDialog;
    public static ShowQueuedRecordingResultsDialogDelegate ShowQueuedRecordingResultsDialog;
    public static IPickVideoStickerWindowCreator PickVideoStickerWindowCreator;

    public delegate bool EnforceNonHsdSystemDefaultPlaybackDeviceDialogDelegate();
  }
}
