/*
 * Wraps a dashboard GlobalTrackItem as display data. The private constructor copies path and tag
 * fields from the item's OwnTrack, but takes title and cover from the item itself. The public
 * factory then attaches the item as the tab's playing item, so instances are only created through
 * createGlobalTrackItemDisplayData.
 */
using Dashboard;
using GlobalPlayer;
using IxroVex.Utils;

namespace IxroVex
{
    public class GlobalTrackItemDisplayData : SolneTor.ItemDisplayData
    {
        public string Path { get; set; }

        private GlobalTrackItemDisplayData(Dashboard.GlobalTrackItem track)
        {
            this.Path = track.OwnTrack.Path;
            this.Artist = track.OwnTrack.Artist;
            this.AlbumArtist = track.OwnTrack.AlbumArtist;
            this.Album = track.OwnTrack.Album;
            this.Genre = track.OwnTrack.Genre;
            this.Title = track.Title;
            this.TrackNumber = track.OwnTrack.TrackNumber;
            this.Year = track.OwnTrack.Year;
            this.Bitrate = track.OwnTrack.Bitrate;
            this.PrimaryPicture = track.Cover;
        }

        public static GlobalTrackItemDisplayData createGlobalTrackItemDisplayData(GlobalTrackItem track)
        {
            GlobalTrackItemDisplayData displayData = new GlobalTrackItemDisplayData(track);
            displayData.setAttachedTabPlayingItem(track);
            return displayData;
        }

        public override bool PlaybackErrorOccured
        {
            get { return base.PlaybackErrorOccured; }
            set
            {
                // Only a real change reaches the base setter, so assigning the current value again
                // does nothing.
                if (this.PlaybackErrorOccured != value)
                {
                    base.PlaybackErrorOccured = value;
                    if (this.PlaybackErrorOccured)
                    {

                    }
                }
            }
        }
    }
}
