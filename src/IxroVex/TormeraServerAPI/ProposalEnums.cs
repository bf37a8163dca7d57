using System;

namespace IxroVex.TormeraServerAPI
{
    /// <summary>
    /// Kinds of autocomplete proposals requested from the artist browser.
    /// </summary>
    [Flags]
    public enum Proposals
    {
        Artists = 1,
        ArtistTracks = 2,
        TracksForAnyArtist = 4,
        Compilations = 8,
        Stations = 16,
        Genre = 32
    }

    /// <summary>
    /// Sort order of track lists requested from the server.
    /// </summary>
    public enum TracksOrder
    {
        Importance,
        Alphabetical,
        TrackNumber,
        Recentness
    }
}
