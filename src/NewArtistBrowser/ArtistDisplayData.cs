namespace NewArtistBrowser
{
    /// <summary>
    /// Local file counts of one artist, used to build its display name and colour key.
    /// </summary>
    public class ArtistDisplayData
    {
        public int countFilesInOwnColl;

        public int countFilesInForeignColl;
    }
}
