/*
 * Holds the values the item display panel binds to for one item, most of them as properties whose
 * setters store the value through SetAndNotify under the property's own name. Headline and
 * ShowGenresIfArtistTileIsMissing pass a second name as well, and HeadLineWithTrackNumber is
 * computed from Headline and TrackNumber on every read. A few members, isValidSelection and
 * OLDSTYLE_StationCountryFlag, are plain and go through no SetAndNotify. getDisplayItem and
 * getPlayableItem both return the instance itself, so one object serves as the display data and as
 * the item to play unless a subclass overrides them.
 */
using System.Windows.Media;
using GlobalPlayer;

namespace SolneTor
{
    /// <summary>
    /// What the item display panel shows for the selected or playing item. Subclasses fill it for
    /// radio, podcast, TV, local tracks, DVD titles and files to convert.
    /// </summary>
    public class ItemDisplayData : PlayableItem
    {
        /// <summary>
        /// Left null by this class; once a subclass sets it, it replaces the inherited logging ID
        /// (see Id4Logging).
        /// </summary>
        protected string id4Logging = null;
        /// <summary>
        /// Backing field of Headline; it is protected, so a subclass that writes it directly
        /// bypasses SetAndNotify for both Headline and HeadLineWithTrackNumber.
        /// </summary>
        protected string headline = null;
        protected bool hasVideoContent = false;
        /// <summary>
        /// Backing fields of IsEditable and IsEditInDialogEnabled; both start false.
        /// </summary>
        protected bool isEditable = false;
        protected bool isEditInDialogEnabled = false;

        public override string Id4Logging
        {
            // Only null falls through to the base class's ID, because ?? checks for null and not
            // for empty text.
            get { return id4Logging ?? base.Id4Logging; }
        }

        public override string Headline
        {
            get { return headline; }
            // HeadLineWithTrackNumber is derived from Headline, so its name is passed along with
            // Headline's whenever the headline changes.
            set { SetAndNotify(ref headline, value, "Headline", "HeadLineWithTrackNumber"); }
        }

        public enum ePodcastType
        {
            PodcastTimeMachineFully,
            PodcastTimeMachineRestricted,
            RecordedEpisode,
            FreshEpisode,
            Podcast
        }

        /// <summary>
        /// Until PodcastType is set this holds the enum's default value 0, which is the first
        /// member, PodcastTimeMachineFully.
        /// </summary>
        ePodcastType _podcastType;
        public ePodcastType PodcastType
        {
            get { return _podcastType; }
            set { SetAndNotify(ref _podcastType, value, "PodcastType"); }
        }

        string _podcastFirstEpisode;
        public string PodcastFirstEpisode
        {
            get { return _podcastFirstEpisode; }
            set { SetAndNotify(ref _podcastFirstEpisode, value, "PodcastFirstEpisode"); }
        }

        string _podcastEpisodePublishDate;
        public string PodcastEpisodePublishDate
        {
            get { return _podcastEpisodePublishDate; }
            set { SetAndNotify(ref _podcastEpisodePublishDate, value, "PodcastEpisodePublishDate"); }
        }

        string _lyrics;
        public string Lyrics
        {
            get { return _lyrics; }
            set { SetAndNotify(ref _lyrics, value, "Lyrics"); }
        }

        string _playTime;
        public string PlayTime
        {
            get { return _playTime; }
            set { SetAndNotify(ref _playTime, value, "PlayTime"); }
        }

        string _genreList;
        public string GenreList
        {
            get { return _genreList; }
            set { SetAndNotify(ref _genreList, value, "GenreList"); }
        }

        /// <summary>
        /// CachedImageBase is abstract, so this holds an instance of one of its subclasses; it is
        /// null until set, as is the country flag below.
        /// </summary>
        CachedImageBase _bitmapLogo;
        public CachedImageBase BitmapLogo
        {
            get { return _bitmapLogo; }
            set { SetAndNotify(ref _bitmapLogo, value, "BitmapLogo"); }
        }

