namespace ManagedInterfaces
{
    /// <summary>
    /// A file of the user's own collection, as the music organizer knows it.
    /// </summary>
    public class MoFileInfo
    {
        public string Path { get; set; }
        public string Artist { get; set; }
        public string AlbumArtist { get; set; }
        public string Album { get; set; }
        public string Title { get; set; }
        public string Genre { get; set; }
        public string TrackNumber { get; set; }
        public int Year { get; set; }
        public int Bitrate { get; set; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int Duration { get; set; }
        public string CoverPath { get; set; }

        /// <summary>
        /// False for files that are not music (for example videos).
        /// </summary>
        public bool IsMusic { get; set; }
        public bool IsReviewed { get; set; }
        public bool CutEnabled { get; set; }
    }
}
