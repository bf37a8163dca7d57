namespace NewArtistBrowser
{
    public enum VisualArtistBrowserErrorType
    {
        None,
        ServerError,
        SearchFilterUnknownArtist,
    }

    /// <summary>
    /// Error of the last artist lookup of a visual artist browser; the additional info is the
    /// unknown artist name for SearchFilterUnknownArtist.
    /// </summary>
    public class ArtistErrorState
    {
        public VisualArtistBrowserErrorType ArtistError { get; set; } = VisualArtistBrowserErrorType.None;

        public string ArtistErrorAditionalInfo { get; set; }
    }
}
