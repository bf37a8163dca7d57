/*
 * Living display item for a podcast or a single podcast episode. The two factories build it from
 * server list items, using the podcast UID or the episode UID as the broadcast UID.
 * parseIntoLivingItem later fills names, title, artwork, description, favourite state and podcast
 * type; for an episode, the type depends on whether that episode has been recorded. A playback
 * failure is reported each time the error flag turns on.
 */
using jData;
using jData.broadcast.podcast;
using IxroVex.Utils;
using GlobalPlayer;
using BelsaTra.Utils;
using Results;

namespace IxroVex
{
    public class Podcast_LivingItemDisplayData : LivingItemDisplayData
    {
        public string PodcastName { get; private set; }
        public string PodcastUID { get; private set; }
        public string PlayableEpisodeUID { get; private set; }
        public string PlayableUrl { get; set; }
        public string PlayableDisplayName { get; private set; }


        public Podcast_LivingItemDisplayData(string broadcastUID, string podcastUID, string episodeBroadcastUID, string originResource, string basePath, string navigationUrl) :
            base(broadcastUID, originResource, basePath, navigationUrl)
        {
            IsRadioStationOrPodcast = true;
            Bitrate = 0;
            CountryCode = string.Empty;
            MediaType = string.Empty;
            PodcastName = string.Empty;
            PodcastUID = podcastUID;
            PlayableEpisodeUID = episodeBroadcastUID;
            PlayableUrl = string.Empty;

            base.Genre = "Podcast";
        }

        public static Podcast_LivingItemDisplayData CreatePocastLivingItemFrom_PodcastListItem(PodcastListItem o, string origResource, string basePath)
        {
            // For a podcast entry, the broadcast UID is the podcast UID and the latest episode
            // becomes the playable one. Both o.podcast and o.latestEpisode must be non-null.
            return new Podcast_LivingItemDisplayData(o.podcast.podcastUID, o.podcast.podcastUID, o.latestEpisode.episodeUID, origResource, basePath, o.navigationURL);
        }
        public static Podcast_LivingItemDisplayData CreatePocastLivingItemFrom_EpisodeListItem(EpisodeListItem o, string origResource, string basePath)
        {
            // For an episode entry, the broadcast UID and the playable episode UID are both the
            // episode UID, so equality and refresh matching go by episode.
            return new Podcast_LivingItemDisplayData(o.episode.episodeUID, o.podcast.podcastUID, o.episode.episodeUID, origResource, basePath, o.navigationURL);
        }

        public void parseIntoLivingItem(jData.broadcast.podcast.Podcast podcast, PodcastEpisode episode, bool isEpisode, bool isFavored)
        {
            this.PodcastName = podcast.podcastName;
            this.PodcastUID = podcast.podcastUID;
            this.PlayableEpisodeUID = episode.episodeUID;

            bool isRecorded = Podcast.PodcastRecordedEpisodes.Instance.IsRecorded(podcast.podcastUID, episode.episodeUID);
            // An episode item shows the episode name and is typed as recorded or fresh. A podcast
            // item shows the podcast name, and only this branch sets PlayableDisplayName, as
            // "podcast : episode". An episode item instead sets PlayerDisplayName and keeps its
            // previous PlayableDisplayName.
            if (isEpisode)
            {
                this.PlayerDisplayName = episode.episodeName;
                this.Headline = episode.episodeName;
                this.Title = episode.episodeName;

                if (isRecorded)
                    this.PodcastType = ePodcastType.RecordedEpisode;
                else
                    this.PodcastType = ePodcastType.FreshEpisode;
            }
            else
            {
                this.PlayableDisplayName = podcast.podcastName + " : " + episode.episodeName;
                this.Headline = PodcastName;
                this.Title = PodcastName;

                this.PodcastType = ePodcastType.Podcast;
            }


            // The picture is cleared first and set again by the cache callback once the logo has
            // been fetched.
            this.PrimaryPicture = null;
            string picUrl = podcast.logo;
            ImageCache.Instance.RequestImage(picUrl, this.onPrimaryPictureDownloaded);

            this.Artist = podcast.author;
            this.Lyrics = episode.episodeDescription;


            this.PodcastFirstEpisode = episode.episodeName;
            this.PodcastEpisodePublishDate = episode.displayPubDate;

            this.setFavoredState(isFavored);
        }

        public void setFavoredState(bool isFavored)
        {
            this.IsFavored = isFavored;
            // Favoured items use station-type icon index 7, and all others use 0.
            this.IconIndexStationType = isFavored ? 7 : 0;
        }

        public override bool PlaybackErrorOccured
        {
            get { return base.PlaybackErrorOccured; }
            set
            {
                // The failure event is sent only when the flag changes from false to true, not on
                // repeated assignments of true.
                if (this.PlaybackErrorOccured != value)
                {
                    base.PlaybackErrorOccured = value;
                    if (this.PlaybackErrorOccured)
                    {
                        UserDataEvents.PodcastEpisodePlaybackFailure(
                            PlayableEpisodeUID,
                            LivingItemBroadcastUID,
                            PlayableUrl);
                    }
                }
            }
        }
    }
}
