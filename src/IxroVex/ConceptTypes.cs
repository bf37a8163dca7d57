/*
 * Lists nine concept kinds, SearchTerm through SpecialSearchConcept. With no explicit values,
 * SearchTerm is 0 and each later member is one higher.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public enum ConceptTypes
    {
        SearchTerm,
        Artist,
        Genre,
        RadioStation,
        ArtistTrack,
        Track,
        Compilation,
        OtherUncoupled,
        SpecialSearchConcept
    }

    //-----------------------------------------------------------------------//
}
