/*
 * Declares four artist-wish selection choices, TopHitsOnly through LoadEverything, numbered from 0
 * in declaration order.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public enum ArtistWishesSelectionType
    {
        TopHitsOnly,
        WellKnownTracks,
        CompleteOfficialDiscography,
        LoadEverything
    }

    //-----------------------------------------------------------------------//
}
