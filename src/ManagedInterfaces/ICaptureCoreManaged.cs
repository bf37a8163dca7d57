namespace ManagedInterfaces
{
    /// <summary>
    /// The kernel's capture core, as far as the dashboard uses it.
    /// </summary>
    public interface ICaptureCoreManaged
    {
        IOpenedSourcesMonitor GetConvertedOpenedSourcesMonitor();

        // What the capture sessions need from the engine. The engine reports back through the
        // listener: session started/finished, captured streams and the site data from the server.
        void SetCaptureListener(Capture.ICaptureCoreListener listener);
        bool StartCaptureSession(Capture.CaptureSessionMethod method, Capture.CaptureSessionInfo sessionInfo);
        void StopCaptureSession(Capture.CaptureSessionMethod method);
        Capture.IDomainRecognizer DomainRecognizer { get; }
        Capture.IBrowserUrlMonitor BrowserUrlMonitor { get; }
        Capture.IVideoUrlListRecorder VideoUrlListRecorder { get; }
        bool IsCaptureFeatureMuted(Capture.CaptureFeature feature);
        void SetCaptureFeatureMuted(Capture.CaptureFeature feature, bool muted);
        int GetCaptureFeatureVolumeLevel(Capture.CaptureFeature feature);
        void SetCaptureFeatureVolumeLevel(Capture.CaptureFeature feature, int volumeLevel);
        void DoCapturedItemAction(Capture.CapturedItem item, Capture.CapturedItemAction action);
        bool IsRunningOnBattery();

        // Screen recording.
        int GetCaptureRecordedDuration();
        /// <summary>
        /// Seconds the licence allows a screen recording to last; -1 for no limit.
        /// </summary>
        int GetMaxRecordingDurationByLicense();
        void SetVideoDetectionMinTop(int value);
        void SetVideoDetectionMinLeft(int value);
        bool DetectVideo();
        bool HasDetectedPlayback();
        bool HasRecordingStalled();
        bool IsRecording();
    }
}
