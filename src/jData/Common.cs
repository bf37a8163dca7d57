namespace jData
{
    /// <summary>
    /// Client of the user's account.
    /// </summary>
    public class ClientForDisplay
    {
        public string clientUID { get; set; }
        /// <summary>
        /// True for the client that asked.
        /// </summary>
        public bool self { get; set; }
    }

    /// <summary>
    /// Web widgets of a station or an artist.
    /// </summary>
    public class WebContent
    {
        public string twitterWidgetUrl { get; set; }
        public string facebookWidgetUrl { get; set; }
    }

    /// <summary>
    /// Geographic location of an IP address.
    /// </summary>
    public class Location
    {
        public string country_name { get; set; }
        public string country_code { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
    }

    /// <summary>
    /// Reply that carries one object of a living resource.
    /// </summary>
    public class ResultEntity
    {
        public string resource { get; set; }
        public string revision { get; set; }
        public object data { get; set; }
    }
}
