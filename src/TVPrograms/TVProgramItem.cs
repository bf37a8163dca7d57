using GlobalPlayer;
using jData.broadcast.tv;
using ManagedInterfaces;
using System.Reactive.Linq;
using System.Collections.Generic;
using System;
using System.IO;
using jData;
using IxroVex;
using IxroVex.Utils;
using SolneTor;
using System.Linq;
using System.Windows;

namespace TVPrograms
{
    public class TVProgramsTormeraComponent : ManagedInterfaces.ITormeraComponent
    {
        private TVProgramsBusinessLogic businessLogic = null;

        public override bool initializeBussinessLogic(ManagedInterfaces.ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            businessLogic = new TVProgramsBusinessLogic(tormeraInterfaces);

            return true;
        }

        public TVProgramsBusinessLogic getBusinessLogic()
        {
            return this.businessLogic;
        }
    }

   
    /// <summary>
    /// Specifications for TV-program items
    /// </summary>
    public class TVProgramItem : BroadcastItem, IEquatable<TVProgramItem>
    {

        #region Cache management

        // Cache in memory
        public static void clearCachedIdleStates()
        {
            // Rebuilds the shared cache keeping only states whose IsProcessing is true, so items
            // still being processed keep the same state object across item re-creation while idle
            // ones are dropped.
            cachedItemStates = cachedItemStates
                               .Where(kvp => kvp.Value.IsProcessing)
                               .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Shared by all TVProgramItem instances and keyed by episode broadcast uid, so two items
        /// for the same downloadable episode observe one BroadcastItemState.
        /// </summary>
        private static Dictionary<string, BroadcastItemState> cachedItemStates = new Dictionary<string, BroadcastItemState>();

        #endregion Cache management


        #region Ctors

        /// <summary>
        /// Constructor for a program or one of its episodes.
        /// </summary>
        /// <param name="listItem"></param>
        /// <param name="program"></param>
        /// <param name="episode"></param>
        /// <param name="isEpisode"></param>
        /// <param name="basePath"></param>
        /// <param name="resource"></param>
        public TVProgramItem(
            ListItem listItem,
            Program program,
            ProgramLiveEpisode episode,
            bool isEpisode,
            string basePath,
            string resource)
            : base(listItem)
        {
            Is_TVProgram = true;
            IsSingleEpisode = isEpisode;

            // default data
            initDefaultData(listItem);

            // episode data
            initEpisodeData(episode);

            // resource
            ResourceName = resource;

            // Path
            BasePath = basePath;

            // A program item is identified by the program uid and a single episode by
            // EpisodeBroadcastUID (set in initEpisodeData), which BroadcastUID, Equals and
            // GetHashCode all rely on.
            programBroadcastUID = isEpisode ? string.Empty : program.programUID;

            ListViewFirstLine = program.programName + " - " + program.channelName;
            ListViewSecondLine = episode.episodeName;
            ListViewThirdLine = formatEpisodeDateAndTime(episode);

            // Single episodes show the program/channel line small and the episode name big;
            // program items reverse the emphasis.
            if (isEpisode)
            {
                TilesLowerBandText_FirstLine_Small = ListViewFirstLine;
                TilesLowerBandText_SecondLine_Big = episode.episodeName;
            }
            else
            {
                TilesLowerBandText_FirstLine_Big = ListViewFirstLine;
                TilesLowerBandText_SecondLine_Small = episode.episodeName;
            }

            // Clamps a negative episodeCount to 0.
            EpisodesCount = program.episodeCount > 0 ? program.episodeCount : 0;

            NavigationURL = listItem.navigationURL;
            ChannelName = program.channelName;
            LinkIsDownloadingProperty();
        }


        /// <summary>
        /// Constructor for single episode.
        /// </summary>
        /// <param name="listItem"></param>
        public TVProgramItem(EpisodeDetailListItem listItem, string basePath, string resource)
            : base(listItem)
        {
            Is_TVProgram = true;
            IsSingleEpisode = true;

            // default data
            initDefaultData(listItem);

            // resource
            ResourceName = resource;

            // Path
            BasePath = basePath;

            // With no episode the display lines remain null from initDefaultData and no episode
            // uid or state is set.
            if (listItem.episode != null)
            {
                // episode data
                initEpisodeData(listItem.episode);

                ListViewFirstLine = listItem.episode.episodeName;
                ListViewSecondLine = formatEpisodeDateAndTime(listItem.episode);
                // Single-episode list rows use only two lines.
                ListViewThirdLine = null;
                TilesLowerBandText_FirstLine_Big = formatEpisodeNameAndTime(listItem.episode);
                TilesLowerBandText_SecondLine_Small = listItem.episode.description;
            }
            LinkIsDownloadingProperty();
        }


        /// <summary>
        /// Return the desplayItem.
        /// Here we check, if there is already an instance
        /// Available and return this one.
        /// </summary>
        /// <returns></returns>
        public override ItemDisplayData getDisplayItem()
        {
            // The display data is created once and reused; the later block refreshes the attached
            // item, path, navigation url and playing state on every call so the reused instance
            // reflects current values.
            if (livingItemDisplayData == null)
            {
                // Headline is taken from ListViewFirstLine, which in the single-episode
                // constructor is the episode name and otherwise "program - channel".
                TVProgram_LivingItemDisplayData livingItem = TVProgram_LivingItemDisplayData.createLivingItem(JDataListItem, ResourceName, BasePath);
                livingItem.Headline = ListViewFirstLine;
                livingItemDisplayData = livingItem;
            }
            if (livingItemDisplayData != null)
            {
                livingItemDisplayData.setAttachedTabPlayingItem(this);
                livingItemDisplayData.Path = BasePath;
                livingItemDisplayData.LivingItemNavigationUrl = NavigationUrl;
                livingItemDisplayData.IsPlaying = IsPlaying;
            }
            return livingItemDisplayData;
        }
        /// <summary>
        /// Sets an externally baked livingItemDisplayData Object
        /// </summary>
        public void setLivingItemDisplayData(TVProgram_LivingItemDisplayData itemDisplayData)
        {
            livingItemDisplayData = itemDisplayData;
            livingItemDisplayData.setAttachedTabPlayingItem(this);
        }
        public void setPlayItemDisplayData(TVProgram_LivingItemDisplayData playItem)
        {
            _playItem = playItem;
            _playItem.setAttachedTabPlayingItem(this);
        }
        #endregion Ctors
        #region Bean properties 
        public string ResourceName { get; set; }
        public string BasePath { get; set; }
        public string NavigationUrl { get; set; }
        public string ChannelName { get; set; }
        /// <summary>
        /// Check if this instance is
        /// a single episode.
        /// </summary>
        public bool IsSingleEpisode { get; private set; }

        /// <summary>
        /// Check if this inctance is
        /// a live instance
        /// </summary>
        public bool IsLive { get; private set; }
        public static bool isLive(ProgramListItem listItem)
        {
            return isLive(listItem.latestEpisode);
        }
        /// <summary>
        /// An episode counts as live when it is a plain ProgramLiveEpisode rather than the derived
        /// ProgramEpisode type; null is never live.
        /// </summary>
        public static bool isLive(ProgramLiveEpisode episode)
        {
            return episode != null && !(episode is ProgramEpisode);
        }

        /// <summary>
        /// Set the url of the tv to play.
        /// </summary>
        public string PlayableUrl { get; set; }

        public string EpisodeBroadcastUID { get; private set; } 

        #endregion Bean properties

        /// <summary>
        /// The getter returns the broadcast uid.
        /// This is the episode-broadcastuid for a single episode,
        /// otherwise the program-broadcastuid.
        /// </summary>
        public string BroadcastUID
        {
            get
            {
                return IsSingleEpisode ? EpisodeBroadcastUID : programBroadcastUID;
            }
        }

        #region ViewData

        #region interface ListViewData
        /// <summary>
        /// Return the Headline for the listview.
        /// This is the programName in combination with the channelName 
        /// or the episodeName in case of the single episode.
        /// </summary>
        public string ListViewFirstLine { get; private set; }
        /// <summary>
        /// Return the second Headline for the listview.
        /// </summary>
        public string ListViewSecondLine { get; private set; }

        /// <summary>
        /// Return a possible play time
        /// </summary>
        public string ListViewThirdLine { get; private set; }

        #endregion

        #endregion ViewData

        #region Interface IEquatable<TVProgramItem> 
        /// <summary>
        /// Items of different kinds (episode vs. program) are never equal even if their uids match;
        /// within a kind only the relevant uid is compared.
        /// </summary>
        public bool Equals(TVProgramItem other)
        {
            return other != null &&
                       IsSingleEpisode == other.IsSingleEpisode
                        &&
                       ((IsSingleEpisode && EpisodeBroadcastUID == other.EpisodeBroadcastUID)
                        ||
                       (!IsSingleEpisode && programBroadcastUID == other.programBroadcastUID));
        }

        public override bool Equals(object other)
        {
            return other is TVProgramItem && Equals(other as TVProgramItem);
        }

        /// <summary>
        /// Uses the same uid selection as Equals so equal items hash equally; null or empty uids
        /// all hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            string uid = IsSingleEpisode ? EpisodeBroadcastUID : programBroadcastUID;

            return (!string.IsNullOrEmpty(uid))
                   ? uid.GetHashCode()
                   : 0;
        }
        #endregion Interface IEquatable<TVProgramItem> 

