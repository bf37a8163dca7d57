/*
 * Builds the list rows of the podcast views and keeps their download state outside the rows. Each
 * row gets its BroadcastItemState from PodcastItemsStates by broadcast UID and location, so a row
 * rebuilt for the same broadcast shares the state of the earlier one. PodcastItem fills a row from
 * server data and lazily builds the display data the row shows. That cache is dropped on each
 * server update and rebuilt on the next getDisplayItem.
 */
using System.Collections.Generic;
using System.Linq;
using IxroVex;
using SolneTor;
using jData.broadcast.podcast;
using Podcast;

namespace IxroVex
{
    /// <summary>
    /// List row of a podcast or an episode. The download state is shared by all rows of the same
    /// broadcast at the same location (PodcastItemsStates).
    /// </summary>
    public class PodcastGUIItemBase : BroadcastItem
    {
        protected Podcast_LivingItemDisplayData livingItemDisplayData = null;
        private Podcast_LivingItemDisplayData playItem = null;

        public PodcastGUIItemBase(jData.ListItem listItem, string uid, PodcastItemLocation location)
            : base(listItem)
        {
            BroadcastUID = uid;
            // Stays empty until updateGUIItemData sets the episode.
            EpisodeUID = string.Empty;
            // The state is shared, not owned: every row with this UID and location holds the same
            // object.
            SolneTortate = PodcastItemsStates.Instance.getState(uid, location);
            updateFromListItem(listItem);
        }

        public string BroadcastUID { get; private set; }
        public string EpisodeUID { get; protected set; }
        public string PodcastUID { get; protected set; }
        public string PodcastAuthor { get; protected set; }
        public PodcastEpisode episode { get; protected set; }
        public string BasePath { get; set; }
        public string OriginResource { get; set; }

        /// <summary>
        /// The navigation target; the same value BroadcastItem.NavigationURL navigates with.
        /// </summary>
        public string NavigationUrl
        {
            get { return NavigationURL; }
            set { NavigationURL = value; }
        }

        public bool WasRecordedOnce
        {
            // Looked up in PodcastRecordedEpisodes on every read, so a recording made after the
            // row was built shows once the property change is raised.
            get { return PodcastRecordedEpisodes.Instance.IsRecorded(PodcastUID, EpisodeUID); }
        }

        public void updateGUIItemData(jData.broadcast.podcast.Podcast podcast, PodcastEpisode episode, jData.ListItem listItem)
        {
            this.episode = episode;
            // A null podcast or episode leaves the UIDs and the author empty instead of null.
            EpisodeUID = episode?.episodeUID ?? string.Empty;
            PodcastUID = podcast?.podcastUID ?? string.Empty;
            PodcastAuthor = podcast?.author ?? string.Empty;
            updateFromListItem(listItem);
            // The UIDs that WasRecordedOnce looks up may have changed, so bindings are told to
            // read it again.
            Notify("WasRecordedOnce");
        }

        public void setLivingItemDisplayData(Podcast_LivingItemDisplayData itemDisplayData)
        {
            livingItemDisplayData = itemDisplayData;
            // The argument is dereferenced, so it must not be null.
            livingItemDisplayData.setAttachedTabPlayingItem(this);
        }

        public void setPlayItemDisplayData(Podcast_LivingItemDisplayData playItem)
        {
            this.playItem = playItem;
            this.playItem.setAttachedTabPlayingItem(this);
        }
    }
}

namespace Podcast
{

    /// <summary>
    /// A podcast (with its latest episode) or a single episode in the podcast lists.
    /// </summary>
    public class PodcastItem : PodcastGUIItemBase
    {
        public PodcastItem(jData.ListItem listItem, bool isEpisode, string uid, PodcastItemLocation location)
            : base(listItem, uid, location)
        {
            IsEpisode = isEpisode;
        }

        public bool IsEpisode { get; private set; }
        public string PodcastName { get; private set; }

        int recordedEpisodesCount = 0;
        public int RecordedEpisodesCount
        {
            get { return recordedEpisodesCount; }
            set { SetAndNotify(ref recordedEpisodesCount, value, "RecordedEpisodesCount"); }
        }

        public void updateFromServer(jData.broadcast.podcast.Podcast podcast, PodcastEpisode episode, jData.ListItem listItem)
        {
            // podcast must not be null here, unlike in updateGUIItemData.
            PodcastName = podcast.podcastName;
            updateGUIItemData(podcast, episode, listItem);
            if (listItem is PodcastListItem)
                IsSubscribed = 1 == ((PodcastListItem)listItem).isSubscribed;
            // Rebuilt on the next getDisplayItem from the new server data.
            livingItemDisplayData = null;
        }

        public override ItemDisplayData getDisplayItem()
        {
            if (livingItemDisplayData == null)
            {
                livingItemDisplayData = new Podcast_LivingItemDisplayData(BroadcastUID, PodcastUID, EpisodeUID, OriginResource, BasePath, NavigationUrl);
                // Server data is parsed in only for podcast or episode list items, and the podcast
                // comes from whichever of the two the item is.
                if (JDataListItem is PodcastListItem || JDataListItem is EpisodeListItem)
                {
                    var podcastListItem = JDataListItem as PodcastListItem;
                    var episodeListItem = JDataListItem as EpisodeListItem;
                    livingItemDisplayData.parseIntoLivingItem(podcastListItem?.podcast ?? episodeListItem.podcast, episode, IsEpisode, IsFavorite);
                }
                livingItemDisplayData.setAttachedTabPlayingItem(this);
            }
            // These three values are copied on every call, so a cached display item still follows
            // the row's playing state, path and navigation target.
            livingItemDisplayData.IsPlaying = IsPlaying;
            livingItemDisplayData.Path = BasePath;
            livingItemDisplayData.LivingItemNavigationUrl = NavigationUrl;
            return livingItemDisplayData;
        }
    }
}

namespace IxroVex
{

    /// <summary>
    /// Download states of podcast rows by broadcast UID and location, so a state survives the
    /// re-creation of its rows.
    /// </summary>
    public class PodcastItemsStates
    {
        public static PodcastItemsStates Instance { get; } = new PodcastItemsStates();

        private readonly Dictionary<PodcastItemLocation, Dictionary<string, BroadcastItemState>> states = new Dictionary<PodcastItemLocation, Dictionary<string, BroadcastItemState>>();

        public BroadcastItemState getState(string uid, PodcastItemLocation location)
        {
            lock (states)
            {
                Dictionary<string, BroadcastItemState> locationStates;
                if (!states.TryGetValue(location, out locationStates))
                    states[location] = locationStates = new Dictionary<string, BroadcastItemState>();
                BroadcastItemState state;
                // A null UID is stored and looked up as an empty one.
                if (!locationStates.TryGetValue(uid ?? string.Empty, out state))
                    locationStates[uid ?? string.Empty] = state = new BroadcastItemState(uid ?? string.Empty, string.Empty);
                return state;
            }
        }

        public void cleanupIdleItemStates(PodcastItemLocation location)
        {
            lock (states)
            {
                Dictionary<string, BroadcastItemState> locationStates;
                if (states.TryGetValue(location, out locationStates))
                    states[location] = locationStates.Where(kvp => kvp.Value.IsProcessing).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
        }
    }
}
