using System.Collections.Generic;

namespace jData.dashboard
{
    /// <summary>
    /// Reply of the dashboard home view.
    /// </summary>
    public class StartView : jData.broadcast.BrowseListView
    {
        public List<jData.media.Artist> artists { get; set; }
        public List<jData.media.Compilation> compilations { get; set; }
    }
}
