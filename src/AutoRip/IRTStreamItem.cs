namespace AutoRip
{
    /// <summary>
    /// The stream a recorder runs (implemented by RTStreamItem).
    /// </summary>
    public interface IRTStreamItem
    {
        string StreamUID { get; }
        string StationUID { get; }
        int Bitrate { get; }
        eStreamType StreamType { get; }
        bool IsFavorite { get; }
    }
}
