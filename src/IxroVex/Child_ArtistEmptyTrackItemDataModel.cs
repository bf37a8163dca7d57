using IxroVex.TormeraServerAPI;
using Wishlist;

namespace IxroVex
{
    //this currently has no purpose
    //The server also returns no tracks for Artists, wether they are found ir not
    //But in the future, this could be used for displaying localTracks of an Artist
    public class Child_ArtistEmptyTrackItemDataModel : WishItem
    {
        /// <summary>
        /// Placeholder child under artist wishes; it carries only its item type.
        /// </summary>
        public Child_ArtistEmptyTrackItemDataModel() :
            base(WishItemType.EmptyArtistDummyTrack)        
        {}
    }
}
