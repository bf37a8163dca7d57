/*
 * Turns an artist name, or server artist data, into an artist row of the wishes tree, and turns
 * that row back into an artist wish. From server data it takes the UID, list item id, importance,
 * cover and states. Later server updates change only the client and fulfillment states.
 */
using System.Windows;
using BelsaTra.BaseServices.GUI;
using BelsaTra.ManagedInterfaces.Attributes;
using jData;
using jData.events.List;
using BelsaTra.BaseServices.ManagedConfig;
using jData.wishlist;
using BelsaTra.Utils;
using MM_DataModels = BaseWindows.MediaManagement.DataModels;

namespace IxroVex {
    public class Artist_WishItemDataModel : WishItem {
        #region Constructors

        /// <summary>
        /// Used when only a name is known, so no importance, cover or state is set.
        /// </summary>
        public Artist_WishItemDataModel(string artist)
            : base(WishItemType.Artist, "UNDEFINED_WISH_UID", DUMMY_LIST_ITEM_ID) {
            WishesListBoxDisplayName = Artist = artist;
        }

        public Artist_WishItemDataModel(Artist serverData)
            : base(WishItemType.Artist, serverData.artistUID, serverData.itemID) {
            WishesListBoxDisplayName = Artist = serverData.artist;
            Likelyhood = serverData.importance;

            setCoverPath(serverData.coverUrl);

            updateWishItemState(serverData.clientState, serverData.fulfillmentState);
        }

        #endregion

        /// <summary>
        /// Any object that is not server artist data is ignored.
        /// </summary>
        public override void updateWishItem(object obj) {
            Artist serverItem = obj as Artist;

            if (serverItem != null) {
                updateWishItemState(serverItem.clientState, serverItem.fulfillmentState);
            }
        }

        /// <summary>
        /// Artist rows report no reviewed track version, whatever the client state.
        /// </summary>
        protected override void updateIsReviewedTrackVersionExisting(ClientState clientState) {
            this.IsReviewedTrackVersionExisting = false;
        }

        public override Wishlist.BaseWish convert2BaseWish()
        {
            return new Wishlist.ArtistWish(WishUID, Artist);
        }

    }
}
