/*
 * Holds the localresults switch of a search filter, off by default.
 */
namespace IxroVex.TormeraServerAPI
{
    public class SearchFilterFlags
    {
        public bool localresults { get; set; }

        public SearchFilterFlags()
        {
            localresults = false;
        }
    }
}
