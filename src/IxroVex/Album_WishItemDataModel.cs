/*
 * Wraps an album or compilation wish as a wish item with child tracks. It can be built from a
 * user-entered artist and album, or from a server Album or Compilation record; the server
 * constructors also set the display name, the cover and the client and fulfillment state. Later
 * server records refresh the state through updateWishItem, which accepts only the record type
 * matching the item's kind. onChildWasUpdated recounts the child tracks that are locally
 * available. convert2BaseWish turns the item and its child tracks into a Wishlist wish and caches
 * the result.
 */
using System.Collections.Generic;
using IxroVex.TormeraServerAPI;
using Wishlist;

namespace IxroVex
{
    public class Album_WishItemDataModel : WishItem
    {
        /// <summary>
        /// An artist that is null or empty selects ArtistUndefined_Album; otherwise the type is
        /// ArtistAlbum. No UID or item ID is passed here.
        /// </summary>
        public Album_WishItemDataModel(string artist, string album)
            : base (string.IsNullOrEmpty(artist) ? WishItemType.ArtistUndefined_Album : WishItemType.ArtistAlbum) 
        {
            Artist = artist;
            // The chained assignment stores the album name both as Album and as the display name,
            // so the artist is not shown.
            WishesListBoxDisplayName = Album = album;
        }

        /// <summary>
        /// Builds an artist album from server data; like the compilation and track constructors
        /// it applies the server state here.
        /// </summary>
        public Album_WishItemDataModel(jData.wishlist.Album serverData) : base 
            (WishItemType.ArtistAlbum, serverData.albumUID, serverData.itemID) {
            Artist = serverData.albumArtist;
            Album = serverData.name;
            Likelyhood = serverData.importance;

            //init this because it is used if adding additional resulting tracks, later on
            WishesListBoxDisplayName = string.Format("{0} - {1}", Artist, Album);
            if (!string.IsNullOrEmpty(serverData.year))
            {
                // The year is appended directly after the album name, in parentheses and with no
                // space, giving "Artist - Album(year)".
                WishesListBoxDisplayName += string.Format("({0})", serverData.year);
            }

            setCoverPath(serverData.coverUrl);
            updateWishItemState(serverData.clientState, serverData.fulfillmentState);
        }

        public Album_WishItemDataModel(jData.wishlist.Compilation serverData) : base
            (WishItemType.Compilation, serverData.compilationUID, serverData.itemID)
        {
            Artist = string.Empty;
            Album = serverData.compilation;
            Likelyhood = serverData.importance;

            //init this because it is used if adding additional resulting tracks, later on
            WishesListBoxDisplayName = Album;
            setCoverPath(serverData.coverUrl);
            updateWishItemState(serverData.clientState, serverData.fulfillmentState);
        }

        public override void updateWishItem(object obj) 
        {
            // IsCompilationAlbum selects the expected record type. A record of the other type, or
            // null, makes the cast yield null, and the state is left unchanged.
            if (IsCompilationAlbum) 
            {
                var serverData = obj as jData.wishlist.Compilation;
                if (null != serverData) 
                {
                    updateWishItemState(serverData.clientState, serverData.fulfillmentState);
                }
            }
            else 
            {
                var serverData = obj as jData.wishlist.Album;
                if (null != serverData) 
                {
                    updateWishItemState(serverData.clientState, serverData.fulfillmentState);
                }
            }
        }


        public override void onChildWasUpdated()
        {
            //at least one track loaded
            int tracksAvailable = 0;
            // The count is rebuilt from zero over all Tracks on each call, so a track that loses
            // its local copy is no longer counted.
            foreach (WishItem item in Tracks)
            {
                if (item.LocallyAvailableCount > 0)
                    tracksAvailable++;
            }
            AvailableTracksCount = tracksAvailable;
        }

        public override Wishlist.BaseWish convert2BaseWish() 
        {
            //we don't always need to create all wishes again
            if (null == baseWish) {
                System.Collections.Generic.List<Wishlist.TrackWish> tracks = new System.Collections.Generic.List<Wishlist.TrackWish>();
                foreach (WishItem track in Tracks) {
                    tracks.Add(new Wishlist.TrackWish(track.WishUID, track.Artist, track.Title));
                }

                if (IsCompilationAlbum)
                    baseWish = new Wishlist.CompilationWish(WishUID, Album, tracks, WishUID);
                else
                    baseWish = new Wishlist.ArtistAlbumWish(WishUID, Artist, Album, tracks, WishUID);
            }
            return baseWish;
        }

        /// <summary>
        /// Albums always report false, whatever the client state holds.
        /// </summary>
        protected override void updateIsReviewedTrackVersionExisting(jData.wishlist.ClientState clientState) {
            //NO version for albums available
            IsReviewedTrackVersionExisting = false;
        }

        private Wishlist.BaseWish baseWish = null;
    }
}
