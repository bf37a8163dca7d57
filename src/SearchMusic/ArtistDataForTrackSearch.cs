/*
 * Wraps an Artist as a search-result entry whose Artist text is the trimmed artist name, or empty
 * when that name is missing. It also exposes the entry to the wish list through IWishableItem,
 * mapping the wished flag onto the inherited IsWished.
 */
using System;
using jData.media;
using IxroVex.Utils;
using log4net;
using Wishlist;

namespace SearchMusic {
    /// <summary>
    /// Class for presentation of artists in search results during search
    /// </summary>
    public class ArtistDataForTrackSearch : SearchMusicGroupBase, IWishableItem
    {
        private ArtistWish artistWish = null;

        private string artistUid = string.Empty;
        public ArtistDataForTrackSearch(Artist artist) : base(artist, false, false) {
            this.Artist = string.IsNullOrEmpty(artist.artist) ? string.Empty : artist.artist.Trim();
            artistUid = artist.artistUID;
        }

        public override string ToString() {
            return "SearchArtist[" + Artist + "]";
        }

        bool IWishableItem.isWished() {
            return IsWished;
        }

        void IWishableItem.setWished(bool wished) {
            IsWished = wished;
        }

        /// <summary>
        /// Creates the ArtistWish on the first request from the UID and trimmed name captured in
        /// the constructor. Later calls return that same instance.
        /// </summary>
        BaseWish IWishableItem.getWishItem() {
            if(artistWish == null) {
                artistWish = new ArtistWish(artistUid, Artist);
            }
            return artistWish;
        }
    }
}
