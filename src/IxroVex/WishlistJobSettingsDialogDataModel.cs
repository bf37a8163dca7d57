/*
 * Holds the editable settings of a wishlist fulfillment job as bindable properties for a settings
 * dialog. It loads them from and saves them to the ManagedConfig singletons, and converts them
 * into a FulfillmentJob. Setters that change which sources are used rerun updateCombineSources and
 * updateRadioStrategy. Those two methods hide choices that no longer apply and correct the
 * selected combine method, and a change of the fill-and-improve flag in turn runs
 * updateAutostopOptions. initJobSettingsDataModel must run before saving or exporting, since it
 * creates the radio quality object both use and loads the stored values.
 * getCurrentFulfillmentJobData builds a fresh model, applies auto-music overrides when given, and
 * exports it without writing those overrides back to the config.
 */
using jData.wishlist;
using ManagedServices.API.ServiceAccess;
using BelsaTra.Portalizer;
using BelsaTra.Types;
using System;
using System.Linq;

namespace IxroVex
{
    #region ENUMS

    // ArtistWishesSelectionType, WishlistCombineSourcesMethodType and WishlistAutostopType are
    // declared once, in ArtistWishesPopupWindow.xaml.cs and WishlistSettingsData.cs.

    #endregion ENUMS

    #region WishlistJobSettingsDialogDataModel

    public class WishlistJobSettingsDialogDataModel : ManagedInterfaces.BindableObject
    {
        /// <summary>
        /// Fixed at construction. When true, versions per song are pinned to 1 on load and on
        /// reset, and the value is never written to the config on save.
        /// </summary>
        public bool IsAutoMusicJob { get; private set; }

        /// <summary>
        /// Only sets the website default and the auto-music flag; callers still need
        /// initJobSettingsDataModel to load stored settings and create RadioStationsQualityData.
        /// </summary>
        public WishlistJobSettingsDialogDataModel(bool isAutoMusicJob)
        {
            // Replaces the field initializer (true) with the language-dependent default, so a
            // model that never loads from the config still starts with that default.
            EnableRecordAudioFromMusicWebsites = getEnableRecordAudioFromMusicWebsites_DEFAULTVALUE();

            IsAutoMusicJob = isAutoMusicJob;
        }

        #region MAIN INTERFACE

        #region INIT

        /// <summary>
        /// Builds a job description from the stored settings, optionally overridden for an
        /// auto-music run. A null autoMusicData gives a plain model (IsAutoMusicJob false) exported
        /// exactly as loaded.
        /// </summary>
        public static jData.wishlist.FulfillmentJob getCurrentFulfillmentJobData(Wishlist.AutoMusicTabDataModel autoMusicData)
        {
            WishlistJobSettingsDialogDataModel dataModel = new WishlistJobSettingsDialogDataModel(autoMusicData != null);
            // Passing false hides the artist wish details and loads the stored settings, so the
            // overrides below land on top of the user's saved values.
            dataModel.initJobSettingsDataModel(false);

            if (autoMusicData != null)
            {
                // These assignments go through the property setters, so the dependent corrections
                // in updateCombineSources and updateRadioStrategy run after each change.
                dataModel.MaxVersionsPerSong = 1;

                dataModel.ArtistWishesSelection = autoMusicData.ArtistWishesSelection;
                dataModel.IsMaxTotalFilesPerArtistLimited = true;
                dataModel.MaxTotalFilesPerArtist = autoMusicData.MaxTracksPerArtist;

                // This reads the user's website flag only, not RecordFromMusicWebsites, so the
                // TormeraOne mode and the media type play no part in this choice.
                if (dataModel.EnableRecordAudioFromMusicWebsites)
                {
                    dataModel.CombineSourcesMethod = WishlistCombineSourcesMethodType.PreferMusicWebsites;
                }
                else
                {
                    dataModel.CombineSourcesMethod = WishlistCombineSourcesMethodType.PreferRadioAndAllowOverwrite;
                }

                // For example, TracksCount 20 makes the exported job carry limitType
                // "numFilesAdded" with 20 files, and keepRunningEvenIfAllWishesAreFulfilled false.
                dataModel.StopIfAllWishesAreFulfilled = true;
                dataModel.RemoveFulfilledWishes = false;

                dataModel.IsAutostopWishlistFulfillingEnabled = true;
                dataModel.CurrentAutostopMethod = WishlistAutostopType.FilesCount;
                dataModel.AutostopFilesCount = autoMusicData.TracksCount;
            }   

            // The result is built only from this temporary model; nothing here calls
            // saveToRegistry.
            return dataModel.exportAsFulfillmentJob();
        }

        /// <summary>
        /// Order matters: the quality object and IsTormeraOne must be set before loading, because
        /// the load and the setter-triggered updates read both.
        /// </summary>
        public void initJobSettingsDataModel(bool isOpenedFromOptions)
        {
            IsOpenedFromOptions = isOpenedFromOptions;
            ShowArtistWishesDetails = isOpenedFromOptions;

            // Created here because loadFromOrSaveToRegistry calls loadFromRegistry/saveToRegistry
            // on it, and the export reads it whenever radio is used.
            RadioStationsQualityData = new WishesStationsQualityInfos();

            // IsTormeraOne decides RecordFromMusicWebsites, which the setters' update methods read
            // during the load below.
            if (TormeraInfo.Instance.WishesJobSettings_TormeraOneMode)
            {
                IsTormeraOne = true;
            }
            else
            { // make sure it is misic mode
                WishJobMediaType = MediaTypes.Audio;

                IsTormeraOne = false;
            }

            // When designMode is set, the config is not touched and the field defaults stay in
            // place.
            if (!designMode)
            {
                loadFromOrSaveToRegistry(true);
            }

            // Called explicitly because setters only run these updates when a value actually
            // changes; loaded values equal to the defaults would otherwise leave the visibility
            // flags uncomputed.
            updateCombineSources();
            updateRadioStrategy();
        }

        protected bool designMode = false;

        public bool IsSimpleSettingsMode
        {
            get { return isSimpleSettingsMode; }
            set
            {
                SetAndNotify(ref isSimpleSettingsMode, value, nameof(IsSimpleSettingsMode));
            }
        }

        private bool isSimpleSettingsMode = false;

