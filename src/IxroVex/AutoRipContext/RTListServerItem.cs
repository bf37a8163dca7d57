/*
 * Represents one radio stream in a list and holds the live state shown for it: the stream
 * description, the track now playing with its age, logos, and flags for listening, downloading,
 * wish hunting, continuous and timed recording. Most setters raise change notifications for the
 * property and for derived properties such as TrackName or TrackTime, so bindings refresh. A
 * ripping item that owns several of these pushes flags, status and ages into them and shares one
 * display-data object among them, which getDisplayItem creates lazily and refreshes on each call.
 * Equality and hashing go by the stream UID.
 */
using System;
using System.Windows;
using System.Windows.Media;
using IxroVex.Utils;
using AutoRip;
using jData.broadcast.radio;
using jData.media;
using SolneTor;
using GlobalPlayer;



namespace IxroVex.AutoRipContext
{
    public class RTListServerItem : RTListItem, IEquatable<RTListServerItem>
    {
        /// <summary>
        /// Static switch shared by all instances; when set, Name prefixes the stream ID and a short
        /// stream type code.
        /// </summary>
        public static bool IsDebugShowRipCutSDK { get; set; }
        protected RTStreamItem _streamItem = new RTStreamItem();
        /// <summary>
        /// age counts seconds of the current track; continuous_age counts seconds of continuous
        /// recording and advances only while continuous and active, see IncreaseAge.
        /// </summary>
        protected int age = 0;
        protected int continuous_age = 0;
        protected string remote_artist;
        protected string remote_title;
        protected TimeSpan trackTime = new TimeSpan();
        protected bool isListening = false;
        protected bool isDownloading = false;
        protected bool isRecordingJob = false;
        protected bool isWishHunting = false;
        protected bool isContinous = false;
        /// <summary>
        /// Starts as WAITING_FOR_DATA, so a track read in the constructor keeps its server age.
        /// </summary>
        protected eServerStatus serverStatus = eServerStatus.Status_WAITING_FOR_DATA;
        /// <summary>
        /// True when the age comes from the server; when false, the owning ripping item derives the
        /// age from its own timestamps.
        /// </summary>
        protected bool preciseAge = true;
        protected RecordingStateType recordingState;
        protected int color;



        public static readonly int MANUAL_MASK_STATION_ID = 2000000000;


        public RTListServerItem() { }

        /// <summary>
        /// Copies the stream and the currently playing track when present; with no current track
        /// the age is marked imprecise so the owner computes it locally.
        /// </summary>
        public RTListServerItem(StreamListItem streamListItem)
            : base(streamListItem)
        {
            if (streamListItem != null)
            {
                if (streamListItem.stream != null)
                {
                    initItemFromStream(streamListItem.stream);
                }

                if (streamListItem.currentlyPlaying != null)
                {
                    initFromTrackTagsPlayingOnStream(streamListItem.currentlyPlaying);
                }

                if (streamListItem.currentlyPlaying == null)
                {
                    PreciseAge = false;
                }

            }
        }

        private void initItemFromStream(Stream stream)
        {
            _streamItem.initFromStream(stream);
            StationLogo = new CachedServerImage(stream.logo);
            StationCountryFlag = new CachedServerImage(stream.flag);
        }

        private void initFromTrackTagsPlayingOnStream(TrackTagsPlayingOnStream currentlyPlaying)
        {
            if (currentlyPlaying != null)
            {
                remote_artist = currentlyPlaying.artist;
                remote_title = currentlyPlaying.title;

                // During construction the status is still WAITING_FOR_DATA, so the server age is
                // taken; the age is forced to 0 only when an imprecise track arrives while the
                // stream is already receiving.
                PreciseAge = currentlyPlaying.preciseAge;
                if (!PreciseAge && ServerStatus == eServerStatus.Status_RECEIVING)
                {
                    Age = 0; // just lock it
                }
                else
                {
                    Age = currentlyPlaying.age;
                }
                ArtistUID = currentlyPlaying.artistUID;
                AlbumCover = new CachedImage(currentlyPlaying.coverURL);
            }
        }

        public RTStreamItem StreamItem
        {
            get { return _streamItem; }
        }

        /// <summary>
        /// Returns the stream UID, used as the key in calls to ItemDisplayAndPlayerBusinessLogic
        /// and in the display data.
        /// </summary>
        public string getLivingItemBroadcastUID() {
            return StreamItem.StreamUID;
        }


