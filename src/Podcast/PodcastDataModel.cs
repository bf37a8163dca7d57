/*
 * Holds the podcast tab's view state and two shared singletons behind episode downloads.
 * AllSubscribedPodcasts tracks the episodes of subscribed podcasts per podcast UID and starts,
 * holds or stops their downloads through the post-processing queue. When the queue reports a
 * finished download, it records the episode in PodcastRecordedEpisodes. PodcastRecordedEpisodes
 * keeps the recorded pairs in memory, saves them to a tab-separated file after each new one and
 * reports per-podcast counts through the callback given to Load; nothing is saved before Load has
 * set the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxroVex;
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;
using PostProcessing;
using SolneTor;
using jData.broadcast.podcast;

namespace Podcast
{
    /// <summary>
    /// View state of the podcast tab on top of the common broadcast view state.
    /// </summary>
    public class PodcastDataModel : BroadcastViewDataModel
    {
        private string primaryLanguage = string.Empty;
        private string secondaryLanguage = string.Empty;

        bool isAutoUpdateSuspended = false;
        public bool IsAutoUpdateSuspended { get { return isAutoUpdateSuspended; } set { SetAndNotify(ref isAutoUpdateSuspended, value, "IsAutoUpdateSuspended"); } }

        bool isPodcastDetailView = false;
        public bool IsPodcastDetailView { get { return isPodcastDetailView; } set { SetAndNotify(ref isPodcastDetailView, value, "IsPodcastDetailView"); } }

        bool isTwoColumnsViewOn = false;
        public bool IsTwoColumnsViewOn { get { return isTwoColumnsViewOn; } set { SetAndNotify(ref isTwoColumnsViewOn, value, "IsTwoColumnsViewOn"); } }

        PodcastItem podcastDetailView_Podcast = null;
        public PodcastItem PodcastDetailView_Podcast { get { return podcastDetailView_Podcast; } set { SetAndNotify(ref podcastDetailView_Podcast, value, "PodcastDetailView_Podcast"); } }

        /// <summary>
        /// Request parameters for the current view; withSearchText is unused by the podcast
        /// requests, the search text is passed on its own.
        /// </summary>
        public PodcastAPI_ParametersData getCurrentParameters(bool withSearchText)
        {
            PodcastAPI_ParametersData parameters = new PodcastAPI_ParametersData();
            parameters.primaryLanguage = primaryLanguage;
            parameters.secondaryLanguage = secondaryLanguage;
            parameters.basePath = CurrentBasePath;
            return parameters;
        }

        public void setLanguageFromConfig(IPodcastConfig config)
        {
            // A null configured language is stored as empty.
            primaryLanguage = ManagedConfig.CommonConfig.Instance.Language ?? string.Empty;
        }
    }

    /// <summary>
    /// Episodes of the subscribed podcasts: new ones are downloaded automatically unless auto
    /// update is suspended; running downloads can be stopped, resumed or cancelled together.
    /// </summary>
    public class AllSubscribedPodcasts
    {
        public enum ActionType { Stop, Resume, Cancel }

        public static AllSubscribedPodcasts Instance { get; } = new AllSubscribedPodcasts();

        private IPostProcessing queue = null;

        /// <summary>
        /// The engine's queue; a subscribed or hand-recorded episode whose download finishes there is recorded.
        /// </summary>
        public IPostProcessing postProcessing
        {
            get { return queue; }
            set
            {
                // Setting the queue moves the DownloadFinished handler from the old queue to the
                // new one, so only the current queue reports to this object.
                if (queue != null)
                    queue.DownloadFinished -= onDownloadFinished;
                queue = value;
                if (queue != null)
                    queue.DownloadFinished += onDownloadFinished;
            }
        }

        /// <summary>
        /// All three collections are guarded by the lock on episodesByPodcast; the queue is called
        /// only after that lock is released.
        /// </summary>
        private readonly Dictionary<string, List<BroadcastItemState>> episodesByPodcast = new Dictionary<string, List<BroadcastItemState>>();
        /// <summary>
        /// Keyed by the shared state object; the value is the podcast UID and episode UID pair to
        /// record when that state's download finishes.
        /// </summary>
        private readonly Dictionary<BroadcastItemState, KeyValuePair<string, string>> recordedByHand = new Dictionary<BroadcastItemState, KeyValuePair<string, string>>();
        /// <summary>
        /// Episodes held back from download, either added without starting or stopped by Stop;
        /// Resume restarts exactly these.
        /// </summary>
        private readonly List<BroadcastItemState> stoppedEpisodes = new List<BroadcastItemState>();

        public void onNewSubscribedEpisodes(List<EpisodeListItem> episodes, bool startDownloads)
        {
            List<BroadcastItemState> newEpisodes = new List<BroadcastItemState>();
            lock (episodesByPodcast)
            {
                // Entries without a podcast or an episode are skipped, and a null list counts as
                // empty.
                foreach (EpisodeListItem item in (episodes ?? new List<EpisodeListItem>()).Where(e => e?.podcast != null && e.episode != null))
                {
                    List<BroadcastItemState> known;
                    if (!episodesByPodcast.TryGetValue(item.podcast.podcastUID, out known))
                        episodesByPodcast[item.podcast.podcastUID] = known = new List<BroadcastItemState>();
                    // An episode already tracked or already recorded is skipped, so a repeated
                    // server list does not queue it again.
                    if (known.Any(s => s.Uid == item.episode.episodeUID) || PodcastRecordedEpisodes.Instance.IsRecorded(item.podcast.podcastUID, item.episode.episodeUID))
                        continue;
                    // The state comes from PodcastItemsStates, so it is the same object the
                    // podcast tab's rows for this episode UID hold.
                    BroadcastItemState state = PodcastItemsStates.Instance.getState(item.episode.episodeUID, PodcastItemLocation.PodcastTab);
                    known.Add(state);
                    newEpisodes.Add(state);
                }
                // Without startDownloads the new episodes wait in stoppedEpisodes until a Resume.
                if (!startDownloads)
                    stoppedEpisodes.AddRange(newEpisodes);
            }
            // With no queue set nothing starts, and the new episodes stay tracked but are neither
            // downloading nor held.
            if (startDownloads && newEpisodes.Count > 0)
                postProcessing?.startDownloads(newEpisodes, SourceType.Podcast, false, unchecked((EnumTormeraFeatures)~0));
        }

        /// <summary>
        /// Rows recorded by hand (Record): their episode is recorded when the download finishes,
        /// as a subscribed one is.
        /// </summary>
        public void onRecordItems(IEnumerable<PodcastGUIItemBase> items)
        {
            // Recording a row again replaces the earlier pair for its state.
            lock (episodesByPodcast)
                foreach (PodcastGUIItemBase item in items)
                    recordedByHand[item.SolneTortate] = new KeyValuePair<string, string>(item.PodcastUID, item.EpisodeUID);
        }

        private void onDownloadFinished(BroadcastItemState state)
        {
            string podcastUID;
            KeyValuePair<string, string> byHand;
            lock (episodesByPodcast)
            {
                // Searches every tracked list for this state; the Key is null when the state is
                // not a subscribed episode.
                podcastUID = episodesByPodcast.FirstOrDefault(p => p.Value.Contains(state)).Key;
                // A hand-recorded entry is removed once its download finishes, so it is recorded
                // only once.
                if (recordedByHand.TryGetValue(state, out byHand))
                    recordedByHand.Remove(state);
            }
            if (podcastUID != null)
                PodcastRecordedEpisodes.Instance.addDownloaded(podcastUID, state.Uid);
            // Without a hand entry byHand stays the default pair, whose Key is null. A state both
            // subscribed and recorded by hand is passed twice, and addDownloaded ignores a pair it
            // already holds.
            if (byHand.Key != null)
                PodcastRecordedEpisodes.Instance.addDownloaded(byHand.Key, byHand.Value);
        }

        public void unsubscribePodcasts(List<string> podcastUIDs)
        {
            List<BroadcastItemState> removed = new List<BroadcastItemState>();
            lock (episodesByPodcast)
            {
                foreach (string uid in podcastUIDs)
                {
                    List<BroadcastItemState> known;
                    // Null and unknown UIDs are skipped.
                    if (uid != null && episodesByPodcast.TryGetValue(uid, out known))
                    {
                        removed.AddRange(known);
                        episodesByPodcast.Remove(uid);
                    }
                }
                // Removed episodes also leave stoppedEpisodes, so a later Resume does not restart
                // them.
                stoppedEpisodes.RemoveAll(removed.Contains);
            }
            if (removed.Count > 0)
                postProcessing?.stopDownloads(removed.Where(s => s.IsProcessing).ToList());
        }

        public void doActionOnRecordingEpisodes(ActionType action)
        {
            List<BroadcastItemState> affected;
            lock (episodesByPodcast)
            {
                // Resume takes every held episode and empties the held list.
                if (action == ActionType.Resume)
                {
                    affected = stoppedEpisodes.ToList();
                    stoppedEpisodes.Clear();
                }
                else
                {
                    // Stop and Cancel act on the tracked episodes that are processing now.
                    affected = episodesByPodcast.Values.SelectMany(l => l).Where(s => s.IsProcessing).ToList();
                    if (action == ActionType.Stop)
                        stoppedEpisodes.AddRange(affected.Except(stoppedEpisodes).ToList());
                    else
                        stoppedEpisodes.Clear();
                }
            }
            // A Resume without a queue has still emptied the held list above.
            if (affected.Count == 0 || postProcessing == null)
                return;
            if (action == ActionType.Resume)
                postProcessing.startDownloads(affected, SourceType.Podcast, false, unchecked((EnumTormeraFeatures)~0));
            else
                postProcessing.stopDownloads(affected);
        }
    }

    /// <summary>
    /// The recorded episodes file: one "podcastUID episodeUID" pair a line (tab separated). The
    /// per-podcast counts are reported through the callback given to Load.
    /// </summary>
    public class PodcastRecordedEpisodes
    {
        public static PodcastRecordedEpisodes Instance { get; } = new PodcastRecordedEpisodes();

        /// <summary>
        /// Podcast UID mapped to its set of recorded episode UIDs; the set drops duplicate pairs.
        /// Access is guarded by locking this dictionary.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> recorded = new Dictionary<string, HashSet<string>>();
        private string filePath = null;
        private Action<string, int> onCountChanged = null;

        public void Load(string path, Action<string, int> onCountChanged)
        {
            this.filePath = path;
            this.onCountChanged = onCountChanged;
            lock (recorded)
            {
                // Load replaces the whole state: earlier pairs are dropped even when the file is
                // missing.
                recorded.Clear();
                if (File.Exists(path))
                {
                    // Lines that do not split into exactly two tab-separated fields are ignored,
                    // such as an empty line or one with three fields.
                    foreach (string[] pair in File.ReadAllLines(path).Select(l => l.Split('\t')).Where(p => p.Length == 2))
                        addRecorded(pair[0], pair[1]);
                }
            }
            // Counts are reported after the lock is released, with one call for each podcast.
            foreach (var podcast in recorded.ToList())
                onCountChanged?.Invoke(podcast.Key, podcast.Value.Count);
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(filePath))
                return;
            lock (recorded)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                // Rewrites the whole file from memory, with one line of podcast UID, tab and
                // episode UID for each pair.
                File.WriteAllLines(filePath, recorded.SelectMany(p => p.Value.Select(e => p.Key + "\t" + e)));
            }
        }

        /// <summary>
        /// A finished download: the episode is recorded, its podcast's new count reported and the
        /// file saved.
        /// </summary>
        public void addDownloaded(string podcastUID, string episodeUID)
        {
            int count;
            lock (recorded)
            {
                // An episode that is already recorded changes nothing: there is no count report
                // and no save.
                if (!addRecorded(podcastUID, episodeUID))
                    return;
                count = recorded[podcastUID].Count;
            }
            // The callback and Save run outside this lock; Save takes the lock again for the
            // write.
            onCountChanged?.Invoke(podcastUID, count);
            Save();
        }

        public int RecordedCount(string podcastUID)
        {
            lock (recorded)
            {
                HashSet<string> episodes;
                // A null or unknown podcast counts 0.
                return podcastUID != null && recorded.TryGetValue(podcastUID, out episodes) ? episodes.Count : 0;
            }
        }

        public bool IsRecorded(string podcastUID, string episodeUID)
        {
            lock (recorded)
            {
                HashSet<string> episodes;
                return podcastUID != null && episodeUID != null && recorded.TryGetValue(podcastUID, out episodes) && episodes.Contains(episodeUID);
            }
        }

        /// <summary>
        /// Callers hold the lock on recorded. The podcast's set is created on first use, and the
        /// result is false for a pair already present.
        /// </summary>
        private bool addRecorded(string podcastUID, string episodeUID)
        {
            HashSet<string> episodes;
            if (!recorded.TryGetValue(podcastUID, out episodes))
                recorded[podcastUID] = episodes = new HashSet<string>();
            return episodes.Add(episodeUID);
        }
    }
}