        /// <summary>
        /// Returns true when resetToDefault(false) would change at least one value. The listed
        /// checks are exactly the fields that call sets, and StopIfAllWishesAreFulfilled is tested
        /// separately because its default is false.
        /// </summary>
        public bool checkIfSimpleSettingsModeAffectsValues()
        {
            return
                !(
                    EnableRecordAudioFromRadioStations
                    && EnableRecordAudioFromMusicWebsites == getEnableRecordAudioFromMusicWebsites_DEFAULTVALUE()
                    && RecordMusicWebsites_AudioTracks
                    && RecordMusicWebsites_AudioFromVideoTracks
                    && DownloadOncePerPlugin
                    && CombineSourcesMethod == WishlistCombineSourcesMethodType.PreferMusicWebsites
                    && !RemoveFulfilledWishes
                    && MaxWishesToFulfillInParallel == maxWishesToFulfillInParallel_DEFAULTVALUE
                    && !IsAutostopWishlistFulfillingEnabled
                )
                || StopIfAllWishesAreFulfilled;
        }

        /// <summary>
        /// Resets the source, combine, parallel and autostop options. Format, versions and artist
        /// settings are reset only when resetFormatAndVersionsPage is true. Nothing is saved here;
        /// call saveToRegistry to persist.
        /// </summary>
        public void resetToDefault(bool resetFormatAndVersionsPage)
        {
            if (resetFormatAndVersionsPage)
            {
                WishJobMediaType = MediaTypes.Audio;

                // Auto-music jobs always use 1 version; other jobs reset to 3.
                MaxVersionsPerSong = IsAutoMusicJob ? 1 : 3;
                CountInExistingVersionsFromMusicCollection = true;
                DontLoadNewVersionsOfReviewedTracks = true;

                ArtistWishesSelection = ArtistWishesSelectionType.CompleteOfficialDiscography;
                IsMaxTotalFilesPerArtistLimited = true;
                MaxTotalFilesPerArtist = 50;
            }

            EnableRecordAudioFromRadioStations = true;

            EnableRecordAudioFromMusicWebsites = getEnableRecordAudioFromMusicWebsites_DEFAULTVALUE();
            RecordMusicWebsites_AudioTracks = true;
            RecordMusicWebsites_AudioFromVideoTracks = true;

            DownloadOncePerPlugin = true;

            CombineSourcesMethod = WishlistCombineSourcesMethodType.PreferMusicWebsites;

            RemoveFulfilledWishes = false;
            MaxWishesToFulfillInParallel = maxWishesToFulfillInParallel_DEFAULTVALUE;

            IsAutostopWishlistFulfillingEnabled = false;
            StopIfAllWishesAreFulfilled = false;
        }

