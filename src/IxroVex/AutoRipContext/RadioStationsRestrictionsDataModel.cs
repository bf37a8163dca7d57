/*
 * Holds the user's radio station filter settings: per-format enable flags and minimum bitrates for
 * browsing and for mass ripping, song detection options, the display multi-stream filter and list
 * visibility flags. It is a bindable object that raises change notifications for the UI. Values
 * come in through LoadFromConfig and go out through SaveToConfig on an
 * IRadioStationsRestrictionsCfg, except the proposals flag, which lives in the shared
 * ManagedConfig.RadioConfig instance. In simple view a preset mode, applied through the
 * CurrentSimpleMode setter, overwrites the format, bitrate, song detection and multi-stream
 * values. Clone and the two Is...Changed methods let a caller edit a copy and compare it with the
 * original.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using IxroVex.Utils;

using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex.AutoRipContext
{
    public class RadioStationsRestrictionsDataModel : BindableObject, ICloneable
    {
        #region Fields

        protected static double BITRATE_FACTOR = 1.6;

        public static eStreamFilterType DefaultStreamFilterType = eStreamFilterType.mp3wma;

        /// <summary>
        /// Read by the two ResetToDefault methods. These are static fields, so changing one affects
        /// later resets on every instance. IsMoreRestrictiveThanDefaults compares against the
        /// literals 128 and 96, not these fields.
        /// </summary>
        public static int DefaultMP3Bitrate = 128;
        public static int DefaultWMABitrate = 96;
        public static int DefaultAACBitrate = 96;

        /// <summary>
        /// Used only by the display reset, because the mass ripping multi-stream filter is fixed to
        /// all_streams.
        /// </summary>
        public static eMultiStreams DefaultMultipleStreamsFilter = eMultiStreams.best_streams;

        /// <summary>
        /// Both resets use the same complete-song default, but their detection rates differ:
        /// unrestricted for display, medium for mass ripping.
        /// </summary>
        public static bool DefaultCompleteSongDetection = false;
        public static eSongDetectionRate DefaultDisplaySongDetectionRate = eSongDetectionRate.unrestricted;
        public static eSongDetectionRate DefaultMassRippingSongDetectionRate = eSongDetectionRate.medium;

        public static bool DefaultShowBlackListStations = true;
        public static bool DefaultShowProposalsInStyle = true;

        protected eStreamFilterType _simpleViewStreamFilterType = eStreamFilterType.mp3wma;

        /// <summary>
        /// Browsing limits. The MassRipping group below mirrors them. The eAll preset and the
        /// ResetToAllStations methods write -1 into the bitrate fields.
        /// </summary>
        protected int _minMP3BrowsingBitrate;
        protected int _minWMABrowsingBitrate;
        protected int _minAACBrowsingBitrate;
        protected bool _enableMP3Browsing;
        protected bool _enableWMABrowsing;
        protected bool _enableAACBrowsing = false;

        protected int _minMP3MassRippingBitrate;
        protected int _minWMAMassRippingBitrate;
        protected int _minAACMassRippingBitrate;
        protected bool _enableMP3MassRipping;
        protected bool _enableWMAMassRipping;
        protected bool _enableAACMassRipping = false;

        protected bool _perfectCut_Browsing;
        protected bool _perfectCut_Ripping;

        protected eSongDetectionRate _songDetectionRate_Browsing;
        protected eSongDetectionRate _songDetectionRate_Ripping;

        protected eMultiStreams _multiStreamsDisplay = eMultiStreams.best_streams;

        protected eRestrictType _restrictType = eRestrictType.simple;
        /// <summary>
        /// Set only by the config constructor and not copied by Clone, so clones hold null. Load
        /// and save take the config as an argument instead of using this field.
        /// </summary>
        protected IRadioStationsRestrictionsCfg _stationsRestrictionsCfg = null;

        /// <summary>
        /// Int values of these members are stored in config. LoadFromConfig accepts only 0 to 4, so
        /// adding a member also means widening that range check.
        /// </summary>
        public enum eRadioSettingsSimpleModes
        {
            eNone =0,
            ePerfect = 1,
            eVeryHigh = 2,
            eBalanced = 3,
            eAll = 4
        }

        /// <summary>
        /// Stored as an int through setCurrentSettingsView. Simple makes LoadFromConfig derive
        /// values from the preset mode; advanced reads each value from config.
        /// </summary>
        public enum eRestrictType
        {
            simple = 0,
            advanced = 1
        }

        /// <summary>
        /// Defaults to eBalanced. Clone and the advanced branch of LoadFromConfig write this field
        /// directly, not through CurrentSimpleMode. That way the preset values do not overwrite
        /// values just copied or loaded.
        /// </summary>
        private eRadioSettingsSimpleModes currentSimpleMode = eRadioSettingsSimpleModes.eBalanced;

        private bool _showBlackStations;
        private bool _showProposalsInStyle;
        #endregion Fields

        #region Constructor

        /// <summary>
        /// Leaves every value at its field default and the config null. Clone uses it and fills the
        /// fields afterwards.
        /// </summary>
        public RadioStationsRestrictionsDataModel()
        {
        }

        /// <summary>
        /// Loading in simple view also writes the preset's values back to cfg. The station counts
        /// are then zeroed, so a new model starts with zero counts until a caller sets them.
        /// </summary>
        public RadioStationsRestrictionsDataModel(IRadioStationsRestrictionsCfg cfg)
        {
            _stationsRestrictionsCfg = cfg;
            LoadFromConfig(_stationsRestrictionsCfg);

            TotalStations = 0;
            StationsAvailableForBrowsing = 0;
            StationsAvailableForMassRecording = 0;
        }

        #endregion Constructor

        #region ICloneable Members

        /// <summary>
        /// Copies settings and station counts, but not the config reference. Some values go in
        /// through backing fields and others through setters, which raise notifications on the
        /// fresh clone. currentSimpleMode is assigned to its field so that no preset is applied
        /// over the copied values.
        /// </summary>
        public object Clone()
        {
            RadioStationsRestrictionsDataModel clone = new RadioStationsRestrictionsDataModel();

            clone.RestrictType = this.RestrictType;
            
            clone._multiStreamsDisplay = this.MultiStreamsFilterDisplay;

            clone._enableMP3Browsing = this.EnableMP3Browsing;
            clone._minMP3BrowsingBitrate = this.MinMP3BrowsingBitrate;

            clone._enableWMABrowsing = this.EnableWMABrowsing;
            clone._minWMABrowsingBitrate = this.MinWMABrowsingBitrate;

            clone._enableAACBrowsing = this.EnableAACBrowsing;
            clone._minAACBrowsingBitrate = this.MinAACBrowsingBitrate;

            clone._enableMP3MassRipping = this.EnableMP3MassRipping;
            clone._minMP3MassRippingBitrate = this.MinMP3MassRippingBitrate;

            clone._enableWMAMassRipping = this.EnableWMAMassRipping;
            clone._minWMAMassRippingBitrate = this.MinWMAMassRippingBitrate;

            clone._enableAACMassRipping = this.EnableAACMassRipping;
            clone._minAACMassRippingBitrate = this.MinAACMassRippingBitrate;

            clone.TotalStations = this.TotalStations;
            clone.StationsAvailableForBrowsing = this.StationsAvailableForBrowsing;
            clone.StationsAvailableForMassRecording = this.StationsAvailableForMassRecording;

            clone.PerfectCut_Browsing = this.PerfectCut_Browsing;
            clone.PerfectCut_Ripping = this.PerfectCut_Ripping;

            clone.SongDetectionRate_Browsing = this.SongDetectionRate_Browsing;
            clone.SongDetectionRate_Ripping = this.SongDetectionRate_Ripping;

            clone.currentSimpleMode = currentSimpleMode;

            clone.ShowBlackStations = this.ShowBlackStations;
            clone.ShowProposalsInStyle = this.ShowProposalsInStyle;
            return clone;
        }
        #endregion

        #region Public methods / properties

        /// <summary>
        /// Cast to and from int for config. IsMoreRestrictiveThanDefaults treats an int value of 0
        /// or less as detection off.
        /// </summary>
        public eSongDetectionRate SongDetectionRate_Browsing
        {
            get { return _songDetectionRate_Browsing; }
            set
            {
                if (value != _songDetectionRate_Browsing)
                {
                    _songDetectionRate_Browsing = value;
                }
            }
        }

        public eSongDetectionRate SongDetectionRate_Ripping
        {
            get { return _songDetectionRate_Ripping; }
            set
            {
                if (value != _songDetectionRate_Ripping)
                {
                    _songDetectionRate_Ripping = value;
                }
            }
        }

        /// <summary>
        /// Saved through setBrowsingRecordabilityStationsCompleteSongs. The ePerfect preset is the
        /// only one that sets it to true.
        /// </summary>
        public bool PerfectCut_Browsing
        {
            get { return _perfectCut_Browsing; }
            set
            {
                if (value != _perfectCut_Browsing)
                {
                    _perfectCut_Browsing = value;
                    Notify("PerfectCut_Browsing");
                }
            }
        }

        public bool PerfectCut_Ripping
        {
            get { return _perfectCut_Ripping; }
            set
            {
                if (value != _perfectCut_Ripping)
                {
                    _perfectCut_Ripping = value;
                    Notify("PerfectCut_Ripping");
                }
            }
        }

        /// <summary>
        /// Returns false only when all of these hold: MP3 and WMA are enabled for both browsing and
        /// ripping, the MP3 minimums are at most 128, the WMA minimums are at most 96, and both
        /// detection rates cast to 0 or less. Example: a MinMP3BrowsingBitrate of 192 (eVeryHigh)
        /// makes the result true. A minimum of -1 passes the bitrate tests.
        /// </summary>
        public bool IsMoreRestrictiveThanDefaults
        {
            get
            {
                bool res = true;
                bool lBrowseMp3DefaultEnabled = EnableMP3Browsing;
                bool lRipMp3DefaultEnabled = EnableMP3MassRipping;
                bool lBrowseMp3DefaultBitrate = MinMP3BrowsingBitrate <= 128;
                bool lRipMp3DefaultBitrate = MinMP3MassRippingBitrate <= 128;
                bool lBrowseWmaEnabled = EnableWMABrowsing;
                bool lRipWmaEnabled = EnableWMAMassRipping;
                bool lBrowsePerfectCutDisabled = ((int)SongDetectionRate_Browsing) <= 0;
                bool lRipPerfectCutDisabled = ((int)SongDetectionRate_Ripping) <= 0;
                bool lBrowseWmaDefaultBitrate = MinWMABrowsingBitrate <= 96;
                bool lRipWmaDefaultBitrate = MinWMAMassRippingBitrate <= 96;

                if (lBrowseMp3DefaultEnabled &&
                    lRipMp3DefaultEnabled &&
                    lBrowseMp3DefaultBitrate &&
                    lRipMp3DefaultBitrate &&
                    lBrowseWmaEnabled &&
                    lRipWmaEnabled &&
                    lBrowsePerfectCutDisabled &&
                    lRipPerfectCutDisabled &&
                    lBrowseWmaDefaultBitrate &&
                    lRipWmaDefaultBitrate)
                {
                    res = false;
                }
                return res;
            }
        }

        /// <summary>
        /// True when AAC is enabled for either browsing or mass ripping.
        /// </summary>
        public bool IsAacEnabled
        {
            get
            {
                if (EnableAACBrowsing || EnableAACMassRipping)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Fixed to all_streams, with no backing field. It is not saved, cloned or compared.
        /// </summary>
        public eMultiStreams MultiStreamsFilterMassRipping
        {
            get { return eMultiStreams.all_streams; }
        }

        /// <summary>
        /// Only the display side has a configurable multi-stream filter, and it is saved through
        /// setShowMultiStreamsFilter.
        /// </summary>
        public eMultiStreams MultiStreamsFilterDisplay
        {
            get { return _multiStreamsDisplay; }
            set
            {
                if (_multiStreamsDisplay != value)
                {
                    _multiStreamsDisplay = value;
                    Notify("MultiStreamsFilterDisplay");
                }
            }
        }

        /// <summary>
        /// Like the other notifying setters, this one raises a notification only when the value
        /// changes. Assigning the same value stays silent, which is why
        /// NotifyUpdateAdvancedSettings exists.
        /// </summary>
        public int MinMP3BrowsingBitrate
        {
            get { return _minMP3BrowsingBitrate; }
            set
            {
                if (value != _minMP3BrowsingBitrate)
                {
                    _minMP3BrowsingBitrate = value;
                    Notify("MinMP3BrowsingBitrate");
                }
            }
        }

        public int MinWMABrowsingBitrate
        {
            get { return _minWMABrowsingBitrate; }
            set
            {
                if (value != _minWMABrowsingBitrate)
                {
                    _minWMABrowsingBitrate = value;
                    Notify("MinWMABrowsingBitrate");
                }
            }
        }

        public int MinAACBrowsingBitrate
        {
            get { return _minAACBrowsingBitrate; }
            set
            {
                if (value != _minAACBrowsingBitrate)
                {
                    _minAACBrowsingBitrate = value;
                    Notify("MinAACBrowsingBitrate");
                }
            }
        }

        public bool EnableMP3Browsing
        {
            get { return _enableMP3Browsing; }
            set
            {
                if (value != _enableMP3Browsing)
                {
                    _enableMP3Browsing = value;
                    Notify("EnableMP3Browsing");
                }
            }
        }

        public bool EnableWMABrowsing
        {
            get { return _enableWMABrowsing; }
            set
            {
                if (value != _enableWMABrowsing)
                {
                    _enableWMABrowsing = value;
                    Notify("EnableWMABrowsing");
                }
            }
        }

        public bool EnableAACBrowsing
        {
            get { return _enableAACBrowsing; }
            set
            {
                if (value != _enableAACBrowsing)
                {
                    _enableAACBrowsing = value;
                    Notify("EnableAACBrowsing");
                }
            }
        }

        public int MinMP3MassRippingBitrate
        {
            get { return _minMP3MassRippingBitrate; }
            set
            {
                if (value != _minMP3MassRippingBitrate)
                {
                    _minMP3MassRippingBitrate = value;
                    Notify("MinMP3MassRippingBitrate");
                }
            }
        }

        public int MinWMAMassRippingBitrate
        {
            get { return _minWMAMassRippingBitrate; }
            set
            {
                if (value != _minWMAMassRippingBitrate)
                {
                    _minWMAMassRippingBitrate = value;
                    Notify("MinWMAMassRippingBitrate");
                }
            }
        }

        public int MinAACMassRippingBitrate
        {
            get { return _minAACMassRippingBitrate; }
            set
            {
                if (value != _minAACMassRippingBitrate)
                {
                    _minAACMassRippingBitrate = value;
                    Notify("MinAACMassRippingBitrate");
                }
            }
        }

        public bool EnableMP3MassRipping
        {
            get { return _enableMP3MassRipping; }
            set
            {
                if (value != _enableMP3MassRipping)
                {
                    _enableMP3MassRipping = value;
                    Notify("EnableMP3MassRipping");
                }
            }
        }

        public bool EnableWMAMassRipping
        {
            get { return _enableWMAMassRipping; }
            set
            {
                if (value != _enableWMAMassRipping)
                {
                    _enableWMAMassRipping = value;
                    Notify("EnableWMAMassRipping");
                }
            }
        }

        public bool EnableAACMassRipping
        {
            get { return _enableAACMassRipping; }
            set
            {
                if (value != _enableAACMassRipping)
                {
                    _enableAACMassRipping = value;
                    Notify("EnableAACMassRipping");
                }
            }
        }
        /// <summary>
        /// Saved through setShowBlackListedStations. The presets leave it alone, but it counts as a
        /// browsing change in IsBrowsingSettingsChanged.
        /// </summary>
        public bool ShowBlackStations
        {
            get { return _showBlackStations; }
            set
            {
                if (value != _showBlackStations)
                {
                    _showBlackStations = value;
                    Notify("ShowBlackStations");
                }
            }
        }

        /// <summary>
        /// Loaded from and saved to the global RadioConfig instance, not the cfg argument.
        /// IsBrowsingSettingsChanged does not compare it.
        /// </summary>
        public bool ShowProposalsInStyle
        {
            get { return _showProposalsInStyle; }
            set { SetAndNotify(ref _showProposalsInStyle, value, "ShowProposalsInStyle");}
        }

        /// <summary>
        /// Chooses which branch LoadFromConfig takes, and is saved as an int.
        /// </summary>
        public eRestrictType RestrictType
        {
            get
            {
                return _restrictType;
            }
            set
            {
                if (_restrictType != value)
                {
                    _restrictType = value;
                }
            }
        }

        #endregion

        #region Methods / properties

        /// <summary>
        /// Fetched from BitrateValueList on every read. The model neither stores this list nor
        /// checks its own bitrates against it.
        /// </summary>
        public List<int> MinBitrateValues
        {
            get
            {
                return BitrateValueList.getBitrateList();
            }
        }

        /// <summary>
        /// Reads the view type, blacklist visibility, proposals flag and stored simple mode first,
        /// then fills the filter values either from the preset (simple view) or one by one from cfg
        /// (advanced view).
        /// </summary>
        public void LoadFromConfig(IRadioStationsRestrictionsCfg cfg)
        {
            RestrictType = (eRestrictType)cfg.getCurrentSettingsView();
            ShowBlackStations = cfg.getShowBlackListedStations();
            ShowProposalsInStyle = ManagedConfig.RadioConfig.Instance.ShowProposalsInStyle;
            int newSimpleMode = cfg.getRadioSettingsSimpleMode();
            // Any stored mode outside 0..4 falls back to eBalanced. Example: 7 or -1 both become
            // 3.
            if (newSimpleMode < 0 || newSimpleMode > 4) // 4 == eAll, the max enum value
                newSimpleMode = (int)eRadioSettingsSimpleModes.eBalanced;
            if (RestrictType == eRestrictType.simple)
            {
                // Switching to eNone first makes the next assignment differ from the current mode,
                // so the setter applies the preset even when the stored mode equals the current
                // one. A stored 0 leaves the filter values as they were.
                CurrentSimpleMode = eRadioSettingsSimpleModes.eNone;
                CurrentSimpleMode = (eRadioSettingsSimpleModes)newSimpleMode; //will set all values according to mode

                // Writes the preset-derived values back, so the config holds the same bitrates and
                // flags that simple mode just set.
                SaveToConfig(cfg);
            }
            else
            {
                // Advanced view reads every value from cfg. The stored mode is then assigned to
                // the field directly, so the preset does not overwrite the loaded values.
                MultiStreamsFilterDisplay = (eMultiStreams)cfg.getShowMultiStreamsFilter();
                
                MinMP3BrowsingBitrate = cfg.getMinMP3BrowseBitrate();
                MinAACBrowsingBitrate = cfg.getMinAACBrowseBitrate();
                MinWMABrowsingBitrate = cfg.getMinWMABrowseBitrate();

                EnableMP3Browsing = cfg.getEnableMP3Browse();
                EnableWMABrowsing = cfg.getEnableWMABrowse();
                EnableAACBrowsing = cfg.getEnableAACBrowse();

                MinMP3MassRippingBitrate = cfg.getMinMP3MassRippingBitrate();
                MinWMAMassRippingBitrate = cfg.getMinWMAMassRippingBitrate();
                MinAACMassRippingBitrate = cfg.getMinAACMassRippingBitrate();

                EnableMP3MassRipping = cfg.getEnableMP3MassRipping();
                EnableWMAMassRipping = cfg.getEnableWMAMassRipping();
                EnableAACMassRipping = cfg.getEnableAACMassRipping();

                PerfectCut_Ripping = cfg.getMassRippingRecordabilityStationsCompleteSongs();
                PerfectCut_Browsing = cfg.getBrowsingRecordabilityStationsCompleteSongs();

                SongDetectionRate_Browsing = (eSongDetectionRate)cfg.getBrowsingSongDetectionRate();
                SongDetectionRate_Ripping = (eSongDetectionRate)cfg.getMassRippingSongDetectionRate();
                //advanced mode settings, config it as is
                currentSimpleMode = (eRadioSettingsSimpleModes)newSimpleMode;
            }
            // IsMoreRestrictiveThanDefaults is computed and has no setter, so it is notified here
            // after its inputs may have changed.
            Notify("IsMoreRestrictiveThanDefaults");
        }

        /// <summary>
        /// Gives the same browsing values as the eBalanced preset. It also resets the two
        /// visibility flags, but leaves CurrentSimpleMode unchanged.
        /// </summary>
        public void ResetToDefaultDisplayOptions()
        {
            this.MultiStreamsFilterDisplay = DefaultMultipleStreamsFilter;

            this.EnableMP3Browsing = this.EnableWMABrowsing = true;
            this.EnableAACBrowsing = false;
            this.MinMP3BrowsingBitrate = DefaultMP3Bitrate;
            this.MinAACBrowsingBitrate = DefaultAACBitrate;
            this.MinWMABrowsingBitrate = DefaultWMABitrate;
            this.PerfectCut_Browsing = DefaultCompleteSongDetection;
            this.SongDetectionRate_Browsing = DefaultDisplaySongDetectionRate;

            this.ShowBlackStations = DefaultShowBlackListStations;
            this.ShowProposalsInStyle = DefaultShowProposalsInStyle;
        }

        /// <summary>
        /// Matches the eBalanced ripping values, including medium song detection.
        /// </summary>
        public void ResetToDefaultMassRippingOptions()
        {
            this.EnableMP3MassRipping = this.EnableWMAMassRipping = true;
            this.EnableAACMassRipping = false;

            this.MinMP3MassRippingBitrate = DefaultMP3Bitrate;
            this.MinAACMassRippingBitrate = DefaultAACBitrate;
            this.MinWMAMassRippingBitrate = DefaultWMABitrate;
            this.PerfectCut_Ripping = DefaultCompleteSongDetection;
            this.SongDetectionRate_Ripping = DefaultMassRippingSongDetectionRate;
        }

        /// <summary>
        /// Matches the eAll preset's ripping values, except that AAC is enabled only when
        /// isMPEG4Allowed is true.
        /// </summary>
        public void ResetToAllStationsMassRipping(bool isMPEG4Allowed)
        {
            this.EnableMP3MassRipping = this.EnableWMAMassRipping = true;
            this.EnableAACMassRipping = isMPEG4Allowed ? true : false;
            this.PerfectCut_Ripping = false;
            this.SongDetectionRate_Ripping = eSongDetectionRate.unrestricted;
            this.MinMP3MassRippingBitrate = -1;
            this.MinAACMassRippingBitrate = -1;
            this.MinWMAMassRippingBitrate = -1;
        }

        /// <summary>
        /// Matches eAll for browsing, with AAC gated on isMPEG4Allowed. It also shows blacklisted
        /// stations.
        /// </summary>
        public void ResetToAllStationsDisplay(bool isMPEG4Allowed)
        {
            this.EnableMP3Browsing = this.EnableWMABrowsing = true;
            this.EnableAACBrowsing = isMPEG4Allowed ? true : false;
            this.MultiStreamsFilterDisplay = eMultiStreams.all_streams;
            this.PerfectCut_Browsing = false;
            this.SongDetectionRate_Browsing = eSongDetectionRate.unrestricted;
            this.MinMP3BrowsingBitrate = -1;
            this.MinAACBrowsingBitrate = -1;
            this.MinWMABrowsingBitrate = -1;

            this.ShowBlackStations = true;
        }

        /// <summary>
        /// Raises notifications for the enable flags, bitrates and multi-stream filter without
        /// changing any value. This refreshes bindings even where a setter stayed silent because
        /// the value was equal. PerfectCut, detection rates and visibility flags are not included.
        /// </summary>
        public void NotifyUpdateAdvancedSettings()
        {
            Notify("EnableWMAMassRipping");
            Notify("EnableWMABrowsing");
            Notify("EnableAACBrowsing");
            Notify("EnableAACMassRipping");
            Notify("EnableMP3Browsing");
            Notify("EnableMP3MassRipping");

            Notify("MinMP3BrowsingBitrate");
            Notify("MinWMABrowsingBitrate");
            Notify("MinAACBrowsingBitrate");

            Notify("MinMP3MassRippingBitrate");
            Notify("MinWMAMassRippingBitrate");
            Notify("MinAACMassRippingBitrate");

            Notify("MultiStreamsFilterDisplay");
        }


        /// <summary>
        /// Writes every persisted value to cfg, including the current simple mode. Station counts
        /// are not saved, and the proposals flag goes to the global RadioConfig instance.
        /// </summary>
        public void SaveToConfig(IRadioStationsRestrictionsCfg cfg)
        {
            cfg.setCurrentSettingsView((int)RestrictType);
            
            cfg.setShowMultiStreamsFilter((int)MultiStreamsFilterDisplay);
           
            cfg.setMinMP3BrowseBitrate(MinMP3BrowsingBitrate);
            cfg.setMinWMABrowseBitrate(MinWMABrowsingBitrate);
            cfg.setMinAACBrowseBitrate(MinAACBrowsingBitrate);

            cfg.setEnableMP3Browse(EnableMP3Browsing);
            cfg.setEnableWMABrowse(EnableWMABrowsing);
            cfg.setEnableAACBrowse(EnableAACBrowsing);

            cfg.setMinMP3MassRippingBitrate(MinMP3MassRippingBitrate);
            cfg.setMinWMAMassRippingBitrate(MinWMAMassRippingBitrate);
            cfg.setMinAACMassRippingBitrate(MinAACMassRippingBitrate);
            
            cfg.setEnableMP3MassRipping(EnableMP3MassRipping);
            cfg.setEnableWMAMassRipping(EnableWMAMassRipping);
            cfg.setEnableAACMassRipping(EnableAACMassRipping);

            cfg.setMassRippingRecordabilityStationsCompleteSongs(PerfectCut_Ripping);
            cfg.setBrowsingRecordabilityStationsCompleteSongs(PerfectCut_Browsing);

            cfg.setBrowsingSongDetectionRate((int)SongDetectionRate_Browsing);
            cfg.setMassRippingSongDetectionRate((int)SongDetectionRate_Ripping);
            cfg.setRadioSettingsSimpleMode((int)CurrentSimpleMode);
            cfg.setShowBlackListedStations(this.ShowBlackStations);
            ManagedConfig.RadioConfig.Instance.ShowProposalsInStyle = ShowProposalsInStyle;
        }

        /// <summary>
        /// Valid when at least one format is enabled for browsing and at least one for mass
        /// ripping. Bitrates are not checked.
        /// </summary>
        public bool IsSettingsValid()
        {
            if (!this.EnableAACBrowsing && !this.EnableMP3Browsing && !this.EnableWMABrowsing)
                return false;

            if (!this.EnableAACMassRipping && !this.EnableMP3MassRipping && !this.EnableWMAMassRipping)
                return false;

            return true;
        }

        #region Station StatusBar

        /// <summary>
        /// Station counts for the status bar. They are copied by Clone, but not saved or compared.
        /// </summary>
        private int _totalStations;
        private int _stationsAvailableForBrowsing;
        private int _stationsAvailableForMassRecordingAndWishHunting;

        /// <summary>
        /// Total available stations (without any user restrictions)
        /// </summary>
        public int TotalStations
        {
            get
            {
                return _totalStations;
            }
            set
            {
                if (_totalStations != value)
                {
                    _totalStations = value;
                    Notify("TotalStations");
                }
            }
        }

        /// <summary>
        /// Stations available for displaying result (maybe only for Browsing)
        /// </summary>
        public int StationsAvailableForBrowsing
        {
            get
            {
                return _stationsAvailableForBrowsing;
            }
            set
            {
                if (_stationsAvailableForBrowsing != value)
                {
                    _stationsAvailableForBrowsing = value;
                    Notify("StationsAvailableForBrowsing");
                }
            }
        }

        public int StationsAvailableForMassRecording
        {
            get
            {
                return _stationsAvailableForMassRecordingAndWishHunting;
            }
            set
            {
                if (_stationsAvailableForMassRecordingAndWishHunting != value)
                {
                    _stationsAvailableForMassRecordingAndWishHunting = value;
                    Notify("StationsAvailableForMassRecording");
                }
            }
        }

        #endregion

        /// <summary>
        /// Compares the browsing and display values with dt, plus ShowBlackStations. RestrictType,
        /// the simple mode and ShowProposalsInStyle are not compared. A null dt throws
        /// NullReferenceException.
        /// </summary>
        public bool IsBrowsingSettingsChanged(RadioStationsRestrictionsDataModel dt)
        {
            if (
                (this.MultiStreamsFilterDisplay != dt.MultiStreamsFilterDisplay) ||
                (this.EnableMP3Browsing != dt.EnableMP3Browsing) ||
                (this.MinMP3BrowsingBitrate != dt.MinMP3BrowsingBitrate) ||

                (this.EnableWMABrowsing != dt.EnableWMABrowsing) ||
                (this.MinWMABrowsingBitrate != dt.MinWMABrowsingBitrate) ||

                (this.EnableAACBrowsing != dt.EnableAACBrowsing) ||
                (this.MinAACBrowsingBitrate != dt.MinAACBrowsingBitrate) ||

                (this.PerfectCut_Browsing != dt.PerfectCut_Browsing) ||
                (this.SongDetectionRate_Browsing != dt.SongDetectionRate_Browsing) ||
                (this.ShowBlackStations != dt.ShowBlackStations)
            )
                return true;

            return false;
        }

        /// <summary>
        /// Compares the mass ripping enable flags, bitrates, PerfectCut and detection rate with dt.
        /// A null dt throws NullReferenceException.
        /// </summary>
        public bool IsMassRippingSettingsChanged(RadioStationsRestrictionsDataModel dt)
        {
            if (
                (this.EnableMP3MassRipping != dt.EnableMP3MassRipping) ||
                (this.MinMP3MassRippingBitrate != dt.MinMP3MassRippingBitrate) ||

                (this.EnableWMAMassRipping != dt.EnableWMAMassRipping) ||
                (this.MinWMAMassRippingBitrate != dt.MinWMAMassRippingBitrate) ||

                (this.EnableAACMassRipping != dt.EnableAACMassRipping) ||
                (this.MinAACMassRippingBitrate != dt.MinAACMassRippingBitrate) ||

                (this.PerfectCut_Ripping != dt.PerfectCut_Ripping) ||
                (this.SongDetectionRate_Ripping != dt.SongDetectionRate_Ripping)
            )
                return true;
            return false;
        }

        /// <summary>
        /// Applies the preset only when the mode actually changes. Setting the same mode again
        /// leaves manually edited values untouched.
        /// </summary>
        public eRadioSettingsSimpleModes CurrentSimpleMode
        {
            get { return currentSimpleMode; }
            set
            {
                if (value != currentSimpleMode)
                {
                    currentSimpleMode = value;
                    UpdateDataBySimpleMode();
                }
            }
        }

        /// <summary>
        /// Each preset sets PerfectCut, both detection rates, all six browsing and six ripping
        /// enable/bitrate values, and the display multi-stream filter. ShowBlackStations is left
        /// alone. eNone changes nothing.
        /// </summary>
        private void UpdateDataBySimpleMode()
        {
            switch (currentSimpleMode)
            {
                case eRadioSettingsSimpleModes.eNone:
                    return;
                // The only preset with complete-song detection on. Minimums are MP3 128, WMA and
                // AAC 112, with AAC disabled.
                case eRadioSettingsSimpleModes.ePerfect:
                    PerfectCut_Browsing = true;
                    PerfectCut_Ripping = true;
                    SongDetectionRate_Browsing = eSongDetectionRate.unrestricted;
                    SongDetectionRate_Ripping = eSongDetectionRate.unrestricted;
                    //browsing
                    EnableMP3Browsing = true;
                    MinMP3BrowsingBitrate = 128;
                    EnableWMABrowsing = true;
                    MinWMABrowsingBitrate = 112;
                    EnableAACBrowsing = false;
                    MinAACBrowsingBitrate = 112;
                    //ripping
                    EnableMP3MassRipping = true;
                    MinMP3MassRippingBitrate = 128;
                    EnableWMAMassRipping = true;
                    MinWMAMassRippingBitrate = 112;
                    EnableAACMassRipping = false;
                    MinAACMassRippingBitrate = 112;

                    MultiStreamsFilterDisplay = eMultiStreams.best_streams;
                    break;
                // Minimums are MP3 192, WMA and AAC 160. Ripping detection is set to good.
                case eRadioSettingsSimpleModes.eVeryHigh:
                    PerfectCut_Browsing = false;
                    PerfectCut_Ripping = false;
                    SongDetectionRate_Browsing = eSongDetectionRate.unrestricted;
                    SongDetectionRate_Ripping = eSongDetectionRate.good;
                    //browsing
                    EnableMP3Browsing = true;
                    MinMP3BrowsingBitrate = 192;
                    EnableWMABrowsing = true;
                    MinWMABrowsingBitrate = 160;
                    EnableAACBrowsing = false;
                    MinAACBrowsingBitrate = 160;
                    //ripping
                    EnableMP3MassRipping = true;
                    MinMP3MassRippingBitrate = 192;
                    EnableWMAMassRipping = true;
                    MinWMAMassRippingBitrate = 160;
                    EnableAACMassRipping = false;
                    MinAACMassRippingBitrate = 160;

                    MultiStreamsFilterDisplay = eMultiStreams.best_streams;
    
                    break;
                // These values equal the Default* statics used by the reset methods (MP3 128, WMA
                // and AAC 96, ripping detection medium).
                case eRadioSettingsSimpleModes.eBalanced:
                    PerfectCut_Browsing = false;
                    PerfectCut_Ripping = false;
                    SongDetectionRate_Browsing = eSongDetectionRate.unrestricted;
                    SongDetectionRate_Ripping = eSongDetectionRate.medium;
                    //browsing
                    EnableMP3Browsing = true;
                    MinMP3BrowsingBitrate = 128;
                    EnableWMABrowsing = true;
                    MinWMABrowsingBitrate = 96;
                    EnableAACBrowsing = false;
                    MinAACBrowsingBitrate = 96;
                    //ripping
                    EnableMP3MassRipping = true;
                    MinMP3MassRippingBitrate = 128;
                    EnableWMAMassRipping = true;
                    MinWMAMassRippingBitrate = 96;
                    EnableAACMassRipping = false;
                    MinAACMassRippingBitrate = 96;

                    MultiStreamsFilterDisplay = eMultiStreams.best_streams;
    
                    break;
                // The only preset that enables AAC and shows all streams. Every minimum is -1.
                case eRadioSettingsSimpleModes.eAll:
                    PerfectCut_Browsing = false;
                    PerfectCut_Ripping = false;
                    SongDetectionRate_Browsing = eSongDetectionRate.unrestricted;
                    SongDetectionRate_Ripping = eSongDetectionRate.unrestricted;
                    //browsing
                    EnableMP3Browsing = true;
                    MinMP3BrowsingBitrate = -1;
                    EnableWMABrowsing = true;
                    MinWMABrowsingBitrate = -1;
                    EnableAACBrowsing = true;
                    MinAACBrowsingBitrate = -1;
                    //ripping
                    EnableMP3MassRipping = true;
                    MinMP3MassRippingBitrate = -1;
                    EnableWMAMassRipping = true;
                    MinWMAMassRippingBitrate = -1;
                    EnableAACMassRipping = true;
                    MinAACMassRippingBitrate = -1;

                    MultiStreamsFilterDisplay = eMultiStreams.all_streams;
                    break;
            }
        }
        #endregion
    }
}
