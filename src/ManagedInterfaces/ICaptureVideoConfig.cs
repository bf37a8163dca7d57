namespace ManagedInterfaces
{
    public interface ICaptureVideoConfig
    {
        bool VSyncAnalysis { get; set; }
        bool ShowFilterBar { get; set; }
        bool IgnoreRamRequirementsToStartRecording { get; }
        string QueuedRecordingStorageFilePath { get; }
        bool QueuedRecordingTestingEnabled { get; }

        /// <summary>
        /// Seconds each track takes in testing mode.
        /// </summary>
        int QueuedRecordingTestingTimePerTrack { get; }
    }
}
