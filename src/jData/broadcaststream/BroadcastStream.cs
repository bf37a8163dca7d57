namespace jData.broadcaststream
{
    /// <summary>
    /// Position of a track inside a recorded stream.
    /// </summary>
    public class StreamPosition
    {
        public long bytecount { get; set; }
        public long bytecountLocal { get; set; }
        public string characteristicSequence { get; set; }
        public int pollutedPart { get; set; }
        public int sequenceOffset { get; set; }
        public string time { get; set; }
    }
}
