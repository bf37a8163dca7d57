/*
 * Holds one process-wide IGUISearchStarter in a static field that callers set and read; it stays
 * null until assigned.
 */
using jData.events.Search;

namespace Search
{
    public class GUISearchStarter
    {
        private static IGUISearchStarter instance = null;

        public static IGUISearchStarter Instance
        {
            get
            {
                return instance; 
            }
            set
            {
                instance = value;
            }
        }
    }
}
