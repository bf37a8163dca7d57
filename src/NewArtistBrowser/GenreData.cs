namespace NewArtistBrowser
{
    /// <summary>
    /// A genre of the genre menu. A super genre stands for its whole major genre.
    /// </summary>
    public class GenreData
    {
        public GenreData(string genreUID, string genreDisplayName, string majorGenre, string genreDisplayImageUrl, bool isSuperGenre)
        {
            GenreUID = genreUID;
            GenreDisplayName = genreDisplayName;
            MajorGenre = majorGenre;
            GenreDisplayImageUrl = genreDisplayImageUrl;
            IsSuperGenre = isSuperGenre;
        }

        public string GenreUID { get; private set; }

        public string GenreDisplayName { get; private set; }

        public string MajorGenre { get; private set; }

        public string GenreDisplayImageUrl { get; private set; }

        public bool IsSuperGenre { get; private set; }
    }
}
