/*
 * Declares one call that starts downloading a track from its event data and its mediaload item.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public interface ISearchTrackDownloader
    {
        void startDownloadTrack(jData.events.mediaload.DownloadTrack trackData, MedialoadItem medialoadItem);
    }

    //-----------------------------------------------------------------------//
}
