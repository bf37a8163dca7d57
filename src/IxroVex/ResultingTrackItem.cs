/*
 * Represents a track that a wish or an album produced. It is built from a server ResultingTrack
 * and shown under its parent item. initTrackDisplayName builds the list text from the artist,
 * title and optional track number. updateWishItem refreshes the state from later ResultingTrack
 * records. The reviewed-version flag is read directly from the client state.
 */
using IxroVex.TormeraServerAPI;
using Wishlist;

namespace IxroVex
{
    public class ResultingTrackItem : WishItem
    {
        /// <summary>
        /// This constructor passes only the type, so no track UID or item ID is set. It is meant
        /// for subclasses, which then set the fields themselves.
        /// </summary>
        protected ResultingTrackItem() : base(WishItemType.ResultTrack) 
        {
        }
        
        //for album-child (resultingTrack) that comes with the internal Album
        //OR for display of resultingTrack item BELOW server wishes, where trackUID is not known yet
        public ResultingTrackItem(jData.wishlist.ResultingTrack trackInfo, bool displayArtistName, bool isAlbumChild) 
            : base(WishItemType.ResultTrack, trackInfo.trackUID, trackInfo.itemID)
        {
            Artist = trackInfo.artist;
            Title = trackInfo.title;
            this.isAlbumChild = isAlbumChild;
            Album = trackInfo.album;

            setCoverPath(trackInfo.coverURL);
            // Only album children get the track number as a prefix. Other items pass an empty
            // string, so no prefix is added.
            initTrackDisplayName(displayArtistName, isAlbumChild ? trackInfo.trackNr : string.Empty);
            updateWishItemState(trackInfo.clientState, trackInfo.fulfillmentState);
        }

        protected void initTrackDisplayName(bool displayArtistName, string trackIndex) 
        {
            // For example, with displayArtistName true, Artist "A", Title "T" and trackIndex "3",
            // the result is "3 A - T"; with displayArtistName false it is "3 T".
            WishesListBoxDisplayName = displayArtistName ? (Artist + " - " + Title) : Title;
            if (!string.IsNullOrEmpty(trackIndex))
            {
                WishesListBoxDisplayName = trackIndex + " " + WishesListBoxDisplayName;
            }
        }

        public override void updateWishItem(object serverData)
        {
            var data = serverData as jData.wishlist.ResultingTrack;
            if (null != data) {
                updateWishItemState(data.clientState, data.fulfillmentState);
            }
        }

        protected override void updateIsReviewedTrackVersionExisting(jData.wishlist.ClientState clientState) {
            // A null clientState gives false.
            IsReviewedTrackVersionExisting = null != clientState ? clientState.isReviewedTrackVersionExisting : false;
        }

        private bool isAlbumChild = false;
    }
}
