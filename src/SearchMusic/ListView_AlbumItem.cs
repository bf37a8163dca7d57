/*
 * Album row labelled with the album name plus ", year" when the year is non-empty (e.g. "Name,
 * 2001"), using an artist-album wish as its wish entry.
 */
using jData.media;
using System;
using Wishlist;

namespace SearchMusic
{
    public class ListView_AlbumItem : ListView_AlbumBase
    {
        public ListView_AlbumItem(Album albumData, bool isImage)
            : base(albumData, isImage, false, new ArtistAlbumWish(albumData))
        {
            AlbumDisplayName = albumData.name;
            if (!String.IsNullOrEmpty(albumData.year))
            {
                AlbumDisplayName += ", " + albumData.year;
            }
        }
    }
}
