namespace MedialoadAudio
{
    /// <summary>
    /// Keeps the download (mediaload) items the server asked this client for and reports their
    /// outcome. Only its face is written here: the module that owns the items sets Instance.
    /// MediaItemIDHelper reports through it when the cut of a requested track fails or its stream
    /// stops.
    /// </summary>
    public abstract class MedialoadItemsManager
    {
        public static MedialoadItemsManager Instance { get; set; }

        public abstract void rippingTrackFailed(string medialoadItemId, string reason);
    }
}
