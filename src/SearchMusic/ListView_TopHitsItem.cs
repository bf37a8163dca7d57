/*
 * Top-hits row labelled "Artist - Album" from the given artist wish, which also serves as its wish
 * entry.
 */
using jData.media;
using Wishlist;

namespace SearchMusic
{
    public class ListView_TopHitsItem : ListView_AlbumBase
    {
        public ListView_TopHitsItem(Album albumData, ArtistWish wishItem, bool isImage)
            : base(albumData, isImage, true, wishItem)
        {
            AlbumDisplayName = wishItem.Artist + " - " + albumData.name;
        }
    }
}
