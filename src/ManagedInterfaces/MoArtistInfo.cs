namespace ManagedInterfaces
{
    /// <summary>
    /// An artist of the user's own music collection.
    /// </summary>
    public class MoArtistInfo
    {
        public string Artist { get; set; }
        public int TrackCount { get; set; }
    }
}