        /// <summary>
        /// One method covers both directions so that load and save walk the same fields in the same
        /// order, in three paired blocks. During a load each setter may trigger updates that see a
        /// half-loaded state; the explicit update calls in initJobSettingsDataModel and the final
        /// updateAutostopOptions recompute from the complete state.
        /// </summary>
        private void loadFromOrSaveToRegistry(bool load)
        {
            if (load)
            {
                WishJobMediaType = EnumUtil<MediaTypes>.SafeCast(ManagedConfig.WishlistJobSettingsConfig.Instance.MediaFormatType, MediaTypes.Audio);

                // The stored count is ignored for auto-music jobs, matching the skipped write on
                // save.
                MaxVersionsPerSong = IsAutoMusicJob ? 1 : ManagedConfig.WishlistJobSettingsConfig.Instance.MaximumNumberOfVersionsPerSong;
                CountInExistingVersionsFromMusicCollection = ManagedConfig.WishlistJobSettingsConfig.Instance.CountInExistingVersionsFromMusicCollection;
                DontLoadNewVersionsOfReviewedTracks = ManagedConfig.PostProcessingConfig.Instance.FilterTheNewCopiesOfReviewed;

                // A stored value that matches none of the four cases leaves ArtistWishesSelection
                // at its current value.
                switch (ManagedConfig.WishlistJobSettingsConfig.Instance.ArtistWishesSelection)
                {
                    case ManagedConfig.WishlistJobSettingsConfig.eArtistWishesSelectionType.topHitsOnly:
                        ArtistWishesSelection = ArtistWishesSelectionType.TopHitsOnly;
                        break;
                    case ManagedConfig.WishlistJobSettingsConfig.eArtistWishesSelectionType.wellKnownTracks:
                        ArtistWishesSelection = ArtistWishesSelectionType.WellKnownTracks;
                        break;
                    case ManagedConfig.WishlistJobSettingsConfig.eArtistWishesSelectionType.completeOfficialDiscography:
                        ArtistWishesSelection = ArtistWishesSelectionType.CompleteOfficialDiscography;
                        break;
                    case ManagedConfig.WishlistJobSettingsConfig.eArtistWishesSelectionType.loadEverything:
                        ArtistWishesSelection = ArtistWishesSelectionType.LoadEverything;
                        break;
                }

                IsMaxTotalFilesPerArtistLimited = ManagedConfig.WishlistJobSettingsConfig.Instance.IsMaximumTotalNumberOfFilesPerArtistLimited;
                MaxTotalFilesPerArtist = ManagedConfig.WishlistJobSettingsConfig.Instance.MaximumTotalNumberOfFilesPerArtist;
            }
            else
            {
                ManagedConfig.WishlistJobSettingsConfig.Instance.MediaFormatType = (int)WishJobMediaType;

                // Keeps the user's stored version count untouched when an auto-music job forced it
                // to 1.
                if (!IsAutoMusicJob)
                {
                    ManagedConfig.WishlistJobSettingsConfig.Instance.MaximumNumberOfVersionsPerSong = MaxVersionsPerSong;
                }

                ManagedConfig.WishlistJobSettingsConfig.Instance.CountInExistingVersionsFromMusicCollection = CountInExistingVersionsFromMusicCollection;
                ManagedConfig.PostProcessingConfig.Instance.FilterTheNewCopiesOfReviewed = DontLoadNewVersionsOfReviewedTracks;

                switch (ArtistWishesSelection)
                {
                    case ArtistWishesSelectionType.TopHitsOnly:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.ArtistWishesSelection = ManagedConfig.WishlistJobSettingsConfig.eArtistWishesSelectionType.topHitsOnly;
                        break;
                    case ArtistWishesSelectionType.WellKnownTracks:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.ArtistWishesSelection = ManagedConfig.WishlistJobSettingsConfig.eArtistWishesSelectionType.wellKnownTracks;
                        break;
                    case ArtistWishesSelectionType.CompleteOfficialDiscography:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.ArtistWishesSelection = ManagedConfig.WishlistJobSettingsConfig.eArtistWishesSelectionType.completeOfficialDiscography;
                        break;
                    case ArtistWishesSelectionType.LoadEverything:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.ArtistWishesSelection = ManagedConfig.WishlistJobSettingsConfig.eArtistWishesSelectionType.loadEverything;
                        break;
                }

                ManagedConfig.WishlistJobSettingsConfig.Instance.IsMaximumTotalNumberOfFilesPerArtistLimited = IsMaxTotalFilesPerArtistLimited;
                ManagedConfig.WishlistJobSettingsConfig.Instance.MaximumTotalNumberOfFilesPerArtist = MaxTotalFilesPerArtist;
            }

            if (load)
            {
                EnableRecordAudioFromRadioStations = ManagedConfig.WishlistJobSettingsConfig.Instance.EnableRecordFromRadioStations;
                // The quality object reads and writes its own settings, so it must not be null
                // here.
                RadioStationsQualityData.loadFromRegistry();

                EnableRecordAudioFromMusicWebsites = ManagedConfig.WishlistJobSettingsConfig.Instance.EnableRecordAudioFromMusicWebsites;
                RecordMusicWebsites_AudioTracks = ManagedConfig.WishlistJobSettingsConfig.Instance.RecordWebsitesAudioTracks;
                RecordMusicWebsites_AudioFromVideoTracks = ManagedConfig.WishlistJobSettingsConfig.Instance.RecordWebsitesAudioFromVideoTracks;
                MinimumStarRating = ManagedConfig.WishlistJobSettingsConfig.Instance.MinimumStarRating;

                DownloadOncePerPlugin = ManagedConfig.PostProcessingConfig.Instance.DownloadOneResultPerPlugin;

                // Unknown stored values leave CombineSourcesMethod unchanged; the setter then
                // reruns updateRadioStrategy if it changed.
                switch (ManagedConfig.WishlistJobSettingsConfig.Instance.CombineSourcesMethod)
                {
                    case ManagedConfig.WishlistJobSettingsConfig.eWishlistCombineSourcesMethodType.preferMusicWebsites:
                        CombineSourcesMethod = WishlistCombineSourcesMethodType.PreferMusicWebsites;
                        break;
                    case ManagedConfig.WishlistJobSettingsConfig.eWishlistCombineSourcesMethodType.preferRadioAndAllowOverwrite:
                        CombineSourcesMethod = WishlistCombineSourcesMethodType.PreferRadioAndAllowOverwrite;
                        break;
                    case ManagedConfig.WishlistJobSettingsConfig.eWishlistCombineSourcesMethodType.balanced:
                        CombineSourcesMethod = WishlistCombineSourcesMethodType.Balanced;
                        break;
                }
            }
            else
            {
                ManagedConfig.WishlistJobSettingsConfig.Instance.EnableRecordFromRadioStations = EnableRecordAudioFromRadioStations;
                RadioStationsQualityData.saveToRegistry();

                ManagedConfig.WishlistJobSettingsConfig.Instance.EnableRecordAudioFromMusicWebsites = EnableRecordAudioFromMusicWebsites;
                ManagedConfig.WishlistJobSettingsConfig.Instance.RecordWebsitesAudioTracks = RecordMusicWebsites_AudioTracks;
                ManagedConfig.WishlistJobSettingsConfig.Instance.RecordWebsitesAudioFromVideoTracks = RecordMusicWebsites_AudioFromVideoTracks;
                ManagedConfig.WishlistJobSettingsConfig.Instance.MinimumStarRating = MinimumStarRating;

                ManagedConfig.PostProcessingConfig.Instance.DownloadOneResultPerPlugin = DownloadOncePerPlugin;

                switch (CombineSourcesMethod)
                {
                    case WishlistCombineSourcesMethodType.PreferMusicWebsites:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.CombineSourcesMethod = ManagedConfig.WishlistJobSettingsConfig.eWishlistCombineSourcesMethodType.preferMusicWebsites;
                        break;
                    case WishlistCombineSourcesMethodType.PreferRadioAndAllowOverwrite:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.CombineSourcesMethod = ManagedConfig.WishlistJobSettingsConfig.eWishlistCombineSourcesMethodType.preferRadioAndAllowOverwrite;
                        break;
                    case WishlistCombineSourcesMethodType.Balanced:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.CombineSourcesMethod = ManagedConfig.WishlistJobSettingsConfig.eWishlistCombineSourcesMethodType.balanced;
                        break;
                }
            }

            if (load)
            {
                StopIfAllWishesAreFulfilled = ManagedConfig.WishlistJobSettingsConfig.Instance.StopFulfillingIfAllWishesAreFulfilled;
                RemoveFulfilledWishes = ManagedConfig.WishlistJobSettingsConfig.Instance.RemoveFulfilledTracksAndAlbumsFromWishlist;
                MaxWishesToFulfillInParallel = ManagedConfig.WishlistJobSettingsConfig.Instance.MaximumNumberOfWishesToFulfillInParallel;
                IsAutostopWishlistFulfillingEnabled = ManagedConfig.WishlistJobSettingsConfig.Instance.IsAutostopWishlistFulfillingEnabled;
                // As with the other mappings, an unmatched stored value keeps the current autostop
                // method.
                switch (ManagedConfig.WishlistJobSettingsConfig.Instance.AutostopLimitType)
                {
                    case ManagedConfig.WishlistJobSettingsConfig.eAutostopLimitType.filesCount:
                        CurrentAutostopMethod = WishlistAutostopType.FilesCount;
                        break;
                    case ManagedConfig.WishlistJobSettingsConfig.eAutostopLimitType.duration:
                        CurrentAutostopMethod = WishlistAutostopType.Duration;
                        break;
                    case ManagedConfig.WishlistJobSettingsConfig.eAutostopLimitType.endTime:
                        CurrentAutostopMethod = WishlistAutostopType.EndTime;
                        break;
                    case ManagedConfig.WishlistJobSettingsConfig.eAutostopLimitType.dataAmount:
                        CurrentAutostopMethod = WishlistAutostopType.DataAmount;
                        break;
                }

                AutostopFilesCount = ManagedConfig.WishlistJobSettingsConfig.Instance.AutoStopLimitFilesCount;
                AutostopDurationMinutes = ManagedConfig.WishlistJobSettingsConfig.Instance.AutoStopLimitDurationMinutes;
                // Stored as text. When it does not parse, the end time falls back to one hour from
                // now. Both this parse and the ToString on save use the current culture.
                AutostopEndTime = DateTime.TryParse(ManagedConfig.WishlistJobSettingsConfig.Instance.AutoStopLimitEndTime, out DateTime storedEndTime) ? storedEndTime : DateTime.Now + TimeSpan.FromHours(1);
                AutostopDataAmountMB = ManagedConfig.WishlistJobSettingsConfig.Instance.AutoStopLimitDataAmountMB;
            }
            else
            {
                ManagedConfig.WishlistJobSettingsConfig.Instance.StopFulfillingIfAllWishesAreFulfilled = StopIfAllWishesAreFulfilled;
                ManagedConfig.WishlistJobSettingsConfig.Instance.RemoveFulfilledTracksAndAlbumsFromWishlist = RemoveFulfilledWishes;
                ManagedConfig.WishlistJobSettingsConfig.Instance.MaximumNumberOfWishesToFulfillInParallel = MaxWishesToFulfillInParallel;
                ManagedConfig.WishlistJobSettingsConfig.Instance.IsAutostopWishlistFulfillingEnabled = IsAutostopWishlistFulfillingEnabled;
                switch (CurrentAutostopMethod)
                {
                    case WishlistAutostopType.FilesCount:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.AutostopLimitType = ManagedConfig.WishlistJobSettingsConfig.eAutostopLimitType.filesCount;
                        break;
                    case WishlistAutostopType.Duration:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.AutostopLimitType = ManagedConfig.WishlistJobSettingsConfig.eAutostopLimitType.duration;
                        break;
                    case WishlistAutostopType.EndTime:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.AutostopLimitType = ManagedConfig.WishlistJobSettingsConfig.eAutostopLimitType.endTime;
                        break;
                    case WishlistAutostopType.DataAmount:
                        ManagedConfig.WishlistJobSettingsConfig.Instance.AutostopLimitType = ManagedConfig.WishlistJobSettingsConfig.eAutostopLimitType.dataAmount;
                        break;
                }

                ManagedConfig.WishlistJobSettingsConfig.Instance.AutoStopLimitFilesCount = AutostopFilesCount;
                ManagedConfig.WishlistJobSettingsConfig.Instance.AutoStopLimitDurationMinutes = AutostopDurationMinutes;
                // Written in the current culture's default DateTime format, which the TryParse on
                // load reads back.
                ManagedConfig.WishlistJobSettingsConfig.Instance.AutoStopLimitEndTime = AutostopEndTime.ToString();
                ManagedConfig.WishlistJobSettingsConfig.Instance.AutoStopLimitDataAmountMB = AutostopDataAmountMB;
            }

            if (load)
            {
                // Run last on load so that an autostop method loaded from the config is checked
                // against the final fill-and-improve flag.
                updateAutostopOptions();
            }
        }

