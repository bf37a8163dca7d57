/*
 * Base display data for live broadcast items (radio streams, podcasts and TV programs), each
 * identified by a broadcast UID. CreateLivingItem picks a subclass factory from the runtime type
 * of a parsed server object. parseLivingItemIntoItemDisplayData later refreshes an existing item
 * from newer server data, but only when both the subclass and the UID match. The == operator
 * compares broadcast UIDs instead of references, and subclasses reuse the showPlayTime field
 * behind ShowPlayTime.
 */
using System.Collections.Generic;
using SolneTor;
using IxroVex.Utils;
using BelsaTra.Utils;
using TormeraUtils;
using System.Windows.Controls;
using jData;
using Dashboard;
using Results;

namespace IxroVex
{
    public class LivingItemDisplayData : ItemDisplayData
    {
        protected bool showPlayTime = true;

        public LivingItemDisplayData(string broadcastUID, string originResource, string path, string navigationUrl)
        {
            IsBroadcastItem = true;
            LivingItemBroadcastUID = broadcastUID;
            LivingItemNavigationUrl = navigationUrl;
            LivingAPIResource = string.Empty;
            OLDSTYLE_StationCountryFlag = false; // we dont wont to load the country flag here.
            OriginResource = originResource;
            Path = path;
        }

        public string OriginResource { get; set; }
        public string Path { get; set; }
        public int ItemID { get; set; }
        public string LivingItemBroadcastUID { get; set; }
        public string LivingItemNavigationUrl { get; set; }
        public string LivingAPIResource { get; set; }

        /// <summary>
        /// Two distinct instances are equal only when a's UID is non-empty and equal to b's.
        /// Example: "abc" and "abc" give true, but two items with empty UIDs give false unless they
        /// are the same reference.
        /// </summary>
        public static bool operator ==(LivingItemDisplayData a, LivingItemDisplayData b)
        {
            if (ReferenceEquals(a, b))
                return true;

            // The casts to object keep these null tests from calling this operator again.
            if ((object)a == null || (object)b == null)
                return false;

            if (!string.IsNullOrEmpty(a.LivingItemBroadcastUID))
                return a.LivingItemBroadcastUID == b.LivingItemBroadcastUID;

            return false;
        }

        public static bool operator !=(LivingItemDisplayData a, LivingItemDisplayData b)
        {
            return !(a == b);
        }

        /// <summary>
        /// A plain notifying property over the showPlayTime field. The radio subclass overrides it
        /// to hide the time in one case.
        /// </summary>
        public override bool ShowPlayTime
        {
            get { return this.showPlayTime; }
            set
            {
                SetAndNotify(ref showPlayTime, value, "ShowPlayTime");
            }
        }

        /// <summary>
        /// Radio and podcast types are tested first, and TV detection is left to
        /// TVProgramsBusinessLogic. Podcast and TV EpisodeListItem are different types. Any
        /// unrecognised object, including null, returns null.
        /// </summary>
        public static LivingItemDisplayData CreateLivingItem(object jObj, string resource, string basePath)
        {
            if (jObj is jData.broadcast.radio.StreamListItem)
            {
                return Radio_LivingItemDisplayData.CreateRadioLivingItemFrom_StreamListItem(jObj as jData.broadcast.radio.StreamListItem, resource, basePath);
            }
            if (jObj is jData.broadcast.podcast.PodcastListItem)
            {
                return Podcast_LivingItemDisplayData.CreatePocastLivingItemFrom_PodcastListItem(jObj as jData.broadcast.podcast.PodcastListItem, resource, basePath);
            }
            if (jObj is jData.broadcast.podcast.EpisodeListItem)
            {
                return Podcast_LivingItemDisplayData.CreatePocastLivingItemFrom_EpisodeListItem(jObj as jData.broadcast.podcast.EpisodeListItem, resource, basePath);
            }
            if (TVPrograms.TVProgramsBusinessLogic.isTVProgramOrEpisodeListItem(jObj))
            {
                return TVProgram_LivingItemDisplayData.createLivingItem(jObj, resource, basePath);
            }
            return null;
        }

