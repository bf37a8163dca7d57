using System;
using System.Collections.Generic;

namespace jData
{
    /// <summary>
    /// Base of every item the servers send inside a list.
    /// </summary>
    public class ListItem
    {
        public int itemID { get; set; }
        public int groupID { get; set; }
        public string navigationURL { get; set; }
        /// <summary>
        /// Area the navigation URL leads to: "radio", "podcast" or "tv".
        /// </summary>
        public string navigationTargetArea { get; set; }
        public int isFavorite { get; set; }
        public bool isPreferred { get; set; }
        public bool isDragSource { get; set; }
        public List<string> dropTargetForTypes { get; set; }

        public bool isNavigationTargetAreaRadio()
        {
            return isNavigationTargetArea("radio");
        }

        public bool isNavigationTargetAreaPodcast()
        {
            return isNavigationTargetArea("podcast");
        }

        public bool isNavigationTargetAreaTV()
        {
            return isNavigationTargetArea("tv");
        }

        private bool isNavigationTargetArea(string area)
        {
            return string.Compare(navigationTargetArea, area, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }

    /// <summary>
    /// List item the servers send without a more specific type.
    /// </summary>
    public class CommonDataListItem : ListItem
    {
    }

    /// <summary>
    /// Base of the list replies.
    /// </summary>
    public class ListView
    {
        public string resource { get; set; }
        public string basePath { get; set; }
        public int revision { get; set; }
    }
}
