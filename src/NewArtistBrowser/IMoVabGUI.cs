using System.Collections.Generic;

namespace NewArtistBrowser
{
    /// <summary>
    /// GUI of the music organizer visual artist browser; told on the GUI thread when the own
    /// collection was sent to the server.
    /// </summary>
    public interface IMoVabGUI
    {
        void onOwnCollectionSent(bool success, List<string> selectedArtists);
    }
}
