using jData.media;
using Wishlist;

namespace SearchMusic
{
    /// <summary>
    /// Group row of one track; its search results (versions of the track) follow it. The artist
    /// of the searched proposal is used when the server track has none.
    /// </summary>
    public class SearchTrackData : SearchMusicGroupBase, IWishableItem
    {
        private readonly Track track;
        private TrackWish trackWish = null;

        public SearchTrackData(Track track, string artistName, bool showTrackNumbers, bool showArtists, bool canBeDisplayedOnTwoLines)
            : base(track, true, canBeDisplayedOnTwoLines)
        {
            this.track = track;
            Title = string.IsNullOrEmpty(track.title) ? string.Empty : track.title.Trim();
            Artist = string.IsNullOrEmpty(track.artist) ? (artistName ?? string.Empty) : track.artist.Trim();
            Album = track.album;
        }

        public override string ToString()
        {
            return "SearchTrack[" + Artist + " - " + Title + "]";
        }

        bool IWishableItem.isWished()
        {
            return IsWished;
        }

        void IWishableItem.setWished(bool wished)
        {
            IsWished = wished;
        }

        BaseWish IWishableItem.getWishItem()
        {
            if (trackWish == null)
            {
                trackWish = new TrackWish(track.trackUID, Artist, Title);
            }
            return trackWish;
        }
    }
}