        /// <summary>
        /// if MediaPlayerBusinessLogic checks, if earlier player-item or item playing in Player-Tab is
        ///    identical to item to be tuned, positions or other data can be reused
        /// </summary>
        private Radio_LivingItemDisplayData livingItemDisplayData = null;
        /// <summary>
        /// Creates the display data once, and only for a valid stream; afterwards each call
        /// refreshes the playing flag, play-time visibility, path and navigation URL from the
        /// current state. Returns null while the stream is invalid and nothing has been set through
        /// setLivingItemDisplayData.
        /// </summary>
        public override ItemDisplayData getDisplayItem() {
            if (livingItemDisplayData == null && IsValidStream) {
                livingItemDisplayData = new Radio_LivingItemDisplayData(getLivingItemBroadcastUID(), StreamItem, ResourceName, ViewPath, NavigationUrl);
                livingItemDisplayData.PreciseAge = PreciseAge;
                livingItemDisplayData.ShowPlayTime = IsTrackTimeVisible;
            }
            if (livingItemDisplayData != null) {
                livingItemDisplayData.IsPlaying = IsListening;
                livingItemDisplayData.ShowPlayTime = IsTrackTimeVisible;
                livingItemDisplayData.Path = ViewPath;
                livingItemDisplayData.LivingItemNavigationUrl = NavigationUrl;
            }
            return livingItemDisplayData;
        }

        /// <summary>
        /// Replaces the cached display data, possibly one shared by several list items, and
        /// attaches this item to it as the playing item, so later getDisplayItem calls refresh that
        /// shared object.
        /// </summary>
        public void setLivingItemDisplayData(Radio_LivingItemDisplayData itemDisplayData) {
            this.livingItemDisplayData = itemDisplayData;
            itemDisplayData.setAttachedTabPlayingItem(this);
        }

        private CachedImage albumCover = null;
        public CachedImage AlbumCover
        {
            get { return albumCover; }
            private set
            {
                SetAndNotify(ref albumCover, value);
            }
        }

        private CachedServerImage stationLogo = null;
        public CachedServerImage StationLogo
        {
            get
            {
                return stationLogo;
            }
            set
            {
                SetAndNotify(ref stationLogo, value);
            }
        }

        private CachedServerImage stationCountryFlag = null;
        public CachedServerImage StationCountryFlag
        {
            get
            {
                return stationCountryFlag;
            }
            set
            {
                SetAndNotify(ref stationCountryFlag, value);
            }
        }

        public override bool IsNavigable { get { return false; } }

        /// <summary>
        ///     getter to name of list-item (display-text)
        /// </summary>
        public override string Name
        {
            // Null when there is no stream UID. Debug example: stream ID 42 of type ST_ASF_WMA
            // named X gives "42 WF X".
            get
            {
                if (!IsValidStream)
                {
                    return null;
                }
                else if (IsDebugShowRipCutSDK)
                {
                    return GetDebugStreamTypeEx(false) + " " + StreamItem.StreamName;
                }
                else
                    return StreamItem.StreamName;
            }
        }
        public override bool IsDownloading
        {
            // Reports false for an invalid stream even if the flag was set; the setter also
            // notifies TrackTime and TrackName because both depend on the active state.
            get
            {
                if (IsValidStream)
                    return isDownloading;
                return false;
            }
            set
            {
                if (isDownloading != value)
                {
                    isDownloading = value;
                    Notify("IsDownloading");
                    Notify("TrackTime");
                    Notify("TrackName");
                }
            }
        }
        public override bool IsWishHunting
        {
            get
            {
                return isWishHunting;
            }
            set
            {
                if (value != isWishHunting)
                {
                    isWishHunting = value;
                    Notify("IconIndexStationType");
                    Notify("TrackName");
                }
            }
        }

