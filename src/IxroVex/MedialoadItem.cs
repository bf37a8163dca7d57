namespace IxroVex
{
    /// <summary>
    /// A track download handed to an ISearchTrackDownloader together with the server's
    /// DownloadTrack event data.
    /// </summary>
    public class MedialoadItem
    {
    }
}
