namespace NewArtistBrowser
{
    /// <summary>
    /// One artist as shown by the artist browsers: server UID, name, picture and the weight the
    /// server gave it (importance or similarity). DisplayName and DisplayNameColorKey are the
    /// provider-specific label (for example "Name (5)" with a colour key in the music organizer).
    /// </summary>
    public class ArtistData
    {
        public ArtistData(string artistUID, string artistName, string imageUriString, double originalWeight)
        {
            ArtistUID = artistUID;
            ArtistName = artistName;
            ImageUriString = imageUriString;
            OriginalWeight = originalWeight;
            DisplayName = artistName;
        }

        public string ArtistUID { get; private set; }

        public string ArtistName { get; private set; }

        public string ImageUriString { get; private set; }

        public double OriginalWeight { get; private set; }

        public string DisplayName { get; set; }

        public string DisplayNameColorKey { get; set; }
    }
}
