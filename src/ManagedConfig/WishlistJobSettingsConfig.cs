/*
 * Exposes the wishlist fulfilling settings as typed properties over the shared Config store,
 * reading and writing it on every access with no local copy, so a change made elsewhere under the
 * same key shows on the next read. The private constructor registers a default for each of the
 * twenty-one keys no later than the first read of the static Instance. Three settings are enums
 * kept as their int numbers and cast back on read; the rest are bools, ints and one string.
 * Setters pass values through with no range checks.
 */
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// How wishlists are fulfilled: sources, limits per song and artist, and when fulfilling stops. Values live in the settings
    /// store under USER.WishlistJobSettings; the defaults are registered when Instance is created.
    /// </summary>
    public class WishlistJobSettingsConfig
    {
        public static WishlistJobSettingsConfig Instance { get; } = new WishlistJobSettingsConfig();

        /// <summary>
        /// Stored by number: topHitsOnly is 0, wellKnownTracks 1, completeOfficialDiscography 2,
        /// loadEverything 3. Inserting or reordering members would change what numbers already in
        /// the store mean.
        /// </summary>
        public enum eArtistWishesSelectionType { topHitsOnly, wellKnownTracks, completeOfficialDiscography, loadEverything }
        /// <summary>
        /// Also stored by number: preferMusicWebsites 0, preferRadioAndAllowOverwrite 1, balanced
        /// 2, which is the registered default.
        /// </summary>
        public enum eWishlistCombineSourcesMethodType { preferMusicWebsites, preferRadioAndAllowOverwrite, balanced }
        /// <summary>
        /// Stored by number, filesCount 0 up to dataAmount 3. Each member has a like-named
        /// AutoStopLimit value below, but those values are separate keys and nothing here ties the
        /// chosen type to one of them.
        /// </summary>
        public enum eAutostopLimitType { filesCount, duration, endTime, dataAmount }

        /// <summary>
        /// The keys are public constants, so other code can use the store directly. Reading a
        /// constant is compiled into the caller and does not create Instance, so at that point the
        /// defaults may not be registered yet.
        /// </summary>
        public const string key_MediaFormatType = "USER.WishlistJobSettings.MediaFormatType";
        public const string key_ArtistWishesSelection = "USER.WishlistJobSettings.ArtistWishesSelection";
        public const string key_CombineSourcesMethod = "USER.WishlistJobSettings.CombineSourcesMethod";
        public const string key_MaximumNumberOfVersionsPerSong = "USER.WishlistJobSettings.MaximumNumberOfVersionsPerSong";
        public const string key_CountInExistingVersionsFromMusicCollection = "USER.WishlistJobSettings.CountInExistingVersionsFromMusicCollection";
        public const string key_IsMaximumTotalNumberOfFilesPerArtistLimited = "USER.WishlistJobSettings.IsMaximumTotalNumberOfFilesPerArtistLimited";
        public const string key_MaximumTotalNumberOfFilesPerArtist = "USER.WishlistJobSettings.MaximumTotalNumberOfFilesPerArtist";
        public const string key_MinimumStarRating = "USER.WishlistJobSettings.MinimumStarRating";
        public const string key_MaximumNumberOfWishesToFulfillInParallel = "USER.WishlistJobSettings.MaximumNumberOfWishesToFulfillInParallel";
        public const string key_EnableRecordFromRadioStations = "USER.WishlistJobSettings.EnableRecordFromRadioStations";
        public const string key_EnableRecordAudioFromMusicWebsites = "USER.WishlistJobSettings.EnableRecordAudioFromMusicWebsites";
        public const string key_RecordWebsitesAudioTracks = "USER.WishlistJobSettings.RecordWebsitesAudioTracks";
        public const string key_RecordWebsitesAudioFromVideoTracks = "USER.WishlistJobSettings.RecordWebsitesAudioFromVideoTracks";
        public const string key_StopFulfillingIfAllWishesAreFulfilled = "USER.WishlistJobSettings.StopFulfillingIfAllWishesAreFulfilled";
        public const string key_RemoveFulfilledTracksAndAlbumsFromWishlist = "USER.WishlistJobSettings.RemoveFulfilledTracksAndAlbumsFromWishlist";
        public const string key_IsAutostopWishlistFulfillingEnabled = "USER.WishlistJobSettings.IsAutostopWishlistFulfillingEnabled";
        public const string key_AutostopLimitType = "USER.WishlistJobSettings.AutostopLimitType";
        public const string key_AutoStopLimitFilesCount = "USER.WishlistJobSettings.AutoStopLimitFilesCount";
        public const string key_AutoStopLimitDurationMinutes = "USER.WishlistJobSettings.AutoStopLimitDurationMinutes";
        public const string key_AutoStopLimitEndTime = "USER.WishlistJobSettings.AutoStopLimitEndTime";
        public const string key_AutoStopLimitDataAmountMB = "USER.WishlistJobSettings.AutoStopLimitDataAmountMB";

        /// <summary>
        /// Registers every default. Enum defaults are registered as their int, so a fresh store
        /// gives ArtistWishesSelection 1 (wellKnownTracks), CombineSourcesMethod 2 (balanced) and
        /// AutostopLimitType 0 (filesCount).
        /// </summary>
        private WishlistJobSettingsConfig()
        {
            // A plain int with default 0; no enum in this class names its values.
            Config.Instance.Register(key_MediaFormatType, 0);
            Config.Instance.Register(key_ArtistWishesSelection, (int)eArtistWishesSelectionType.wellKnownTracks);
            Config.Instance.Register(key_CombineSourcesMethod, (int)eWishlistCombineSourcesMethodType.balanced);
            Config.Instance.Register(key_MaximumNumberOfVersionsPerSong, 1);
            Config.Instance.Register(key_CountInExistingVersionsFromMusicCollection, true);
            // This flag and the limit on the next line are separate keys: while the flag is false
            // the limit of 100 stays stored and its getter still returns it.
            Config.Instance.Register(key_IsMaximumTotalNumberOfFilesPerArtistLimited, false);
            Config.Instance.Register(key_MaximumTotalNumberOfFilesPerArtist, 100);
            Config.Instance.Register(key_MinimumStarRating, 0);
            // Defaults to three wishes at a time; the setter takes any int, zero or negative
            // included.
            Config.Instance.Register(key_MaximumNumberOfWishesToFulfillInParallel, 3);
            Config.Instance.Register(key_EnableRecordFromRadioStations, true);
            Config.Instance.Register(key_EnableRecordAudioFromMusicWebsites, true);
            Config.Instance.Register(key_RecordWebsitesAudioTracks, true);
            Config.Instance.Register(key_RecordWebsitesAudioFromVideoTracks, false);
            Config.Instance.Register(key_StopFulfillingIfAllWishesAreFulfilled, true);
            Config.Instance.Register(key_RemoveFulfilledTracksAndAlbumsFromWishlist, false);
            // Autostop is off by default, yet the limit type and all four limit values still get
            // defaults: 100 files, 60 minutes, an end time kept as text, and 1000.
            Config.Instance.Register(key_IsAutostopWishlistFulfillingEnabled, false);
            Config.Instance.Register(key_AutostopLimitType, (int)eAutostopLimitType.filesCount);
            Config.Instance.Register(key_AutoStopLimitFilesCount, 100);
            Config.Instance.Register(key_AutoStopLimitDurationMinutes, 60);
            Config.Instance.Register(key_AutoStopLimitEndTime, "");
            Config.Instance.Register(key_AutoStopLimitDataAmountMB, 1000);
        }

        public int MediaFormatType
        {
            get { return Config.Instance.GetInt(key_MediaFormatType); }
            set { Config.Instance.Set(key_MediaFormatType, value); }
        }

        /// <summary>
        /// The cast does not check range, so a stored number outside 0 to 3 comes back as an
        /// unnamed enum value rather than failing.
        /// </summary>
        public eArtistWishesSelectionType ArtistWishesSelection
        {
            get { return (eArtistWishesSelectionType)Config.Instance.GetInt(key_ArtistWishesSelection); }
            // Writes the member's number, the same form the constructor registered.
            set { Config.Instance.Set(key_ArtistWishesSelection, (int)value); }
        }

        public eWishlistCombineSourcesMethodType CombineSourcesMethod
        {
            get { return (eWishlistCombineSourcesMethodType)Config.Instance.GetInt(key_CombineSourcesMethod); }
            set { Config.Instance.Set(key_CombineSourcesMethod, (int)value); }
        }

        public int MaximumNumberOfVersionsPerSong
        {
            get { return Config.Instance.GetInt(key_MaximumNumberOfVersionsPerSong); }
            set { Config.Instance.Set(key_MaximumNumberOfVersionsPerSong, value); }
        }

        public bool CountInExistingVersionsFromMusicCollection
        {
            get { return Config.Instance.Is(key_CountInExistingVersionsFromMusicCollection); }
            set { Config.Instance.Set(key_CountInExistingVersionsFromMusicCollection, value); }
        }

        public bool IsMaximumTotalNumberOfFilesPerArtistLimited
        {
            get { return Config.Instance.Is(key_IsMaximumTotalNumberOfFilesPerArtistLimited); }
            set { Config.Instance.Set(key_IsMaximumTotalNumberOfFilesPerArtistLimited, value); }
        }

        public int MaximumTotalNumberOfFilesPerArtist
        {
            get { return Config.Instance.GetInt(key_MaximumTotalNumberOfFilesPerArtist); }
            set { Config.Instance.Set(key_MaximumTotalNumberOfFilesPerArtist, value); }
        }

        /// <summary>
        /// Defaults to 0; the getter returns the stored int as it is, with no range applied.
        /// </summary>
        public int MinimumStarRating
        {
            get { return Config.Instance.GetInt(key_MinimumStarRating); }
            set { Config.Instance.Set(key_MinimumStarRating, value); }
        }

        public int MaximumNumberOfWishesToFulfillInParallel
        {
            get { return Config.Instance.GetInt(key_MaximumNumberOfWishesToFulfillInParallel); }
            set { Config.Instance.Set(key_MaximumNumberOfWishesToFulfillInParallel, value); }
        }

        public bool EnableRecordFromRadioStations
        {
            get { return Config.Instance.Is(key_EnableRecordFromRadioStations); }
            set { Config.Instance.Set(key_EnableRecordFromRadioStations, value); }
        }

        public bool EnableRecordAudioFromMusicWebsites
        {
            get { return Config.Instance.Is(key_EnableRecordAudioFromMusicWebsites); }
            set { Config.Instance.Set(key_EnableRecordAudioFromMusicWebsites, value); }
        }

        /// <summary>
        /// This flag and the video one below are separate keys from
        /// EnableRecordAudioFromMusicWebsites; changing that one leaves them as they are.
        /// </summary>
        public bool RecordWebsitesAudioTracks
        {
            get { return Config.Instance.Is(key_RecordWebsitesAudioTracks); }
            set { Config.Instance.Set(key_RecordWebsitesAudioTracks, value); }
        }

        public bool RecordWebsitesAudioFromVideoTracks
        {
            get { return Config.Instance.Is(key_RecordWebsitesAudioFromVideoTracks); }
            set { Config.Instance.Set(key_RecordWebsitesAudioFromVideoTracks, value); }
        }

        public bool StopFulfillingIfAllWishesAreFulfilled
        {
            get { return Config.Instance.Is(key_StopFulfillingIfAllWishesAreFulfilled); }
            set { Config.Instance.Set(key_StopFulfillingIfAllWishesAreFulfilled, value); }
        }

        public bool RemoveFulfilledTracksAndAlbumsFromWishlist
        {
            get { return Config.Instance.Is(key_RemoveFulfilledTracksAndAlbumsFromWishlist); }
            set { Config.Instance.Set(key_RemoveFulfilledTracksAndAlbumsFromWishlist, value); }
        }

        public bool IsAutostopWishlistFulfillingEnabled
        {
            get { return Config.Instance.Is(key_IsAutostopWishlistFulfillingEnabled); }
            set { Config.Instance.Set(key_IsAutostopWishlistFulfillingEnabled, value); }
        }

        /// <summary>
        /// The same unchecked cast as ArtistWishesSelection; with the defaults it returns
        /// filesCount.
        /// </summary>
        public eAutostopLimitType AutostopLimitType
        {
            get { return (eAutostopLimitType)Config.Instance.GetInt(key_AutostopLimitType); }
            set { Config.Instance.Set(key_AutostopLimitType, (int)value); }
        }

        /// <summary>
        /// Each limit value below is read on its own, whatever AutostopLimitType holds.
        /// </summary>
        public int AutoStopLimitFilesCount
        {
            get { return Config.Instance.GetInt(key_AutoStopLimitFilesCount); }
            set { Config.Instance.Set(key_AutoStopLimitFilesCount, value); }
        }

        public int AutoStopLimitDurationMinutes
        {
            get { return Config.Instance.GetInt(key_AutoStopLimitDurationMinutes); }
            set { Config.Instance.Set(key_AutoStopLimitDurationMinutes, value); }
        }

        /// <summary>
        /// The end time is read and written as a string; this class neither parses nor checks its
        /// form.
        /// </summary>
        public string AutoStopLimitEndTime
        {
            get { return Config.Instance.GetString(key_AutoStopLimitEndTime); }
            set { Config.Instance.Set(key_AutoStopLimitEndTime, value); }
        }

        public int AutoStopLimitDataAmountMB
        {
            get { return Config.Instance.GetInt(key_AutoStopLimitDataAmountMB); }
            set { Config.Instance.Set(key_AutoStopLimitDataAmountMB, value); }
        }
    }
}
