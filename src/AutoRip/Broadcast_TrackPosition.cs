namespace AutoRip
{
    /// <summary>
    /// Position of a tag change or track cut inside a stream, as the kernel reports it and the
    /// server receives it (BroadcastStreamAPI). time is a Unix timestamp.
    /// </summary>
    public class Broadcast_TrackPosition
    {
        public long bytecount;
        public long bytecountLocal;
        public string characteristicSequence;
        public int pollutedPart;
        public int sequenceOffset;
        public long time;
    }
}
