/*
 * Shapes of the TV replies. There are program and episode records, list items wrapping them, and
 * left side entries for genres, channels and dates. There are also views for one program, one
 * episode or an episode list, a country list for filtering, and the play and download data of an
 * episode. All list items derive from CommonDataListItem and so carry ListItem's navigation
 * fields. The views derive from the broadcast ListView or BrowseListView.
 */
using System.Collections.Generic;

namespace jData.broadcast.tv
{
    public class Program
    {
        public string programUID { get; set; }
        public string programName { get; set; }
        public string channelName { get; set; }
        public string genreName { get; set; }
        public int episodeCount { get; set; }
    }

    public class ProgramLiveEpisode
    {
        public string programEpisodeUID { get; set; }
        public string episodeName { get; set; }
        public string description { get; set; }
        public string thumbnailUrl { get; set; }
        public bool supportsDownload { get; set; }
    }

    /// <summary>
    /// Adds the date, time, duration and viewport flag. The list items below are typed with the
    /// base ProgramLiveEpisode, which has none of these fields.
    /// </summary>
    public class ProgramEpisode : ProgramLiveEpisode
    {
        public string displayDate { get; set; }
        public string time { get; set; }
        public int durationMins { get; set; }
        public int hasViewport { get; set; }
    }

    /// <summary>
    /// Pairs a program with its latest episode; EpisodeListItem has the same shape and
    /// EpisodeDetailListItem drops the program.
    /// </summary>
    public class ProgramListItem : jData.CommonDataListItem
    {
        public Program program { get; set; }
        public ProgramLiveEpisode latestEpisode { get; set; }
    }

    public class EpisodeListItem : jData.CommonDataListItem
    {
        public Program program { get; set; }
        public ProgramLiveEpisode episode { get; set; }
    }

    public class EpisodeDetailListItem : jData.CommonDataListItem
    {
        public ProgramLiveEpisode episode { get; set; }
    }

    /// <summary>
    /// Derives straight from CommonDataListItem, unlike broadcast.Genre, which derives from Label.
    /// Channel below has the same fields.
    /// </summary>
    public class Genre : jData.CommonDataListItem
    {
        public string text { get; set; }
        public int count { get; set; }
        public string logo { get; set; }
        public int h { get; set; }
        public int w { get; set; }
    }

    public class Channel : jData.CommonDataListItem
    {
        public string text { get; set; }
        public int count { get; set; }
        public string logo { get; set; }
        public int h { get; set; }
        public int w { get; set; }
    }

    /// <summary>
    /// Has only text and count, with no logo or size fields.
    /// </summary>
    public class Date : jData.CommonDataListItem
    {
        public string text { get; set; }
        public int count { get; set; }
    }

    /// <summary>
    /// Repeats the radio view's left side lists, but has no station counts, filters or favourite
    /// list fields.
    /// </summary>
    public class BrowseListView : jData.broadcast.BrowseListView
    {
        public string leftSideMode { get; set; }
        public List<jData.ListItem> leftSideItems { get; set; }
        public List<int> leftSideSelectedItems { get; set; }
        public List<jData.ListItem> leftSideOwnItems { get; set; }
        public List<string> leftSideOwnSelectedItems { get; set; }
    }

    public class SingleProgramView : jData.broadcast.ListView
    {
        public ProgramListItem data { get; set; }
    }

    public class SingleEpisodeView : jData.broadcast.ListView
    {
        public EpisodeListItem data { get; set; }
    }

    public class EpisodeListView : jData.broadcast.ListView
    {
        /// <summary>
        /// Typed as the base ListItem, unlike the podcast EpisodeListView, so readers must cast the
        /// entries.
        /// </summary>
        public List<jData.ListItem> data { get; set; }
    }

    /// <summary>
    /// Country the TV programs can be filtered by.
    /// </summary>
    public class TvCountry
    {
        public string countryUID { get; set; }
        public string name { get; set; }
        public string flag { get; set; }
    }

    /// <summary>
    /// TvCountry is not a ListItem, so the countries carry no navigation fields.
    /// </summary>
    public class CountryListView : jData.broadcast.ListView
    {
        public List<TvCountry> data { get; set; }
    }

    /// <summary>
    /// Play and download data of a TV episode.
    /// </summary>
    public class EpisodeDownload
    {
        /// <summary>
        /// Keeps the play url and the downloadUrl as separate fields. viewport is a string here,
        /// while ProgramEpisode has an int hasViewport.
        /// </summary>
        public string programName { get; set; }
        public string url { get; set; }
        public string viewport { get; set; }
        public string downloadUrl { get; set; }
        public string episodeName { get; set; }
        public string thumbnailUrl { get; set; }
    }
}
