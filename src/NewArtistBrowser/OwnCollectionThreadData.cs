/*
 * Bundles the inputs of the worker that sends the own collection into one object. The fields are
 * readonly, but the constructor keeps the given list references, so later changes to those lists
 * show through them.
 */
using System.Collections.Generic;
using MOP;

namespace NewArtistBrowser
{
    /// <summary>
    /// Argument of the worker that sends the own collection to the server.
    /// </summary>
    public class OwnCollectionThreadData
    {
        public OwnCollectionThreadData(List<ArtistGenreCount> artistsGenreCount, List<string> selectedArtists, string resource, IMoVabGUI moVabGUI)
        {
            this.artistsGenreCount = artistsGenreCount;
            this.selectedArtists = selectedArtists;
            this.resource = resource;
            this.moVabGUI = moVabGUI;
        }

        public readonly List<ArtistGenreCount> artistsGenreCount;

        public readonly List<string> selectedArtists;

        public readonly string resource;

        public readonly IMoVabGUI moVabGUI;
    }
}
