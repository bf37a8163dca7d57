/*
 * View model for the post processing filter settings, exposing each setting as a bindable property
 * that raises change notification through SetAndNotify. The public constructor fills the
 * properties from PostProcessingConfig.Instance and from the auto rip config. Several properties
 * are the inverse of their stored flag; for example, FilterDamagedTracks is true when damaged
 * tracks are not saved. SaveToConfig checks the song length limits first and returns an error
 * without writing anything if they fail. Otherwise it converts the values back, including seconds
 * to milliseconds, and writes them to both configs. Song lengths are held as strings so they can
 * bind to text input.
 */
using IxroVex.Managed;
using ManagedConfig;
using System;
using System.Globalization;


namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Aggregates post processing settings
    /// </summary>
    public class RadioAndWishesFilterDataModel : ManagedInterfaces.BindableObject
    {
        /// <summary>
        /// Result of SaveToConfig; any value other than Ok means nothing was written.
        /// </summary>
        public enum ValidationResult
        {
            Ok,
            TracksLengthLimitError,
            TracksLengthMinGreaterThenMax,
        }

        /// <summary>
        /// Receives the long-song stop flag and the maximum song length; every other setting goes
        /// to the PostProcessingConfig singleton.
        /// </summary>
        private ManagedInterfaces.IAutoRipConfig autoRipConfig = null;

        public RadioAndWishesFilterDataModel(ManagedInterfaces.IAutoRipConfig autoRipConfig, bool isCalledFromOptions)
        {
            this.autoRipConfig = autoRipConfig;

            IsCalledFromOptions = isCalledFromOptions;

            LoadFromConfig();
        }

        /// <summary>
        /// Leaves the field defaults in place with no auto rip config, and LoadFromConfig is not
        /// run.
        /// </summary>
        protected RadioAndWishesFilterDataModel()
        { }


        public bool IsCalledFromOptions { get; protected set; }

        /// <summary>
        /// Seconds allowed to be missing at the start of an incomplete track, where 0 means
        /// incomplete tracks are not kept. The 10.0 default is replaced when the public constructor
        /// loads from config.
        /// </summary>
        private double missingAmount = 10.0;
        public double MissingAmount
        {
            get { return missingAmount; }
            set { base.SetAndNotify<double>(ref missingAmount, value, "MissingAmount"); }
        }



        private bool filterTracksWithUnknownPrecision = false;
        public bool FilterTracksWithUnknownPrecision
        {
            get { return filterTracksWithUnknownPrecision; }
            set { base.SetAndNotify<bool>(ref filterTracksWithUnknownPrecision, value, "FilterTracksWithUnknownPrecision"); }
        }

        private bool filterUnknownTracks = true;
        public bool FilterUnknownTracks
        {
            get { return filterUnknownTracks; }
            set { base.SetAndNotify<bool>(ref filterUnknownTracks, value, "FilterUnknownTracks"); }
        }

        private bool filterDamagedTracks = true;
        public bool FilterDamagedTracks
        {
            get { return filterDamagedTracks; }
            set { base.SetAndNotify<bool>(ref filterDamagedTracks, value, "FilterDamagedTracks"); }
        }

        private bool filterShortTracks = true;
        public bool FilterShortTracks
        {
            get { return filterShortTracks; }
            set { base.SetAndNotify<bool>(ref filterShortTracks, value, "FilterShortTracks"); }
        }

        /// <summary>
        /// stored in seconds
        /// </summary>
        private string minSongLengthInSeconds = string.Empty;
        /// <summary>
        /// Text of a whole number of seconds; SaveToConfig accepts values from 1 to 999.
        /// </summary>
        public string MinSongLengthInSeconds
        {
            get { return minSongLengthInSeconds; }
            set { base.SetAndNotify<string>(ref minSongLengthInSeconds, value, "MinSongLengthInSeconds"); }
        }


        private bool filterLongTracks = true;
        public bool FilterLongTracks
        {
            get { return filterLongTracks; }
            set { base.SetAndNotify<bool>(ref filterLongTracks, value, "FilterLongTracks"); }
        }

        /// <summary>
        /// stored in mintues
        /// </summary>
        private string maxSongLengthInMinutes = string.Empty;
        /// <summary>
        /// Text of a whole number of minutes; SaveToConfig accepts values from 1 to 999.
        /// </summary>
        public string MaxSongLengthInMinutes
        {
            get { return maxSongLengthInMinutes; }
            set { base.SetAndNotify<string>(ref maxSongLengthInMinutes, value, "MaxSongLengthInMinutes"); }
        }


        private bool useNegativeFilter = false;
        public bool UseNegativeFilter
        {
            get { return useNegativeFilter; }
            set { base.SetAndNotify<bool>(ref useNegativeFilter, value, "UseNegativeFilter"); }
        }


        private bool overwriteExistingTracksWithBetterOnes = false;
        public bool OverwriteExistingTracksWithBetterOnes
        {
            get { return overwriteExistingTracksWithBetterOnes; }
            set { base.SetAndNotify<bool>(ref overwriteExistingTracksWithBetterOnes, value, "OverwriteExistingTracksWithBetterOnes"); }
        }

        private bool filterDuplicatesOfReviewedTracks = true;
        public bool FilterDuplicatesOfReviewedTracks
        {
            get { return filterDuplicatesOfReviewedTracks; }
            set { base.SetAndNotify<bool>(ref filterDuplicatesOfReviewedTracks, value, "FilterDuplicatesOfReviewedTracks"); }
        }

        

        #region Persistance

        private void LoadFromConfig()
        {
            // Converts the stored milliseconds to seconds, or gives 0 when incomplete tracks are
            // not kept, which SaveToConfig maps back to KeepIncompleteTracks = false.
            MissingAmount = ManagedConfig.PostProcessingConfig.Instance.KeepIncompleteTracks ? ManagedConfig.PostProcessingConfig.Instance.IncompleteTracksMaxBeginMissingMillisec / 1000 : 0;                 
            FilterTracksWithUnknownPrecision = !ManagedConfig.PostProcessingConfig.Instance.KeepTracksWhichCouldOnlyRoughlyBeCut;
            FilterUnknownTracks = ManagedConfig.PostProcessingConfig.Instance.DontSaveUnknownTracks;
            FilterDamagedTracks = !ManagedConfig.PostProcessingConfig.Instance.SaveDamagedTracks;
            FilterShortTracks = !ManagedConfig.PostProcessingConfig.Instance.SaveJingles;
            MinSongLengthInSeconds = ManagedConfig.PostProcessingConfig.Instance.MinSongLength.ToString();
            FilterLongTracks = autoRipConfig.StopStationIfLongSong;
            MaxSongLengthInMinutes = autoRipConfig.MaxSongLengthMinutes.ToString();
            UseNegativeFilter = ManagedConfig.PostProcessingConfig.Instance.FilterToAvoidArtists;
            OverwriteExistingTracksWithBetterOnes = ManagedConfig.PostProcessingConfig.Instance.KeepOneBestVersion;
            FilterDuplicatesOfReviewedTracks = ManagedConfig.PostProcessingConfig.Instance.FilterTheNewCopiesOfReviewed;

                    }

        public ValidationResult SaveToConfig()
        {
            // Blank text counts as 0 and then fails the range check; non-numeric text makes
            // Convert.ToInt32 throw a FormatException.
            Int32 minSongLength = string.IsNullOrWhiteSpace(MinSongLengthInSeconds) ? 0 : Convert.ToInt32(MinSongLengthInSeconds, CultureInfo.InvariantCulture);
            Int32 maxSongLength = string.IsNullOrWhiteSpace(MaxSongLengthInMinutes) ? 0 : Convert.ToInt32(MaxSongLengthInMinutes, CultureInfo.InvariantCulture);


            // Both limits must lie in 1..999, seconds for the minimum and minutes for the maximum.
            if (minSongLength <= 0 || minSongLength >= 1000 || maxSongLength <= 0 || maxSongLength >= 1000)
            { return ValidationResult.TracksLengthLimitError; }

            // Compares in seconds, and only when both filters are on. A minimum of 700 s with a
            // maximum of 10 min gives 700 > 600, which is an error, while a 30 s minimum passes.
            if(minSongLength > maxSongLength*60 && FilterLongTracks && FilterShortTracks )
            { return ValidationResult.TracksLengthMinGreaterThenMax; }

            // mss is seconds - iimb is ms
            Int32 missingAmountMss = (Int32)MissingAmount;
            // The cast truncates fractions, so a MissingAmount of 0.5 also counts as 0.
            if (missingAmountMss == 0)
            {
                ManagedConfig.PostProcessingConfig.Instance.KeepIncompleteTracks = false;
                ManagedConfig.PostProcessingConfig.Instance.IncompleteTracksMaxBeginMissingMillisec = 1000;   // default value
                ManagedConfig.PostProcessingConfig.Instance.IncompleteTracksMaxEndMissingMillisec = 3000;     // default value
            }
            else
            {
                ManagedConfig.PostProcessingConfig.Instance.KeepIncompleteTracks = true;
                ManagedConfig.PostProcessingConfig.Instance.IncompleteTracksMaxBeginMissingMillisec = missingAmountMss * 1000;  // converting to milliseconds
                // Below 10 seconds, the end allowance is three times the begin allowance; for
                // example, 5 s gives 5000 ms at the start and 15000 ms at the end. From 10 seconds
                // up, the end allowance becomes 10000000 ms. The test uses the untruncated value,
                // so 9.5 gives 9000 ms and 27000 ms.
                if (missingAmount < 10.0)
                    ManagedConfig.PostProcessingConfig.Instance.IncompleteTracksMaxEndMissingMillisec = missingAmountMss * 3 * 1000;  // converting to milliseconds if Greater then roughly mode 
                else
                    ManagedConfig.PostProcessingConfig.Instance.IncompleteTracksMaxEndMissingMillisec = 10000000;
            }

            // Filter flags are written back inverted wherever the config stores a keep or save
            // flag.
            ManagedConfig.PostProcessingConfig.Instance.KeepTracksWhichCouldOnlyRoughlyBeCut = !FilterTracksWithUnknownPrecision;
            ManagedConfig.PostProcessingConfig.Instance.DontSaveUnknownTracks = FilterUnknownTracks;
            ManagedConfig.PostProcessingConfig.Instance.SaveDamagedTracks = !FilterDamagedTracks;
            ManagedConfig.PostProcessingConfig.Instance.SaveJingles = !FilterShortTracks;
            ManagedConfig.PostProcessingConfig.Instance.MinSongLength = minSongLength;

            autoRipConfig.StopStationIfLongSong = FilterLongTracks;             //autoRipConfig is bound to GUI with its own references
            autoRipConfig.MaxSongLengthMinutes = maxSongLength;

            ManagedConfig.PostProcessingConfig.Instance.FilterToAvoidArtists = UseNegativeFilter;
            ManagedConfig.PostProcessingConfig.Instance.KeepOneBestVersion = OverwriteExistingTracksWithBetterOnes;
            ManagedConfig.PostProcessingConfig.Instance.FilterTheNewCopiesOfReviewed = FilterDuplicatesOfReviewedTracks;

            return ValidationResult.Ok;
        }
        #endregion
    }
}