        #region Static helpers 

        public static SolneTor.CachedImageBase getThumbnailImage(string uri)
        {
            if (String.IsNullOrEmpty(uri))
            {
                return null;
            }
            // A leading "/" marks a server-relative path, which goes to CachedServerImage;
            // anything else is treated as a full uri.
            if (uri.StartsWith("/"))
            {
                return new CachedServerImage(uri);
            }

            return new CachedImage(uri);
        }
        #endregion Static helpers

        #region Helpers

        /// <summary>
        /// Init all data, that does not
        /// depend on program or episode.
        /// </summary>
        void initDefaultData(ListItem listItem)
        {
            updateFromListItem(listItem);

            NavigationUrl = listItem.navigationURL;

            // Clears all three list lines so lines a constructor does not set stay null.
            ListViewFirstLine =
            ListViewSecondLine =
            ListViewThirdLine = null;

            PlayableUrl = string.Empty;
        }

        /// <summary>
        /// Initialize all data that depends 
        /// on the episode(s).
        /// </summary>
        /// <param name="episode"></param>
        void initEpisodeData(ProgramLiveEpisode episode)
        {
            EpisodeBroadcastUID = episode.programEpisodeUID;
            IsLive = isLive(episode);
            BroadcastItemLogo = getThumbnailImage(episode.thumbnailUrl);

            // Only ProgramEpisode carries date and duration; live episodes get a null DisplayDate
            // and a DurationMins of 0.
            var programEpisode = episode as ProgramEpisode;
            DisplayDate = programEpisode?.displayDate;
            DurationMins = programEpisode?.durationMins ?? 0;

            IsDownloadable = episode.supportsDownload;
            // Only downloadable episodes get a shared cached state.
            if (IsDownloadable)
            {
                SolneTortate = getOrCreateItemState(EpisodeBroadcastUID, episode.episodeName);
            }
        }

