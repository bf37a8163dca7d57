namespace CaptureCore
{
    /// <summary>
    /// A player process that streams captured sound.
    /// </summary>
    public class StreamingProcessInfo
    {
        public int ProcessId { get; set; }

        public string ExeFileName { get; set; }
    }
}