        CachedImageBase _stationCountryFlag;
        public CachedImageBase StationCountryFlag
        {
            get { return _stationCountryFlag; }
            set { SetAndNotify(ref _stationCountryFlag, value, "StationCountryFlag"); }
        }

        /// <summary>
        /// Whether the old-style row shows the station's country flag.
        /// </summary>
        public bool OLDSTYLE_StationCountryFlag { get; set; } = true;

        bool _isRadioStationOrPodcast;
        public bool IsRadioStationOrPodcast
        {
            get { return _isRadioStationOrPodcast; }
            set { SetAndNotify(ref _isRadioStationOrPodcast, value, "IsRadioStationOrPodcast"); }
        }

        bool _showGenresIfArtistTileIsMissing;
        public bool ShowGenresIfArtistTileIsMissing
        {
            get { return _showGenresIfArtistTileIsMissing; }
            // Also passes ShowPlayTime, so a change of this flag goes through SetAndNotify for
            // ShowPlayTime as well; ShowPlayTime is virtual and can be overridden by a subclass.
            set { SetAndNotify(ref _showGenresIfArtistTileIsMissing, value, "ShowGenresIfArtistTileIsMissing", "ShowPlayTime"); }
        }

        bool _showViewportControls;
        public bool ShowViewportControls
        {
            get { return _showViewportControls; }
            set { SetAndNotify(ref _showViewportControls, value, "ShowViewportControls"); }
        }

        bool _isFavored;
        public bool IsFavored
        {
            get { return _isFavored; }
            set { SetAndNotify(ref _isFavored, value, "IsFavored"); }
        }

        int _iconIndexStationType;
        public int IconIndexStationType
        {
            get { return _iconIndexStationType; }
            set { SetAndNotify(ref _iconIndexStationType, value, "IconIndexStationType"); }
        }

        /// <summary>
        /// Callback of the image cache: the downloaded picture becomes the primary picture.
        /// </summary>
        public void onPrimaryPictureDownloaded(System.Windows.Media.Imaging.BitmapImage picture)
        {
            // Goes through the virtual PrimaryPicture setter, so a subclass that overrides it also
            // receives the downloaded picture.
            PrimaryPicture = picture;
        }

        /// <summary>
        /// Backing field of PrimaryPicture; it is typed as ImageSource, so the BitmapImage from
        /// onPrimaryPictureDownloaded fits here as well as any other WPF image source.
        /// </summary>
        ImageSource primaryPicture;
        public virtual ImageSource PrimaryPicture
        {
            get { return primaryPicture; }
            set { SetAndNotify(ref primaryPicture, value, "PrimaryPicture"); }
        }

        public bool IsEditable
        {
            get { return isEditable; }
            set { SetAndNotify(ref isEditable, value, "IsEditable"); }
        }

        public bool IsEditInDialogEnabled
        {
            get { return isEditInDialogEnabled; }
            set { SetAndNotify(ref isEditInDialogEnabled, value, "IsEditInDialogEnabled"); }
        }

        bool showPlayTime = false;
        /// <summary>
        /// Virtual, so a subclass can compute it differently; the base class only stores
        /// showPlayTime, which starts false.
        /// </summary>
        public virtual bool ShowPlayTime
        {
            get { return showPlayTime; }
            set { SetAndNotify(ref showPlayTime, value, "ShowPlayTime"); }
        }

        /// <summary>
        /// The headline led by the track number when there is one.
        /// </summary>
        public virtual string HeadLineWithTrackNumber
        {
            // TrackNumber "3" with Headline "Intro" gives "3. Intro"; a null or empty TrackNumber
            // gives Headline unchanged, which may itself be null. Setting TrackNumber passes only
            // its own name to SetAndNotify, not this one.
            get { return string.IsNullOrEmpty(TrackNumber) ? Headline : TrackNumber + ". " + Headline; }
        }

        /// <summary>
        /// The list row of the tab that plays this item; the plain views mark no playing row.
        /// </summary>
        public void setAttachedTabPlayingItem(PlayableItem item)
        {
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set { SetAndNotify(ref _title, value, "Title"); }
        }

        string _artist;
        public string Artist
        {
            get { return _artist; }
            set { SetAndNotify(ref _artist, value, "Artist"); }
        }

