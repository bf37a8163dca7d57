namespace NewArtistBrowser
{
    /// <summary>
    /// How far the similar-artists request reaches; sent as the "importance" parameter.
    /// </summary>
    public enum ArtistBrowserZoomLevel
    {
        Middle,
    }
}
