/*
 * Shapes of the podcast replies. Podcast and PodcastEpisode are the plain records. The list items
 * wrap them and derive from CommonDataListItem, so they also carry the navigation and favourite
 * fields of ListItem. The views derive from the broadcast ListView and hold either one item or a
 * list of episode items. EpisodeDownload carries the data needed to play or download a single
 * episode.
 */
using System.Collections.Generic;

namespace jData.broadcast.podcast
{
    public class Podcast
    {
        public string podcastUID { get; set; }
        public string podcastName { get; set; }
        public string logo { get; set; }
        public string author { get; set; }
    }

    public class PodcastEpisode
    {
        public string episodeUID { get; set; }
        public string episodeName { get; set; }
        public string episodeDescription { get; set; }
        public string displayPubDate { get; set; }
    }

    /// <summary>
    /// Pairs a podcast with its latest episode. isSubscribed is an int, not a bool.
    /// </summary>
    public class PodcastListItem : jData.CommonDataListItem
    {
        public Podcast podcast { get; set; }
        public PodcastEpisode latestEpisode { get; set; }
        public int isSubscribed { get; set; }
    }

    /// <summary>
    /// Unlike EpisodeDetailListItem below, this item carries the podcast along with the episode.
    /// </summary>
    public class EpisodeListItem : jData.CommonDataListItem
    {
        public Podcast podcast { get; set; }
        public PodcastEpisode episode { get; set; }
    }

    public class EpisodeDetailListItem : jData.CommonDataListItem
    {
        public PodcastEpisode episode { get; set; }
    }

    /// <summary>
    /// Adds no field to the broadcast BrowseListView; it only gives the podcast namespace its own
    /// type.
    /// </summary>
    public class BrowseListView : jData.broadcast.BrowseListView
    {
    }

    public class SinglePodcastView : jData.broadcast.ListView
    {
        public PodcastListItem data { get; set; }
    }

    public class SingleEpisodeView : jData.broadcast.ListView
    {
        public EpisodeListItem data { get; set; }
    }

    /// <summary>
    /// The episodes are typed as EpisodeDetailListItem, so they hold no podcast record.
    /// </summary>
    public class EpisodeListView : jData.broadcast.ListView
    {
        public List<EpisodeDetailListItem> data { get; set; }
    }

    /// <summary>
    /// Not a ListView, so it has none of the resource, revision or paging fields, just the
    /// episodes.
    /// </summary>
    public class SubscribedEpisodes
    {
        public List<EpisodeListItem> episodes { get; set; }
    }

    /// <summary>
    /// Play and download data of a podcast episode.
    /// </summary>
    public class EpisodeDownload
    {
        /// <summary>
        /// Holds both the episode's and the podcast's names and UIDs, so it needs no Podcast or
        /// PodcastEpisode object alongside it.
        /// </summary>
        public string url { get; set; }
        public string mediaType { get; set; }
        public string episodeName { get; set; }
        public string episodeUID { get; set; }
        public string podcastUID { get; set; }
        public string podcastName { get; set; }
        public string web { get; set; }
        public string episodeDescription { get; set; }
        public string logo { get; set; }
    }
}
