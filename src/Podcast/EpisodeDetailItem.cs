/*
 * Builds the player and display data for one podcast episode in a detail list. The constructor
 * copies the episode title and description plus the podcast author and uid, then passes the
 * podcast, episode and list item to the base updateGUIItemData. getDisplayItem creates a
 * Podcast_LivingItemDisplayData once and caches it in livingItemDisplayData. Later calls refresh
 * only the playing state, path and navigation URL.
 */
using IxroVex;
using SolneTor;
using jData.broadcast.podcast;
using jData.media;
using BelsaTra.Utils;

namespace Podcast
{
  public class EpisodeDetailItem : PodcastGUIItemBase
  {
    private string podcastAuthor = string.Empty;
    private string podcastUID = string.Empty;

    /// <summary>
    /// The podcast author and uid are stored because the podcast object is not kept for later
    /// calls.
    /// </summary>
    public EpisodeDetailItem(EpisodeDetailListItem listItem, jData.broadcast.podcast.Podcast podcast, IxroVex.PodcastItemLocation location) : base(listItem, listItem.episode.episodeUID, location)
    {
      this.Title = listItem.episode.episodeName;
      this.Description = listItem.episode.episodeDescription;
      this.podcastAuthor = podcast.author;
      this.podcastUID = podcast.podcastUID;
      this.NavigationUrl = listItem.navigationURL;
      this.updateGUIItemData(podcast, listItem.episode, listItem);
    }

    public string Title { get; protected set; }
    public string Description { get; protected set; }


    public override ItemDisplayData getDisplayItem()
    {
      // The texts, publish date and podcast type are set only on the first call. Changes to the
      // episode or to WasRecordedOnce after that do not reach the cached object.
      if (this.livingItemDisplayData == null)
      {
        // The episode uid is passed as both the first and the third argument.
        livingItemDisplayData = new IxroVex.Podcast_LivingItemDisplayData(this.EpisodeUID, this.podcastUID, this.EpisodeUID, 
          this.OriginResource, this.BasePath, this.NavigationUrl);

        livingItemDisplayData.Artist = this.PodcastAuthor;
        livingItemDisplayData.Title = this.episode.episodeName;
        livingItemDisplayData.PlayerDisplayName = this.episode.episodeName;
        livingItemDisplayData.Headline = this.episode.episodeName;
        livingItemDisplayData.Lyrics = this.episode.episodeDescription;
        livingItemDisplayData.PodcastEpisodePublishDate = this.episode.displayPubDate;

        // For example, an episode recorded at least once gets PodcastTimeMachineFully; otherwise
        // it gets PodcastTimeMachineRestricted.
        if (this.WasRecordedOnce) {
          livingItemDisplayData.PodcastType = ItemDisplayData.ePodcastType.PodcastTimeMachineFully;
        } else {
          livingItemDisplayData.PodcastType = ItemDisplayData.ePodcastType.PodcastTimeMachineRestricted;
        };
        livingItemDisplayData.setAttachedTabPlayingItem(this);

      }

      // These three values are reassigned on every call, so the cached object follows playback and
      // navigation changes.
      livingItemDisplayData.IsPlaying = this.IsPlaying;
      livingItemDisplayData.Path = this.BasePath;
      livingItemDisplayData.LivingItemNavigationUrl = this.NavigationUrl;

      return livingItemDisplayData;
    }
  }
}
