using BelsaTra.ArtistBrowser;
using IxroVex.AutoRipContext;
using SearchMusic;

namespace Search
{
    /// <summary>
    /// Starts a music search on the search tab for a radio station or for an artist or track
    /// (used by the radio view's "search more music"). The start assigns it to
    /// GUISearchStarter.Instance.
    /// </summary>
    public class SearchMusicGUISearchStarter : IGUISearchStarter
    {
        private readonly SearchMusicBusinessLogic searchBusinessLogic;

        public SearchMusicGUISearchStarter(SearchMusicBusinessLogic searchBusinessLogic)
        {
            this.searchBusinessLogic = searchBusinessLogic;
        }

        public void startSearchForStation(RTStreamItem station)
        {
            if (station != null)
                searchBusinessLogic.searchNewProposal(new RadioStationProposal(station), SearchTabType.Search);
        }

        public void startSearchForArtistOrTrack(string artist, string title)
        {
            // Without a title the artist is searched, otherwise the artist's track.
            if (string.IsNullOrEmpty(title))
                searchBusinessLogic.searchNewProposal(new ArtistProposal(null, artist, null), SearchTabType.Search);
            else
                searchBusinessLogic.searchNewProposal(new ArtistTrackProposal(null, artist, null, title), SearchTabType.Search);
        }
    }
}