        /// <summary>
        /// Requires a prior initJobSettingsDataModel call, since saving calls saveToRegistry on
        /// RadioStationsQualityData.
        /// </summary>
        public void saveToRegistry()
        {
            loadFromOrSaveToRegistry(false);
        }

        #endregion INIT

        #region MEDIA FORMAT

        /// <summary>
        /// Set only by initJobSettingsDataModel from the global TormeraInfo mode; it gates every
        /// use of music websites.
        /// </summary>
        public bool IsTormeraOne { get; protected set; }

        #endregion MEDIA FORMAT

        #region UI HANDLING

        public bool IsOpenedFromOptions { get; private set; }
        #endregion UI HANDLING

        #region DATA HANDLING

        #region INIT

        /// <summary>
        /// Radio is used only for audio jobs. Video or karaoke turns it off even when
        /// EnableRecordAudioFromRadioStations is true.
        /// </summary>
        public bool recordFromRadioStations()
        {
            return IsMediaType_AudioOnly && EnableRecordAudioFromRadioStations;
        }

        /// <summary>
        /// Websites are used only in TormeraOne mode. For video or karaoke they are always used
        /// there, since radio cannot supply those media types.
        /// </summary>
        public bool RecordFromMusicWebsites { get { return IsTormeraOne && (!IsMediaType_AudioOnly || EnableRecordAudioFromMusicWebsites); } }

        #endregion INIT

        #region MEDIA FORMAT

        /// <summary>
        /// A change of media type flips whether radio can be used, so it reruns both source updates
        /// and refreshes every property derived from the type, including both search counts.
        /// </summary>
        public MediaTypes WishJobMediaType { get { return mediaType; } set { if (SetAndNotify(ref mediaType, value, nameof(WishJobMediaType), nameof(IsMediaType_AudioOnly))) { updateCombineSources(); updateRadioStrategy(); Notify(nameof(IsAudioFilesChecked)); Notify(nameof(IsMusicVideosChecked)); Notify(nameof(IsKaraokeChecked)); Notify(nameof(StationsCount)); Notify(nameof(WebsitesCount)); Notify(nameof(RecordFromMusicWebsites)); } } }
        private MediaTypes mediaType = MediaTypes.Audio;

        public bool IsMediaType_AudioOnly { get { return WishJobMediaType == MediaTypes.Audio; } }

        /// <summary>
        /// Radio-button style: only a true value acts; setting false is ignored, so the type
        /// changes only when another option is chosen.
        /// </summary>
        public bool IsAudioFilesChecked { get { return (WishJobMediaType == MediaTypes.Audio); } set { if (value) WishJobMediaType = MediaTypes.Audio; } }

        /// <summary>
        /// Switches to video only when the legal warning dialog returns true; declining leaves the
        /// current type and the bound checkbox state unchanged.
        /// </summary>
        public bool IsMusicVideosChecked { get { return (WishJobMediaType == MediaTypes.Video); } set { if (value && WishJobMediaType != MediaTypes.Video && UserConfirmationDialogsManager.showLegalWarning4MusicWishes()) { WishJobMediaType = MediaTypes.Video; } } }

        public bool IsKaraokeChecked { get { return (WishJobMediaType == MediaTypes.Karaoke); } set { if (value && WishJobMediaType != MediaTypes.Karaoke && UserConfirmationDialogsManager.showLegalWarning4MusicWishes()) { WishJobMediaType = MediaTypes.Karaoke; } } }

        #endregion MEDIA FORMAT

        #region VERSIONS

        /// <summary>
        /// UNLIMITED_VERSIONS_PER_SONG (-1) marks no limit; the export writes "unlimited" for it.
        /// </summary>
        public bool IsMaxNumberOfVersionsPerSongLimited { get { return MaxVersionsPerSong != UNLIMITED_VERSIONS_PER_SONG; } }

        /// <summary>
        /// A value of 1 hides the Balanced combine method, so a change reruns the source updates.
        /// </summary>
        public int MaxVersionsPerSong { get { return maxVersionsPerSong; } set { if (SetAndNotify(ref maxVersionsPerSong, value, nameof(MaxVersionsPerSong), nameof(IsMaxNumberOfVersionsPerSongLimited))) { updateCombineSources(); updateRadioStrategy(); } } }
        public const int UNLIMITED_VERSIONS_PER_SONG = -1;
        private int maxVersionsPerSong = 3;

