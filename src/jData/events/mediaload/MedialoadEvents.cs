namespace jData.events.mediaload
{
    /// <summary>
    /// The server asks the client to download a track.
    /// </summary>
    public class DownloadTrack : TormeraAPIEventBase
    {
    }
}
