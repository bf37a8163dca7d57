namespace AutoRip
{
    /// <summary>
    /// Whether a downloading stream currently has a track that is being recorded.
    /// </summary>
    public enum RecordingStateType
    {
        NotRecording,
        Recording
    }
}