        /// <summary>
        /// Decides both the prefer-radio option's visibility and whether the radio strategy
        /// applies; the export maps it to "collectionCounts" or "fulfillmentSession".
        /// </summary>
        public bool CountInExistingVersionsFromMusicCollection { get { return countInExistingVersionsFromMusicCollection; } set { if (SetAndNotify(ref countInExistingVersionsFromMusicCollection, value, nameof(CountInExistingVersionsFromMusicCollection))) { updateCombineSources(); updateRadioStrategy(); } } }
        private bool countInExistingVersionsFromMusicCollection = true;

        public bool DontLoadNewVersionsOfReviewedTracks { get { return dontLoadNewVersionsOfReviewedTracks; } set { SetAndNotify(ref dontLoadNewVersionsOfReviewedTracks, value, nameof(DontLoadNewVersionsOfReviewedTracks)); } }
        private bool dontLoadNewVersionsOfReviewedTracks = true;

        #endregion VERSIONS

        #region ARTIST WISHES

        /// <summary>
        /// Overwritten by initJobSettingsDataModel with isOpenedFromOptions, so the true
        /// initializer only matters before init.
        /// </summary>
        public bool ShowArtistWishesDetails { get { return showArtistWishesDetails; } set { SetAndNotify(ref showArtistWishesDetails, value, nameof(ShowArtistWishesDetails)); } }
        private bool showArtistWishesDetails = true;

        public ArtistWishesSelectionType ArtistWishesSelection { get { return artistWishesSelection; } set { SetAndNotify(ref artistWishesSelection, value, nameof(ArtistWishesSelection)); } }
        private ArtistWishesSelectionType artistWishesSelection = ArtistWishesSelectionType.CompleteOfficialDiscography;

        public bool IsMaxTotalFilesPerArtistLimited { get { return isMaxTotalFilesPerArtistLimited; } set { SetAndNotify(ref isMaxTotalFilesPerArtistLimited, value, nameof(IsMaxTotalFilesPerArtistLimited)); }  }

        private bool isMaxTotalFilesPerArtistLimited = true;

        public int MaxTotalFilesPerArtist { get { return maxTotalFilesPerArtist; } set { SetAndNotify(ref maxTotalFilesPerArtist, value, nameof(MaxTotalFilesPerArtist)); }  }

        private int maxTotalFilesPerArtist = 50; // try to avoid your hard drive to get full by accident, so start small

        #endregion ARTIST WISHES

        #region EXTENDED SEARCH LIMITS

        /// <summary>
        /// Reads 0 whenever radio is not used, while the setter still stores the value, so it
        /// reappears when radio is enabled again.
        /// </summary>
        public int StationsCount { get { return recordFromRadioStations() ? stationsCount : 0; } set { SetAndNotify(ref stationsCount, value, nameof(StationsCount)); } }
        private int stationsCount = 45856;

        /// <summary>
        /// Same pattern as StationsCount: 0 unless RecordFromMusicWebsites holds, with the stored
        /// count kept.
        /// </summary>
        public int WebsitesCount { get { return RecordFromMusicWebsites ? websitesCount : 0; } set { SetAndNotify(ref websitesCount, value, nameof(WebsitesCount)); } }
        private int websitesCount = 6;

        #endregion EXTENDED SEARCH LIMITS

        #region OPTIONS

        #region RADIO STATIONS

        /// <summary>
        /// Notifies StationsCount too, since that getter depends on this flag.
        /// </summary>
        public bool EnableRecordAudioFromRadioStations { get { return enableRecordAudioFromRadioStations; } set { if (SetAndNotify(ref enableRecordAudioFromRadioStations, value, nameof(EnableRecordAudioFromRadioStations), nameof(StationsCount))) { updateCombineSources(); updateRadioStrategy(); } } }
        private bool enableRecordAudioFromRadioStations = true;
        private const bool enableRecordAudioFromRadioStations_DEFAULTVALUE = true;

        public WishesStationsQualityInfos RadioStationsQualityData { get; set; }

        #endregion RADIO STATIONS

        #region MUSIC WEBSITES

        /// <summary>
        /// Shared by the constructor, resetToDefault and the simple-mode check, so all three agree
        /// on the language-based default.
        /// </summary>
        private bool getEnableRecordAudioFromMusicWebsites_DEFAULTVALUE()
        {
            return BelsaTra.Utils.LanguageSupport.IsCurrentLanguageEnglish ? false : true; // default is on for other languages than english. this tries to avoid the risk that the user does not realize that he has to turn on the music websites to search on them
        }

        /// <summary>
        /// A change notifies the derived website properties and reruns the source updates, because
        /// websites joining or leaving changes which combine options apply.
        /// </summary>
        public bool EnableRecordAudioFromMusicWebsites { get { return enableRecordAudioFromMusicWebsites; } set { if (SetAndNotify(ref enableRecordAudioFromMusicWebsites, value, nameof(RecordFromMusicWebsites), nameof(IsRecordAudioFromMusicWebsitesChecked), nameof(WebsitesCount))) { updateCombineSources(); updateRadioStrategy(); } } }
        private bool enableRecordAudioFromMusicWebsites = true;

        /// <summary>
        /// Checkbox wrapper: turning the websites on from off needs the legal warning to return
        /// true, while turning them off never asks.
        /// </summary>
        public bool IsRecordAudioFromMusicWebsitesChecked { get { return EnableRecordAudioFromMusicWebsites; } set { if (value && !EnableRecordAudioFromMusicWebsites && !UserConfirmationDialogsManager.showLegalWarning4MusicWishes()) { return; } EnableRecordAudioFromMusicWebsites = value; } }

        /// <summary>
        /// This setter and the next keep at least one website track kind enabled: clearing one
        /// forces the other to true. For example, clearing audio tracks while audio-from-video is
        /// false sets audio-from-video to true.
        /// </summary>
        public bool RecordMusicWebsites_AudioTracks { get { return recordMusicWebsites_AudioTracks; } set { if (SetAndNotify(ref recordMusicWebsites_AudioTracks, value, nameof(RecordMusicWebsites_AudioTracks))) { if (!value) { RecordMusicWebsites_AudioFromVideoTracks = true; } } } }
        private bool recordMusicWebsites_AudioTracks = true;
        private const bool recordMusicWebsites_AudioTracks_DEFAULTVALUE = true;

