namespace ManagedInterfaces
{
    /// <summary>
    /// Tags to be written to a recording.
    /// </summary>
    public class TagsViewModel
    {
        public string Title { get; set; }
        public string TvShow { get; set; }
        public string Year { get; set; }
        public string TvNetworkName { get; set; }
        public string Source { get; set; }
        public string Lyrics { get; set; }
    }
}
