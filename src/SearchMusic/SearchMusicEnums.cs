namespace SearchMusic
{
    /// <summary>
    /// Tabs of the music search view; stored in the config as int.
    /// </summary>
    public enum SearchTabType
    {
        Search,
        TopSongs,
        TopArtists,
        MusicZoom,
        News,
    }

    public enum SearchViewType
    {
        List,
        Albums_BestResult,
        Albums_MoreResults,
    }

    public enum SearchResultsSortMethod
    {
        byPopularity,
        byTitleAZ,
    }

    /// <summary>
    /// What the record button does with a search result; stored in the config as int.
    /// </summary>
    public enum RecordChoiceType
    {
        None,
        AddLinkToMOP,
    }

    /// <summary>
    /// Entries of the recentness (time period) menu, in menu order.
    /// </summary>
    public enum RecentnessMenuItemType
    {
        Separator,
        HotTrack,
        Popular,
        Evergreen,
        TimeHeader,
        TopCharts,
    }

    /// <summary>
    /// State of one plugin in a server controlled background search. Every state other than
    /// RUNNING is sent to the server as its lower-case name.
    /// </summary>
    public enum EPluginStatus
    {
        RUNNING,
        FINISHED,
        CANCELED,
    }

    public enum EnumPluginState
    {
        ACTIVE,
        INACTIVE,
    }
}