        public bool RecordMusicWebsites_AudioFromVideoTracks { get { return recordMusicWebsites_AudioFromVideoTracks; } set { if (SetAndNotify(ref recordMusicWebsites_AudioFromVideoTracks, value, nameof(RecordMusicWebsites_AudioFromVideoTracks))) { if (!value) { RecordMusicWebsites_AudioTracks = true; } } } }
        private bool recordMusicWebsites_AudioFromVideoTracks = true;
        private const bool recordMusicWebsites_AudioFromVideoTracks_DEFAULTVALUE = true;

        /// <summary>
        /// Besides being exported as is, the rating sets resultQuality in the export.
        /// </summary>
        public int MinimumStarRating { get { return minimumStarRating; } set { SetAndNotify(ref minimumStarRating, value, nameof(MinimumStarRating)); } }

        private int minimumStarRating = 1;

        #endregion MUSIC WEBSITES

        #region BACKSERVICE OPTIONS

        public bool DownloadOncePerPlugin { get { return downloadOncePerPlugin; } set { SetAndNotify(ref downloadOncePerPlugin, value, nameof(DownloadOncePerPlugin)); } }

        private bool downloadOncePerPlugin = true;
        private const bool downloadOncePerPlugin_DEFAULTVALUE = true;

        #endregion BACKSERVICE OPTIONS

        #region COMBINE SOURCES

        public bool IsCombineSourcesGroupVisible { get { return isCombineSourcesGroupVisible; } set { SetAndNotify(ref isCombineSourcesGroupVisible, value, nameof(IsCombineSourcesGroupVisible)); } }

        private bool isCombineSourcesGroupVisible = true;

        public bool IsPreferRadioStationsMethodVisible { get { return isPreferRadioStationsMethodVisible; } set { SetAndNotify(ref isPreferRadioStationsMethodVisible, value, nameof(IsPreferRadioStationsMethodVisible)); } }

        private bool isPreferRadioStationsMethodVisible = true;

        public bool IsBalancedMethodVisible { get { return isBalancedMethodVisible; } set { SetAndNotify(ref isBalancedMethodVisible, value, nameof(IsBalancedMethodVisible)); } }

        private bool isBalancedMethodVisible = true;

        /// <summary>
        /// Reruns only updateRadioStrategy. updateCombineSources itself assigns this property, so
        /// calling it back from here would loop.
        /// </summary>
        public WishlistCombineSourcesMethodType CombineSourcesMethod { get { return combineSourcesMethod; } set { if (SetAndNotify(ref combineSourcesMethod, value, nameof(CombineSourcesMethod))) { updateRadioStrategy(); } } }

        private WishlistCombineSourcesMethodType combineSourcesMethod = WishlistCombineSourcesMethodType.PreferMusicWebsites;
        private const WishlistCombineSourcesMethodType combineSourcesMethod_DEFAULTVALUE = WishlistCombineSourcesMethodType.PreferMusicWebsites;

        public bool IsRecordRadioLimitStrategyVisible { get { return isRecordRadioLimitStrategyVisible; } set { SetAndNotify(ref isRecordRadioLimitStrategyVisible, value, nameof(IsRecordRadioLimitStrategyVisible)); } }

        private bool isRecordRadioLimitStrategyVisible = false;

        /// <summary>
        /// A change reruns updateAutostopOptions, because fill-and-improve rules out file-count and
        /// data-amount limits.
        /// </summary>
        public bool RecordRadioStrategyIsFillAndImprove { get { return recordRadioStrategyIsFillAndImprove; } set { if (SetAndNotify(ref recordRadioStrategyIsFillAndImprove, value, nameof(RecordRadioStrategyIsFillAndImprove))) { updateAutostopOptions();  } } }

        private bool recordRadioStrategyIsFillAndImprove = false;

        #endregion COMBINE SOURCES

        #region PARALLEL PROCESSING

        public bool RemoveFulfilledWishes { get { return removeFulfilledWishes; } set { SetAndNotify(ref removeFulfilledWishes, value, nameof(RemoveFulfilledWishes)); } }

        private bool removeFulfilledWishes = false;
        private const bool removeFulfilledWishes_DEFAULTVALUE = false;

        /// <summary>
        /// Exported as maxObtainingsInParallel; the default of 10 also feeds resetToDefault and the
        /// simple-mode check.
        /// </summary>
        public int MaxWishesToFulfillInParallel { get { return maxWishesToFulfillInParallel; } set { SetAndNotify(ref maxWishesToFulfillInParallel, value, nameof(MaxWishesToFulfillInParallel)); } }

        private int maxWishesToFulfillInParallel = maxWishesToFulfillInParallel_DEFAULTVALUE;
        private const int maxWishesToFulfillInParallel_DEFAULTVALUE = 10;

        /// <summary>
        /// Exported inverted, as keepRunningEvenIfAllWishesAreFulfilled.
        /// </summary>
        public bool StopIfAllWishesAreFulfilled { get { return stopIfAllWishesAreFulfilled; } set { SetAndNotify(ref stopIfAllWishesAreFulfilled, value, nameof(StopIfAllWishesAreFulfilled)); } }

        private bool stopIfAllWishesAreFulfilled = false;
        private const bool stopIfAllWishesAreFulfilled_DEFAULTVALUE = false;

        #endregion PARALLEL PROCESSING

        #region AUTOSTOP

        public bool IsAutostopWishlistFulfillingEnabled { get { return autostopWishlistFulfilling; } set { SetAndNotify(ref autostopWishlistFulfilling, value, nameof(IsAutostopWishlistFulfillingEnabled)); } }

        private bool autostopWishlistFulfilling = false;
        private const bool isAutostopWishlistFulfillingEnabled_DEFAULTVALUE = false;

        /// <summary>
        /// Notifies the four IsAutostop_ flags, which are derived from this value and have no
        /// setters.
        /// </summary>
        public WishlistAutostopType CurrentAutostopMethod { get { return currentAutostopMethod; } set { if (SetAndNotify(ref currentAutostopMethod, value, nameof(CurrentAutostopMethod))) { Notify(nameof(IsAutostop_FilesCount)); Notify(nameof(IsAutostop_Duration)); Notify(nameof(IsAutostop_EndTime)); Notify(nameof(IsAutostop_DataAmount)); } } }

        private WishlistAutostopType currentAutostopMethod = WishlistAutostopType.FilesCount;

        public bool IsAutostop_FilesCount { get { return (CurrentAutostopMethod == WishlistAutostopType.FilesCount); } }

        public bool IsAutostop_Duration { get { return (CurrentAutostopMethod == WishlistAutostopType.Duration); } }

