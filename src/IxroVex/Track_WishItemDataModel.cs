/*
 * Represents a single wished track, built from a user-entered artist and title or from a server
 * Track record. The server constructor also sets importance, album, cover and state.
 * updateWishItem accepts only Track records. The reviewed-version flag is not taken from the
 * client state. Instead, onChildWasUpdated sets it to true when any child track has one, and
 * redraws the item's appearance only when the flag changes.
 */
using IxroVex.TormeraServerAPI;
using Wishlist;

namespace IxroVex
{
    public class Track_WishItemDataModel : WishItem
    {
        public Track_WishItemDataModel(string artist, string title)
            : base(WishItemType.WishedTrack)
        {
            Artist = artist;
            Title = title;
            // An artist that is null or empty shows the title alone; otherwise the text is "Artist
            // - Title".
            WishesListBoxDisplayName = string.IsNullOrEmpty(Artist) ? Title : Artist + " - " + Title;
        }

        public Track_WishItemDataModel(jData.wishlist.Track serverData)
            : base(WishItemType.WishedTrack, serverData.trackUID, serverData.itemID)
        {
            Artist = serverData.artist;
            Title = serverData.title;
            Likelyhood = serverData.importance;
            Album = serverData.album;

            //init this because it is used if adding additional resulting tracks, later on
            WishesListBoxDisplayName = string.IsNullOrEmpty(Artist) ? Title : Artist + " - " + Title;

            setCoverPath(serverData.coverURL);
            updateWishItemState(serverData.clientState, serverData.fulfillmentState);
        }

        public override void updateWishItem(object serverData) {
            var data = serverData as jData.wishlist.Track;
            if (null != data) {
                updateWishItemState(data.clientState, data.fulfillmentState);
            }
        }

        public override void onChildWasUpdated() {
            // The old value is kept so that updateStateAppearance runs only on an actual change.
            // With no child tracks, the flag ends up false.
            bool oldValue = IsReviewedTrackVersionExisting;
            IsReviewedTrackVersionExisting = false;
            foreach (WishItem item in Tracks) {
                 //at least one track has a reviewedVERSION
                 if (item.IsReviewedTrackVersionExisting)
                     IsReviewedTrackVersionExisting = true;
            }
            if (oldValue != IsReviewedTrackVersionExisting)
                updateStateAppearance();
        }

        protected override void updateIsReviewedTrackVersionExisting(jData.wishlist.ClientState clientState) {
            //IsReviewedTrackVersionExisting is updated later on, when subsongs are known
            IsReviewedTrackVersionExisting = false;
        }

        public override BaseWish convert2BaseWish()
        {
            // Unlike the album item, a new TrackWish is created on every call, and it carries no
            // child tracks.
            return new TrackWish(WishUID, Artist, Title);
        }
    }
}