        /// <summary>
        /// A stream counts as valid once it has a UID; Name, IsDownloading and getDisplayItem all
        /// depend on this.
        /// </summary>
        public bool IsValidStream
        {
            get
            {
                if (StreamItem != null && StreamItem.StreamUID != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Only an imprecise age is reset, since a precise age comes from the server; the ripping
        /// item calls this when the stream begins receiving.
        /// </summary>
        public void ResetPlayTimeValue() {
            if (!PreciseAge) {
                Age = 0;
            }
        }

        public eServerStatus ServerStatus
        {
            get { return serverStatus; }
            set
            {
                if (value != serverStatus)
                {
                    serverStatus = value;
                    Notify("ServerStatus");
                    Notify("TrackName");
                    Notify("IsTrackTimeVisible");
                }
            }
        }

        /// <summary>
        /// Called once per tick. Example: continuous and listening with age 10 and continuous age 4
        /// gives 11 and 5, and TrackTime then shows 5 seconds; when not continuous only age grows
        /// and TrackTime shows it.
        /// </summary>
        public void IncreaseAge()
        {
            if (IsContinous && IsActive)
            {
                continuous_age++;
            }

            age++;

            Notify("TrackTime");
        }

        public int ContinuousAge
        {
            get
            {
                return continuous_age;
            }
            set
            {
                if (continuous_age != value)
                {
                    continuous_age = value;
                    Notify("TrackTime");
                }
            }
        }

        /// <summary>
        /// True while active in continuous or timed recording, or whenever both artist and title
        /// are known, even when inactive.
        /// </summary>
        public bool IsTrackTimeVisible
        {
            get
            {
                if (IsActive && (IsContinous || IsRecordingTimer))
                {
                    return true;
                }
                else if (!string.IsNullOrEmpty(ArtistName) && !string.IsNullOrEmpty(TitleName))
                {
                    return true;
                }

                return false;
            }
        }
        public bool IsArtistOrTrackInfoAvailable
        {
            get
            {
                if (!string.IsNullOrEmpty(ArtistName) && !string.IsNullOrEmpty(TitleName))
                {
                    return true;
                }

                return false;
            }
        }

        public string ArtistUID { get; set; }

        public bool PreciseAge
        {
            get { return preciseAge; }
            set
            {
                if (preciseAge != value)
                {
                    preciseAge = value;
                    Notify("PreciseAge");
                    Notify("IsTrackTimeVisible");
                }
            }
        }
        public int Age
        {
            get
            {
                return age;
            }
            set
            {
                if (age != value)
                {
                    age = value;
                    Notify("TrackTime");
                    Notify("IsTrackTimeVisible");
                }
            }
        }
        public string ArtistName
        {
            get
            {
                return remote_artist;
            }
            set
            {
                if (remote_artist != value)
                {
                    remote_artist = value;
                    Notify("ArtistName");
                }
            }
        }
        public string TitleName
        {
            get
            {
                return remote_title;
            }
            set
            {
                if (remote_title != value)
                {
                    remote_title = value;
                    Notify("TitleName");
                }
            }
        }
        /// <summary>
        /// Derived from the counters: continuous recording shows continuous_age, otherwise age,
        /// both in seconds.
        /// </summary>
        public TimeSpan TrackTime
        {
            get
            {
                if (IsContinous)
                    return TimeSpan.FromSeconds(continuous_age);
                else
                    return TimeSpan.FromSeconds(age);
            }
        }
        /// <summary>
        /// Listening or downloading, read fresh on each call.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return IsListening | IsDownloading;
            }
        }

        public bool IsListening
        {
            get
            {
                return isListening;
            }
            // Besides notifying, a change also sets IsPlaying and reports the new state to the
            // player logic under the stream UID; setting the same value does nothing.
            set
            {
                if (isListening != value)
                {
                    isListening = value;
                    IsPlaying = value;
                    ItemDisplayAndPlayerBusinessLogic.Instance.onPlayingStateChanged(getLivingItemBroadcastUID(), value);

                    Notify("TrackName");
                    Notify("TrackTime");
                }
            }
        }

        /// <summary>
        /// Joins genre names with a bare comma, e.g. Rock and Pop give "Rock,Pop"; an empty string
        /// when there are none.
        /// </summary>
        public string Genres
        {
            get
            {
                if (StreamItem != null && StreamItem.GenreNames != null && StreamItem.GenreNames.Count > 0)
                    return string.Join(",", StreamItem.GenreNames.ToArray());
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only while receiving or waiting for data; then true if continuous, if artist and title
        /// are known, or if the stream has genres. Any other status gives false.
        /// </summary>
        public bool IsTrackNameVisible()
        {
            if (ServerStatus == eServerStatus.Status_RECEIVING || ServerStatus == eServerStatus.Status_WAITING_FOR_DATA)
            {
                if (IsContinous)
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(ArtistName) && !string.IsNullOrEmpty(TitleName))
                {
                    return true;
                }

                if (StreamItem != null && StreamItem.GenreNames != null && StreamItem.GenreNames.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsRecordingTimer
        {
            get
            {
                return isRecordingJob;
            }
            set
            {
                if (value != isRecordingJob)
                {
                    isRecordingJob = value;
                    Notify("TrackName");
                }
            }
        }
        public string TrackName { get; set; }

        public bool IsContinous
        {
            get
            {
                return isContinous;
            }
            set
            {
                if (value != isContinous)
                {
                    isContinous = value;
                    Notify("TrackName");
                }
            }
        }
        /// <summary>
        /// Checks in a fixed order, so earlier rules win: blacklisted first, then wish hunting,
        /// then the favourite type. Example: a favored stream under wish hunting gives 4, not 2.
        /// </summary>
        public int IconIndexStationType
        {
            get
            {
                if (StreamItem.IsBlackedListed)
                    return 3;	// favoritedMuted;
                if (IsWishHunting)
                {
                    if (StreamItem.FavType == RTStreamItem.FavoriteType.favored || StreamItem.FavType == RTStreamItem.FavoriteType.siblingFavored)
                        return 4; // favoritedWish;
                    return 1;	// filterOnlyWish;
                }
                if (StreamItem.FavType == RTStreamItem.FavoriteType.favored)
                    return 2;	// favorited;
                if (StreamItem.FavType == RTStreamItem.FavoriteType.favoredElsewhere)
                    return 7;	// favoritedElsewhere;
                if (StreamItem.FavType == RTStreamItem.FavoriteType.siblingFavored)
                    return 8;	// siblingFavorited
                if (StreamItem.FavType == RTStreamItem.FavoriteType.siblingFavoredElsewhere)
                    return 9;	// siblingFavoritedElsewhere
                return 0;		// filterOnly;
            }
        }
        public RecordingStateType RecordingState
        {
            get
            {
                return recordingState;
            }
            set
            {
                if (recordingState != value)
                {
                    recordingState = value;
                    Notify("RecordingState");
                    Notify("TrackName");
                }
            }
        }

        private bool hasHistory = false;

        public bool HasSongHistory
        {
            get
            {
                return hasHistory;
            }
            set
            {
                if (value != hasHistory)
                {
                    hasHistory = value;
                    Notify("HasSongHistory");
                }
            }
        }
        /// <summary>
        /// Setting the colour raises no notification.
        /// </summary>
        public int Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        private string GetDebugStreamTypeEx(bool bVerbose)
        {
            return StreamItem.StreamID.ToString() + " " + GetDebugStreamType(bVerbose);
        }

        /// <summary>
        /// mf is picked by the MetaTags flag and used for the ICY and MP3 types; the ASF types
        /// always give WF. Verbose mode names the type as well, e.g. ICY_AAC (SC).
        /// </summary>
        private string GetDebugStreamType(bool bVerbose)
        {
            string mf = (StreamItem.MetaTags == true) ? "SC" : "SF";
            if (bVerbose == true)
            {
                switch (StreamItem.StreamType)
                {
                    case eStreamType.ST_ICY_MP3:
                        return "ICY_MP3 (" + mf + ")";
                    case eStreamType.ST_ICY_AAC:
                        return "ICY_AAC (" + mf + ")";
                    case eStreamType.ST_ASF_WMA:
                        return "ASF_WMA (WF)";
                    case eStreamType.ST_ASF_MP3:
                        return "ASF_MP3 (WF)";
                    case eStreamType.ST_MP3:
                        return "MP3 (" + mf + ")";
                    default:
                        return "unknown stream type";
                }
            }
            else
            {
                switch (StreamItem.StreamType)
                {
                    case eStreamType.ST_ICY_MP3:
                    case eStreamType.ST_ICY_AAC:
                    case eStreamType.ST_MP3:
                        return mf;
                    case eStreamType.ST_ASF_WMA:
                    case eStreamType.ST_ASF_MP3:
                        return "WF";
                    default:
                        return "??";
                }
            }

        }
        public override bool Equals(object obj)
        {
            if (obj is RTListServerItem)
            {
                RTListServerItem other = (RTListServerItem)obj;
                return Equals(other);
            }
            else
                return false;
        }
        /// <summary>
        /// Items match when their streams have the same UID, so the same station in two lists
        /// compares equal; two items with null UIDs also compare equal.
        /// </summary>
        public bool Equals(RTListServerItem other)
        {
            if (other == null)
                return false;

            if ((object)this == other)
                return true;

            return StreamItem.StreamUID == other.StreamItem.StreamUID;
        }
        /// <summary>
        /// Consistent with Equals: equal UIDs give equal hashes, and all items without a UID share
        /// hash 1.
        /// </summary>
        public override int GetHashCode()
        {
            if (StreamItem != null && StreamItem.StreamUID != null)
                return StreamItem.StreamUID.GetHashCode();
            else
                return 1;
        }

        /// <summary>
        /// Copies five flags from the owning ripping item; each setter raises its own
        /// notifications, and IsListening also reports to the player logic.
        /// </summary>
        public void UpdateFlagsFromRippingItem(RTRippingItem rippingItem)
        {
            IsDownloading = rippingItem.IsDownloading;
            IsListening = rippingItem.IsListening;
            IsWishHunting = rippingItem.IsWishHunting;
            IsContinous = rippingItem.IsContinous;
            IsRecordingTimer = rippingItem.IsRecordingTimer;
        }

        /// <summary>
        /// Multi-line, tab-indented dump of item ID, stream and track info for logs.
        /// </summary>
        public override string ToString()
        {
            string log = "\t" + base.ToString();
            if (StreamItem != null)
            {
                log += "\r\n\tStreamItem-> " + StreamItem.ToString();
            }
            log += "\r\n\tTrackInfo-> Artist:" + ArtistName + " Title:" + TitleName + " Age:" + Age.ToString();
            return log;
        }


    }
}