        public bool IsAutostop_EndTime { get { return (CurrentAutostopMethod == WishlistAutostopType.EndTime); } }

        public bool IsAutostop_DataAmount { get { return (CurrentAutostopMethod == WishlistAutostopType.DataAmount); } }

        public int AutostopFilesCount { get { return autostopFilesCount; } set { SetAndNotify(ref autostopFilesCount, value, nameof(AutostopFilesCount)); } }

        private int autostopFilesCount = 10;

        public int AutostopDurationMinutes { get { return autostopDurationMinutes; } set { SetAndNotify(ref autostopDurationMinutes, value, nameof(AutostopDurationMinutes)); } }

        private int autostopDurationMinutes = 60; // one hour should be more or less the default

        public DateTime AutostopEndTime { get { return autostopEndTime; } set { SetAndNotify(ref autostopEndTime, value, nameof(AutostopEndTime)); } }

        /// <summary>
        /// Evaluated once, when the instance is created, so a model kept open drifts from "one hour
        /// ahead".
        /// </summary>
        private DateTime autostopEndTime = DateTime.Now + TimeSpan.FromHours(1);

        public int AutostopDataAmountMB { get { return autostopDataAmountMB; } set { SetAndNotify(ref autostopDataAmountMB, value, nameof(AutostopDataAmountMB)); } }

        /// <summary>
        /// 10 * 1024 = 10240 MB.
        /// </summary>
        private int autostopDataAmountMB = 10 /*GB*/ * 1024 /*MB*/;

        /// <summary>
        /// Written only by updateAutostopOptions, as the negation of
        /// RecordRadioStrategyIsFillAndImprove.
        /// </summary>
        public bool AllowAutostopByFilesCountAndDataAmount { get { return allowAutostopByFilesCountAndDataAmount; } set { SetAndNotify(ref allowAutostopByFilesCountAndDataAmount, value, nameof(AllowAutostopByFilesCountAndDataAmount)); } }

        private bool allowAutostopByFilesCountAndDataAmount = true;

        #endregion AUTOSTOP

        #endregion OPTIONS

        #endregion DATA HANDLING

        #endregion MAIN INTERFACE

        #region INTERNALS

        #region UPDATE DEPENDENCIES

        /// <summary>
        /// The group shows only when radio and websites are both used, and there is a real choice,
        /// i.e. existing versions count or more than one version is allowed. Example: both sources,
        /// counting on, 1 version gives visible, prefer-radio shown and Balanced hidden. When
        /// hidden, CombineSourcesMethod is left as it is and the export writes "searchFirst".
        /// </summary>
        void updateCombineSources()
        {
            IsCombineSourcesGroupVisible = (recordFromRadioStations() && RecordFromMusicWebsites) && (CountInExistingVersionsFromMusicCollection || MaxVersionsPerSong != 1);

            if (IsCombineSourcesGroupVisible)
            {
                IsPreferRadioStationsMethodVisible = CountInExistingVersionsFromMusicCollection;
                IsBalancedMethodVisible = MaxVersionsPerSong != 1;

                // The corrections chain: an unavailable prefer-radio falls to Balanced, and the
                // next check can move that on to PreferMusicWebsites. Inside the group at least
                // one of the two options is shown, so the chain always ends on a visible method.
                if (CombineSourcesMethod == WishlistCombineSourcesMethodType.PreferRadioAndAllowOverwrite && !IsPreferRadioStationsMethodVisible)
                {
                    CombineSourcesMethod = WishlistCombineSourcesMethodType.Balanced;
                }

                if (CombineSourcesMethod == WishlistCombineSourcesMethodType.Balanced && !IsBalancedMethodVisible)
                {
                    CombineSourcesMethod = WishlistCombineSourcesMethodType.PreferMusicWebsites;
                }
            }
        }

        /// <summary>
        /// Decides whether the user picks the radio limit strategy directly, and derives it when
        /// both sources are combined. Assigning RecordRadioStrategyIsFillAndImprove may run
        /// updateAutostopOptions.
        /// </summary>
        void updateRadioStrategy()
        {
            if (recordFromRadioStations() && CountInExistingVersionsFromMusicCollection)
            {
                if (RecordFromMusicWebsites)
                {
                    IsRecordRadioLimitStrategyVisible = false;
                    // With both sources the strategy follows the combine method: only
                    // PreferRadioAndAllowOverwrite means fill-and-improve.
                    RecordRadioStrategyIsFillAndImprove = (CombineSourcesMethod == WishlistCombineSourcesMethodType.PreferRadioAndAllowOverwrite);
                }
                else
                {
                    // Radio alone: the user's own strategy choice stays, so it is not overwritten
                    // here.
                    IsRecordRadioLimitStrategyVisible = true;
                }

            }
            else
            {
                IsRecordRadioLimitStrategyVisible = false;
                RecordRadioStrategyIsFillAndImprove = false;
            }
        }

        /// <summary>
        /// Fill-and-improve rules out file-count and data-amount autostop. If one of those is
        /// selected, autostop is turned off and the method moved to Duration. A method of Duration
        /// or EndTime stays, together with its enabled state.
        /// </summary>
        private void updateAutostopOptions()
        {
            AllowAutostopByFilesCountAndDataAmount = !RecordRadioStrategyIsFillAndImprove;

           if (!AllowAutostopByFilesCountAndDataAmount
                && (CurrentAutostopMethod == WishlistAutostopType.FilesCount || CurrentAutostopMethod == WishlistAutostopType.DataAmount))
           {
                IsAutostopWishlistFulfillingEnabled = false;
                CurrentAutostopMethod = WishlistAutostopType.Duration;
           }
        }

        #endregion UPDATE DEPENDENCIES

        #region DATA HANDLING

