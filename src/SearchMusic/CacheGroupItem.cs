using jData.Holders;
using BelsaTra.ArtistBrowser;
using jData;


namespace SearchMusic
{
    /// <summary>
    /// SINGLE group item and data holder
    /// </summary>
    internal class CacheGroupItem
    {
        /// <summary>
        /// Null when the item has no predecessor.
        /// </summary>
        public int?                 predecessorID;   
        public SearchMusicItemBase  musicItem;

        public CacheGroupItem(SearchMusicItemBase itm, int? predID)
        {
            this.musicItem = itm;
            this.predecessorID = predID;
        }

        public int GetItemId()
        {
            // Mixed items are keyed by groupID instead of itemID, so several tracks of one artist
            // map to the same cache entry.
            if (musicItem is SearchResultData && (musicItem as SearchResultData).IsMixedItem)
            {
                return ((CommonDataListItem)musicItem.ListItemData).groupID;            // among artists with a common artistID the groupID IS THE ARTIST ITEM WHILE itemID IS THE TRACK ITEM
            }
            return ((CommonDataListItem)musicItem.ListItemData).itemID;
        }

        /// <summary>
        /// Returns null when the cached item is not a group.
        /// </summary>
        public SearchMusicGroupBase GetGroup()
        {
            return musicItem as SearchMusicGroupBase;
        }

        public SearchResultData GetSearchResult()
        {
            return musicItem as SearchResultData;
        }

    } // end of CacheGroupItem class

}
