using System.Collections.Generic;

namespace jData.events.Search
{
    /// <summary>
    /// The server asks the client to search with its local plugins.
    /// </summary>
    public class DoSearch : TormeraAPIEventBase
    {
        public string searchId { get; set; }
        public string searchString { get; set; }
        public List<string> plugins { get; set; }
        public int maximumSearchDuration { get; set; }
        public int maximumNumberOfResultPagesToVisit { get; set; }
    }

    public class CancelSearch : TormeraAPIEventBase
    {
        public string searchId { get; set; }
    }
}
