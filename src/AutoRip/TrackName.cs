namespace AutoRip
{
    /// <summary>
    /// A track start or end reported by the kernel for a stream (RTBusinessLogic.UpdateTrackName).
    /// The start and the end of one track arrive as two instances with the same songId, so two
    /// TrackNames are equal when their songIds are.
    /// </summary>
    public class TrackName
    {
        public string songId;
        public string artist;
        public string title;
        public bool isStarting;
        public bool isContinous;
        public bool isPlayOnly;

        public string Artist_Title()
        {
            if (string.IsNullOrEmpty(artist))
            {
                return title ?? string.Empty;
            }
            if (string.IsNullOrEmpty(title))
            {
                return artist;
            }
            return artist + " - " + title;
        }

        public override bool Equals(object obj)
        {
            TrackName other = obj as TrackName;
            if (other == null)
            {
                return false;
            }
            return string.Equals(songId, other.songId);
        }

        public override int GetHashCode()
        {
            return songId == null ? 0 : songId.GetHashCode();
        }
    }
}
