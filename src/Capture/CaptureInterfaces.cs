/*
 * Contracts used across the capture code: empty marker interfaces, the URL list recorder and its
 * listener, site recognition from URLs, and the capture data model that the views and sessions
 * receive.
 */
using System.Collections.Generic;

namespace Capture
{
    public interface IRecordScreenVideoSticker
    {
    }

    public interface IPickVideoStickerWindowCreator
    {
    }

    public interface IDisplayResolutionManager
    {
    }

    public interface ICbUpdate
    {
    }

    public interface IBrowserUrlMonitor
    {
    }

    public interface ICaptureVideoQueuedRecording
    {
    }

    /// <summary>
    /// Callbacks for the recorder's run over a list and over each item; ShouldStopScheduling asks
    /// the listener whether to end the run.
    /// </summary>
    public interface IVideoUrlListRecorderListener
    {
        void OnSchedulingStarted();

        void OnSchedulingEnded();

        void OnItemSchedulingStarted(VideoUrlRecorderItem item);

        void OnItemSchedulingEnded(VideoUrlRecorderItem item);

        bool ShouldStopScheduling();
    }

    /// <summary>
    /// SetListener and SetUrlList prepare the recorder before Start is called with a browser id;
    /// Stop and Skip act on a running list.
    /// </summary>
    public interface IVideoUrlListRecorder
    {
        void SetListener(IVideoUrlListRecorderListener listener);

        void SetUrlList(List<VideoUrlRecorderItem> urlList);

        void Start(string browserId);

        void Stop();

        void Skip();
    }

    /// <summary>
    /// Recognises capture sites from URLs.
    /// </summary>
    public interface IDomainRecognizer
    {
        string GetSiteHintSourceKey(string url);

        bool IsQueueRecordable(string url);
    }

    /// <summary>
    /// The capture engine's data model: the audio and video views and the per-feature mute and
    /// volume settings.
    /// </summary>
    public interface ICaptureDataModel
    {
        /// <summary>
        /// CaptureDataModel implements this by passing each call to the engine, except for the two
        /// view properties.
        /// </summary>
        IDomainRecognizer DomainRecognizer { get; }

        ICaptureVideoDataModel VideoDataModel { get; }

        CommonAudioVideoDataModel AudioDataModel { get; }

        bool IsCaptureFeatureMuted(CaptureFeature feature);

        void SetCaptureFeatureMuted(CaptureFeature feature, bool muted);

        int GetCaptureFeatureVolumeLevel(CaptureFeature feature);

        void SetCaptureFeatureVolumelevel(CaptureFeature feature, int volumeLevel);

        void doAction(CapturedItem item, CapturedItemAction action);
    }
}
