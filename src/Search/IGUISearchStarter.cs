using IxroVex.AutoRipContext;

namespace Search
{
    /// <summary>
    /// Starts a music search in the GUI from other views ("search more music").
    /// </summary>
    public interface IGUISearchStarter
    {
        void startSearchForStation(RTStreamItem station);

        /// <summary>
        /// title may be null to search for the artist only.
        /// </summary>
        void startSearchForArtistOrTrack(string artist, string title);
    }
}
