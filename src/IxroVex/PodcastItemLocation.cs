/*
 * Names two podcast item locations, PodcastTab (0) and RadioSingleStation (1).
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public enum PodcastItemLocation
    {
        PodcastTab,
        RadioSingleStation
    }

    //-----------------------------------------------------------------------//
}
