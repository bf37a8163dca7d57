/*
 * Names seven wish item kinds, Artist (0) through EmptyArtistDummyTrack (6).
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public enum WishItemType
    {
        Artist,
        ArtistAlbum,
        ArtistUndefined_Album,
        Compilation,
        WishedTrack,
        ResultTrack,
        EmptyArtistDummyTrack
    }

    //-----------------------------------------------------------------------//
}
