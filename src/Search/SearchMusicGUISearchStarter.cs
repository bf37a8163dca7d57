using BelsaTra.ArtistBrowser;
using IxroVex.AutoRipContext;
using IxroVex.TormeraServerAPI;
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

        /// <summary>
        /// The search and the proposal's identity go by UIDs, so the names are looked up first: the
        /// artist by name, the track by artist and title. A name the server does not know starts
        /// no search.
        /// </summary>
        public void startSearchForArtistOrTrack(string artist, string title)
        {
            ArtistProposal artistProposal = SearchProposalItem.getArtistProposalFromCacheOrServer(artist);
            // Without a title the artist is searched, otherwise the artist's track.
            if (string.IsNullOrEmpty(title))
            {
                searchBusinessLogic.searchNewProposal(artistProposal, SearchTabType.Search);
            }
            else
            {
                jData.media.Track track = ArtistBrowserAPI.getArtistTrack(artist, title, false);
                if (track != null)
                    searchBusinessLogic.searchNewProposal(new ArtistTrackProposal(artistProposal?.ArtistUid, artist, track.trackUID, track.title), SearchTabType.Search);
            }
        }
    }
}
