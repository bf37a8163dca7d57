namespace AutoRip
{
    /// <summary>
    /// Tabs of the single-station page; the selected tab is stored in the config as int.
    /// ShowsAndPodcasts is the name RTBusinessLogic uses for the Shows tab (it requests the
    /// station's shows and podcasts), so it is the same value.
    /// </summary>
    public enum RadioSingleStationTab
    {
        Shows = 0,
        Playlists = 1,
        Suggestions = 2,
        News = 3,

        ShowsAndPodcasts = Shows
    }
}
