/*
 * Enumerations shared by the capture code: session methods, feature flags, session states, filter
 * kinds, RAM levels and selection kinds.
 */
using System;

namespace Capture
{
    /// <summary>
    /// None is 0, the default; the last three values are the sound methods for which
    /// CaptureAudioDataModel holds sessions.
    /// </summary>
    public enum CaptureSessionMethod
    {
        None,
        SaveAll,
        PickVideo,
        RecordScreenAuto,
        RecordScreenManual,
        InternetRecordingAudio,
        SoundRecordingContinuosly,
        SoundRecordingWithTagging
    }

    /// <summary>
    /// The values are powers of two, so features combine as flags: VideoRecording | Tagging is 18.
    /// </summary>
    [Flags]
    public enum CaptureFeature
    {
        Primary = 1,
        VideoRecording = 2,
        SoundRecording = 8,
        Tagging = 16
    }

    public enum CapturedItemAction
    {
        capturedItemActionCancel
    }

    public enum PickVideoSessionState
    {
        Idle
    }

    /// <summary>
    /// RecordScreenVideoSession sets AutoSetup or ManualSetup on start and Recording on the first
    /// started stream; its poll timer runs only in Recording.
    /// </summary>
    public enum RecordScreenVideoSessionState
    {
        Init,
        AutoSetup,
        ManualSetup,
        Detecting,
        Recording,
        Finalizing,
        Cleanup
    }

    public enum SoundRecordingWithTaggingAudioSessionState
    {
        Idle
    }

    public enum QueueState
    {
    }

    public enum ESoundRecordingDataQuality
    {
        NoDataReceived,
        VolumeLevelTooLow
    }

    public enum SiteHintPlayerType
    {
        Web
    }

    public enum CaptureVideoRecordingMode
    {
        Normal,
        Queued
    }

    public enum CaptureVideoNormalSubmode
    {
        ChooseSource,
        ShowRecordings
    }

    public enum OpenedSourcesListenerState
    {
        STOPPED,
        STARTED
    }

    /// <summary>
    /// Which captured items the video view lists: all, those still recording, those saved to the
    /// music organizer, or the failed ones.
    /// </summary>
    public enum EVideoFilterType
    {
        /// <summary>
        /// ShowAll is also what CaptureVideoDataModel falls back to for any kind it does not check.
        /// </summary>
        ShowAll,
        ShowRecording,
        ShowSaved,
        ShowFailed
    }

    public enum RamLevelForRecording
    {
        Poor,
        Average,
        Good
    }

    public enum LastSelected
    {
        None,
        Method,
        Site
    }

    public enum FeatureState
    {
        None
    }

}