        public void parseLivingItemIntoItemDisplayData(object jObj, string resource)
        {
            this.LivingAPIResource = resource;
            // A list is reduced to its first element. An empty list stays a list, matches none of
            // the branches below, and so updates nothing.
            if (jObj is List<jData.CommonDataListItem>)
            {
                List<jData.CommonDataListItem> newItems = jObj as List<jData.CommonDataListItem>;
                if (newItems.Count > 0)  // We should not update more than one item.
                {
                    jObj = newItems[0];
                }
            }

            // Each branch applies the new data only when this instance is the matching subclass
            // and LivingItemBroadcastUID equals the relevant UID: the stream UID for radio, the
            // program UID for a TV program item, the episode UID for a TV episode item, and the
            // podcast or episode UID for podcasts. Data that does not match is ignored without
            // notice.
            if (jObj is jData.broadcast.radio.StreamListItem)
            {
                jData.broadcast.radio.StreamListItem newStreamItem = jObj as jData.broadcast.radio.StreamListItem;
                Radio_LivingItemDisplayData liveRadio = this as Radio_LivingItemDisplayData;
                if (null != liveRadio && null != newStreamItem.stream && liveRadio.LivingItemBroadcastUID == newStreamItem.stream.streamUID)
                {
                    liveRadio.parseIntoLivingItem(newStreamItem);
                }
            }
            else if (jObj is jData.broadcast.tv.ProgramListItem)
            {
                jData.broadcast.tv.Program newProgram = (jObj as jData.broadcast.tv.ProgramListItem).program;
                jData.broadcast.tv.ProgramLiveEpisode newEpisode = (jObj as jData.broadcast.tv.ProgramListItem).latestEpisode;
                TVProgram_LivingItemDisplayData liveTVProgram = this as TVProgram_LivingItemDisplayData;
                if (null != newProgram && null != newEpisode && null != liveTVProgram && liveTVProgram.LivingItemBroadcastUID == newProgram.programUID)
                {
                    // The last argument tells the TV item whether it stands for the program
                    // (false) or a single episode (true), and this decides how headline and title
                    // are filled.
                    liveTVProgram.parseIntoLivingItem(newProgram, newEpisode, false);
                }
            }
            else if (jObj is jData.broadcast.tv.EpisodeListItem)
            {
                jData.broadcast.tv.Program newProgram = (jObj as jData.broadcast.tv.EpisodeListItem).program;
                jData.broadcast.tv.ProgramLiveEpisode newEpisode = (jObj as jData.broadcast.tv.EpisodeListItem).episode;
                TVProgram_LivingItemDisplayData liveTVProgram = this as TVProgram_LivingItemDisplayData;
                if (null != newProgram && null != newEpisode && null != liveTVProgram && liveTVProgram.LivingItemBroadcastUID == newEpisode.programEpisodeUID)
                {
                    liveTVProgram.parseIntoLivingItem(newProgram, newEpisode, true);
                }
            }
            else if (jObj is jData.broadcast.podcast.PodcastListItem)
            {
                jData.broadcast.podcast.PodcastListItem newPodcastItem = jObj as jData.broadcast.podcast.PodcastListItem;
                // For a podcast item, the favourite state comes from isFavorite being 1. The
                // episode branch below always passes false.
                if (null != newPodcastItem.podcast && null != newPodcastItem.latestEpisode && this is Podcast_LivingItemDisplayData && LivingItemBroadcastUID == newPodcastItem.podcast.podcastUID)
                {
                    (this as Podcast_LivingItemDisplayData).parseIntoLivingItem(newPodcastItem.podcast, newPodcastItem.latestEpisode, false, 1 == newPodcastItem.isFavorite);
                }
            }
            else if (jObj is jData.broadcast.podcast.EpisodeListItem)
            {
                jData.broadcast.podcast.EpisodeListItem newPodcastEpisodeItem = jObj as jData.broadcast.podcast.EpisodeListItem;
                if (null != newPodcastEpisodeItem.podcast && null != newPodcastEpisodeItem.episode && this is Podcast_LivingItemDisplayData && LivingItemBroadcastUID == newPodcastEpisodeItem.episode.episodeUID)
                {
                    (this as Podcast_LivingItemDisplayData).parseIntoLivingItem(newPodcastEpisodeItem.podcast, newPodcastEpisodeItem.episode, true, false);
                }
            }
        }
    }


}
