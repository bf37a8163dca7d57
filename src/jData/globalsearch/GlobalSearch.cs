using System.Collections.Generic;

namespace jData.globalsearch
{
    /// <summary>
    /// Reply of the global search: broadcast items, artists, tracks and compilations.
    /// </summary>
    public class ListView : jData.broadcast.BrowseListView
    {
        public List<jData.media.Artist> artists { get; set; }
        public List<jData.media.Track> tracks { get; set; }
        public List<jData.media.Track> tracksForAnyArtist { get; set; }
        public List<jData.media.Compilation> compilations { get; set; }
    }
}
