/*
 * Lists the kinds of search proposal; SearchProposalItem keeps one per entry, and MyMusic and
 * TopCharts drive its IsOwnArtists and IsTopCharts flags.
 */
namespace BelsaTra.ArtistBrowser
{
    /// <summary>
    /// What a search proposal stands for.
    /// </summary>
    public enum SearchProposals
    {
        SearchText,
        Artist,
        Album,
        Track,
        ArtistTrack,
        ArtistAndTrack,
        Compilation,
        RadioStation,
        Genre,
        FavList,
        TopCharts,
        MyMusic,
        NoMatchesFound,
        SpecialProposal_FavList,
        SpecialProposal_TopCharts,
    }
}
