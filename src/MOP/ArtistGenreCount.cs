using System.Collections.Generic;

namespace MOP
{
    /// <summary>
    /// Number of files of one artist in the own and in the foreign (device) collection, with the
    /// per-genre counts sent to the server for the own-collection artist browser.
    /// </summary>
    public class ArtistGenreCount
    {
        public string artist;

        public int countFilesInOwnColl;

        public int countFilesInForeignColl;

        public List<GenreCount> genreCountList = new List<GenreCount>();
    }

    public class GenreCount
    {
        public string genre;

        public int count;
    }
}
