namespace AutoRip
{
    /// <summary>
    /// What the kernel reports when a continuous recording file is closed
    /// (RTBusinessLogic.OnContinousRippingEnd). Times are Unix seconds (UTC), the bitrate is in
    /// kbit/s.
    /// </summary>
    public class ContinuousTrackEndInfo
    {
        public string streamuid;
        public string filePath;
        public string source;
        public string name;
        public string category;
        public string year;
        public int bitrate;
        public long startTime;
        public long endTime;
    }
}