        string _albumArtist;
        public string AlbumArtist
        {
            get { return _albumArtist; }
            set { SetAndNotify(ref _albumArtist, value, "AlbumArtist"); }
        }

        string _album;
        public string Album
        {
            get { return _album; }
            set { SetAndNotify(ref _album, value, "Album"); }
        }

        string _genre;
        public string Genre
        {
            get { return _genre; }
            set { SetAndNotify(ref _genre, value, "Genre"); }
        }

        /// <summary>
        /// Kept as a string, so HeadLineWithTrackNumber shows it exactly as given, without any
        /// number formatting.
        /// </summary>
        string _trackNumber;
        public string TrackNumber
        {
            get { return _trackNumber; }
            set { SetAndNotify(ref _trackNumber, value, "TrackNumber"); }
        }

        /// <summary>
        /// Year and Bitrate are 0 until they are set.
        /// </summary>
        int _year;
        public int Year
        {
            get { return _year; }
            set { SetAndNotify(ref _year, value, "Year"); }
        }

        int _bitrate;
        public int Bitrate
        {
            get { return _bitrate; }
            set { SetAndNotify(ref _bitrate, value, "Bitrate"); }
        }

        string _fileName;
        public string FileName
        {
            get { return _fileName; }
            set { SetAndNotify(ref _fileName, value, "FileName"); }
        }

        string _mediaType;
        public string MediaType
        {
            get { return _mediaType; }
            set { SetAndNotify(ref _mediaType, value, "MediaType"); }
        }

        string _countryCode;
        public string CountryCode
        {
            get { return _countryCode; }
            set { SetAndNotify(ref _countryCode, value, "CountryCode"); }
        }

        string _sourceURL;
        public string SourceURL
        {
            get { return _sourceURL; }
            set { SetAndNotify(ref _sourceURL, value, "SourceURL"); }
        }

        string _primaryPicturePath;
        public string PrimaryPicturePath
        {
            get { return _primaryPicturePath; }
            set { SetAndNotify(ref _primaryPicturePath, value, "PrimaryPicturePath"); }
        }

        bool _displayAsFile;
        public bool DisplayAsFile
        {
            get { return _displayAsFile; }
            set { SetAndNotify(ref _displayAsFile, value, "DisplayAsFile"); }
        }

        bool _isMultiSelection;
        public bool IsMultiSelection
        {
            get { return _isMultiSelection; }
            set { SetAndNotify(ref _isMultiSelection, value, "IsMultiSelection"); }
        }

        bool _isBroadcastItem;
        public bool IsBroadcastItem
        {
            get { return _isBroadcastItem; }
            set { SetAndNotify(ref _isBroadcastItem, value, "IsBroadcastItem"); }
        }

        bool _isGreenArrowVisible;
        public bool IsGreenArrowVisible
        {
            get { return _isGreenArrowVisible; }
            set { SetAndNotify(ref _isGreenArrowVisible, value, "IsGreenArrowVisible"); }
        }

        bool _isYellowArrowVisible;
        public bool IsYellowArrowVisible
        {
            get { return _isYellowArrowVisible; }
            set { SetAndNotify(ref _isYellowArrowVisible, value, "IsYellowArrowVisible"); }
        }

        /// <summary>
        /// Starts true, and only this class and its subclasses can change it; the setter assigns
        /// the field directly, with no SetAndNotify.
        /// </summary>
        bool _isValidSelection = true;
        public bool isValidSelection
        {
            get { return _isValidSelection; }
            protected set { _isValidSelection = value; }
        }

        /// <summary>
        /// This item as shown in the item display.
        /// </summary>
        public override ItemDisplayData getDisplayItem()
        {
            // Returns the instance itself, so the panel binds to these very properties; a subclass
            // can override this to show other data.
            return this;
        }

        /// <summary>
        /// The item the player plays for this display item.
        /// </summary>
        public virtual PlayableItem getPlayableItem()
        {
            // Returns this by default, so the item displayed is also the item played; a subclass
            // overrides it where the two differ.
            return this;
        }
    }
}