        /// <summary>
        /// Returns the cached state for the uid when present, otherwise creates, stores and returns
        /// a new one; the description is used only on creation, so a later call with a different
        /// episode name keeps the first one.
        /// </summary>
        BroadcastItemState getOrCreateItemState(string uid, string description)
        {
            if (cachedItemStates.ContainsKey(uid))
            {
                return cachedItemStates[uid];
            }

            BroadcastItemState itemState = new BroadcastItemState(uid, description);
            cachedItemStates[uid] = itemState;
            return itemState;
        }


        /// <summary>
        /// Make epsiide name, combined with 
        /// a possible play time string.
        /// </summary>
        string formatEpisodeNameAndTime(ProgramLiveEpisode episode)
        {
            var ep = episode as ProgramEpisode;

            if (ep != null)
            {
                // With a time of "20:15", yields "Name (20:15)"; without a time only the name.
                // Live episodes yield an empty string.
                return (String.IsNullOrEmpty(ep.time))
                            ? (ep.episodeName)
                            : String.Format("{0} ({1})", ep.episodeName, ep.time);
            }
            return "";
        }

        /// <summary>
        /// Make episode date, combined with 
        /// a possible play time string.
        /// </summary>
        string formatEpisodeDateAndTime(ProgramLiveEpisode episode)
        {
            var ep = episode as ProgramEpisode;

            if (ep != null)
            {
                // Same pattern as formatEpisodeNameAndTime but with displayDate, for example
                // "12.03. (20:15)".
                return (String.IsNullOrEmpty(ep.time))
                            ? (ep.displayDate)
                            : String.Format("{0} ({1})", ep.displayDate, ep.time);
            }
            return "";
        }

        #endregion Helpers



        /// <summary>
        /// Downloading 
        /// </summary>
        public bool IsDownloadable { get; set; }
        public bool IsDownloading => SolneTortate.IsDownloading;
        /// <summary>
        /// True only for downloadable items not already downloading.
        /// </summary>
        public bool CanStartDownload => IsDownloadable && !IsDownloading;

        /// <summary>
        /// Relays the state's IsDownloading change as change notifications for both IsDownloading
        /// and CanStartDownload, since CanStartDownload is derived from it. Both constructors call
        /// this last, after initEpisodeData has had the chance to assign SolneTortate from the
        /// cache.
        /// </summary>
        void LinkIsDownloadingProperty()
        {
            // The handler captures this item, so a cached state that outlives the item keeps it
            // reachable for as long as the state stays in cachedItemStates.
            SolneTortate.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsDownloading")
                {
                    Notify("IsDownloading");
                    Notify("CanStartDownload");
                }
            };
        }


        #region Private members
        string programBroadcastUID = string.Empty;

        TVProgram_LivingItemDisplayData livingItemDisplayData = null;
        TVProgram_LivingItemDisplayData _playItem = null;

        #endregion Private members
    } // class TVProgramItem
}