        /// <summary>
        /// Maps the current settings to the server-side job structure. The kind and the presence of
        /// the recordRadio, downloadPortal and combined sections all derive from
        /// recordFromRadioStations and RecordFromMusicWebsites. Without radio the kind is
        /// "downloadPortal" even when websites are off.
        /// </summary>
        private FulfillmentJob exportAsFulfillmentJob()
        {
            FulfillmentJob fJob = new FulfillmentJob();

            fJob.av = TormeraServerAPI.WishlistAPI.mediaTypeToText(WishJobMediaType);
            fJob.kind = recordFromRadioStations() // NOTE a PortalAndRadio plugin is still a WishHuntPlugin for radio stations (it can run both in music and radio record mode)
                ? RecordFromMusicWebsites ? "downloadPortalAndRecordRadio" : "recordRadio"
                : "downloadPortal";

            fJob.perWishedConceptTargetLimits = new FulfillmentJob.PerWishedConceptTargetLimits();
            fJob.perWishedConceptTargetLimits.limitTargetType = CountInExistingVersionsFromMusicCollection ? "collectionCounts" : "fulfillmentSession";
            // For example, 3 becomes "3" and -1 becomes "unlimited".
            fJob.perWishedConceptTargetLimits.maxVersionsPerTrack = MaxVersionsPerSong != UNLIMITED_VERSIONS_PER_SONG ? MaxVersionsPerSong.ToString() : "unlimited";
            fJob.perWishedConceptTargetLimits.downloadAlsoTracksForWhichAReviewedVersionIsExisting = !DontLoadNewVersionsOfReviewedTracks;
            fJob.perWishedConceptTargetLimits.maxTracksPerArtist = IsMaxTotalFilesPerArtistLimited ? MaxTotalFilesPerArtist.ToString() : "unlimited";
            fJob.perWishedConceptTargetLimits.strategyArtistWishes = TormeraServerAPI.WishlistAPI.artistWishesStrategyToString(ArtistWishesSelection);

            // The session limits are present only when autostop is enabled; otherwise the field is
            // not set here at all.
            if (IsAutostopWishlistFulfillingEnabled)
            {
                fJob.perFulfillmentSessionLimits = new FulfillmentJob.PerFulfillmentSessionLimits();

                switch (CurrentAutostopMethod)
                {
                    // Any method outside the four handled ones drops the session limits entirely.
                    default:
                        fJob.perFulfillmentSessionLimits = null;
                        break;
                    case WishlistAutostopType.FilesCount:
                        fJob.perFulfillmentSessionLimits.limitType = "numFilesAdded";
                        fJob.perFulfillmentSessionLimits.numFilesAdded = AutostopFilesCount;
                        break;
                    case WishlistAutostopType.DataAmount:
                        fJob.perFulfillmentSessionLimits.limitType = "sizeOfFilesAdded";
                        fJob.perFulfillmentSessionLimits.sizeOfFilesAdded = AutostopDataAmountMB;
                        break;
                    case WishlistAutostopType.Duration:
                        fJob.perFulfillmentSessionLimits.limitType = "endTime";
                        // A duration becomes an absolute end time computed at export time. For
                        // example, 60 minutes exported at 14:00 gives 15:00, sent in the same
                        // "endTime" form as a fixed end time.
                        fJob.perFulfillmentSessionLimits.time = TormeraServerAPI.TormeraServerBaseAPI.getExpectedFormatUTC(DateTime.Now + TimeSpan.FromMinutes(AutostopDurationMinutes));
                        break;
                    case WishlistAutostopType.EndTime:
                        fJob.perFulfillmentSessionLimits.limitType = "endTime";
                        fJob.perFulfillmentSessionLimits.time = TormeraServerAPI.TormeraServerBaseAPI.getExpectedFormatUTC(AutostopEndTime);
                        break;
                }
            }

            // Radio settings are exported only for audio jobs with radio enabled. They read
            // RadioStationsQualityData, which init must have created.
            if (recordFromRadioStations())
            {
                fJob.recordRadio = new FulfillmentJob.RecordRadio();

                fJob.recordRadio.limitStrategy = RecordRadioStrategyIsFillAndImprove ? "fillAndImprove" : "fillUpToLimit";
                fJob.recordRadio.stationQuality = RadioStationsQualityData.WishHuntPerfectCutOnly ? "best" : "all";
                fJob.recordRadio.formatToMinumumBitrate = RadioStationsQualityData.formatForFulfillmentJob();
            }

            if (RecordFromMusicWebsites)
            {
                fJob.downloadPortal = new FulfillmentJob.DownloadPortal();

                fJob.downloadPortal.limitStrategy = "fillUpToLimit";

                if (IsMediaType_AudioOnly)
                { // NOTE PortalModuleAudio does not mean it is portalizing the audio from video parts, it simply means that PortalWizard will work the same way as if it is the audio module
                    // Audio-from-video on with audio tracks on gives
                    // "downloadAudioAndAudioFromVideo", with audio tracks off gives
                    // "downloadAudioFromVideo", and audio-from-video off gives "downloadAudio".
                    fJob.downloadPortal.avHandling = (RecordMusicWebsites_AudioFromVideoTracks ? RecordMusicWebsites_AudioTracks ? "downloadAudioAndAudioFromVideo" : "downloadAudioFromVideo" : "downloadAudio");
                }
                else
                {
                    fJob.downloadPortal.avHandling = "downloadVideo";
                }

                fJob.downloadPortal.minimumStarRating = MinimumStarRating;
                // Ratings of 3 or more map to 1.0, 1 or 2 to 0.9, and 0 or below to 0.0.
                fJob.downloadPortal.resultQuality = (float)((MinimumStarRating > 2) ? 1.0 : ((MinimumStarRating > 0) ? 0.9 : 0.0));
            }

            if (recordFromRadioStations() && RecordFromMusicWebsites)
            {
                fJob.downloadPortalAndRecordRadio = new FulfillmentJob.DownloadPortalAndRecordRadio();

                // The combine strategy is exported only when the group is visible, so a hidden
                // group ignores CombineSourcesMethod.
                if (IsCombineSourcesGroupVisible)
                {
                    switch (CombineSourcesMethod)
                    {
                        case WishlistCombineSourcesMethodType.PreferMusicWebsites:
                            fJob.downloadPortalAndRecordRadio.limitStrategy = "searchFirst";
                            break;
                        case WishlistCombineSourcesMethodType.PreferRadioAndAllowOverwrite:
                            fJob.downloadPortalAndRecordRadio.limitStrategy = "improveRadio";
                            break;
                        case WishlistCombineSourcesMethodType.Balanced:
                            fJob.downloadPortalAndRecordRadio.limitStrategy = "balanced";
                            break;
                    }
                }
                else
                {
                    // Without a visible choice, combined jobs use the websites-first strategy.
                    fJob.downloadPortalAndRecordRadio.limitStrategy = "searchFirst";
                }
            }

            // The three job-wide flags are always written, whatever the sources and autostop
            // settings.
            fJob.keepRunningEvenIfAllWishesAreFulfilled = !StopIfAllWishesAreFulfilled;
            fJob.maxObtainingsInParallel = MaxWishesToFulfillInParallel;
            fJob.removeFulfilledWishesFromWishlist = RemoveFulfilledWishes;

            return fJob;
        }

        #endregion DATA HANDLING

        #endregion INTERNALS
    }

    #endregion WishlistJobSettingsDialogDataModel
}
