using System.Collections.Generic;

namespace jData.broadcast
{
    /// <summary>
    /// Base of the broadcast list replies (radio, podcast, TV, dashboard).
    /// </summary>
    public class ListView : jData.ListView
    {
        public bool isBackEnabled { get; set; }
        public bool isHome { get; set; }
        public bool isNextEnabled { get; set; }
        public bool isPreviousEnabled { get; set; }
        public int? isPinned { get; set; }
        public List<string> data_dropTargetForTypes { get; set; }
    }

    /// <summary>
    /// Broadcast list reply with list data, breadcrumbs and the query it answered.
    /// </summary>
    public class BrowseListView : ListView
    {
        public string query { get; set; }
        public List<jData.ListItem> data { get; set; }
        public List<Label> breadcrumbs { get; set; }
    }

    /// <summary>
    /// Entry of a broadcast list that shows a text and optionally a logo.
    /// </summary>
    public class Label : jData.CommonDataListItem
    {
        public string text { get; set; }
        public string logo { get; set; }
        public string navigationTargetType { get; set; }
        public string customStyle { get; set; }
        public int count { get; set; }
        public int w { get; set; }
        public int h { get; set; }
        public int? isPinned { get; set; }
    }

    public class Genre : Label
    {
        public string genreUID { get; set; }
    }

    public class Country : Label
    {
        public string countryUID { get; set; }
    }

    public class Artist : Label
    {
        public string artistUID { get; set; }
    }

    public class FavList : Label
    {
        public string favListUID { get; set; }
    }

    public class PinnedItem : Label
    {
    }
}
