using jData;

namespace SearchMusic
{
    /// <summary>
    /// Called by a "show all results" row with the ID of the group to expand.
    /// </summary>
    public delegate void ShowAllHandler(int groupID);

    /// <summary>
    /// Builds the row of one search result or local track inside its group.
    /// </summary>
    public delegate SearchResultData BuildSearchResultDelegate(ListItem searchResultOrLocalTrack, SearchMusicGroupBase parentGroup);
}
