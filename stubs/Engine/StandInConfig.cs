// Stands in for the engine's config store (RSConfig): keeps its settings in the program's settings store under "ENGINE." keys.
using System.IO;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace EngineStandIn
{
    public class StandInConfig : RSConfigWrapper, ICommonConfig, IAutoRipConfig, IPodcastConfig, IRadioStationsRestrictionsCfg,
        IRadioLeftSideRestrictionConfig, IRippingThresholdConfig, ICaptureVideoConfig
    {
        public StandInConfig()
        {
            Instance = this;
        }

        private static string ReadString(string key, string def = "") { string v = Config.Instance.GetString("ENGINE." + key); return v == "" ? def : v; }
        private static int ReadInt(string key, int def = 0) { return ReadString(key) == "" ? def : Config.Instance.GetInt("ENGINE." + key); }
        private static bool ReadBool(string key) { return Config.Instance.Is("ENGINE." + key); }
        private static void Set(string key, string value) { Config.Instance.Set("ENGINE." + key, value); }
        private static void Set(string key, int value) { Config.Instance.Set("ENGINE." + key, value); }
        private static void Set(string key, bool value) { Config.Instance.Set("ENGINE." + key, value); }
        private static string DataDir(string sub) { string d = Path.Combine(GenUtils.GetUserDataDir(), sub) + Path.DirectorySeparatorChar; Directory.CreateDirectory(d); return d; }

        public override IAutoRipConfig getAutoRipConfig() { return this; }
        public override ICommonConfig getCommonConfig() { return this; }
        public override IPodcastConfig getPodcastConfig() { return this; }
        public override void stopRSConfigNotificationsThread() { }
        public IRadioStationsRestrictionsCfg getRadioStationsRestrictionsCfg() { return this; }
        public IRadioLeftSideRestrictionConfig getRadioLeftSideRestrictionCfg() { return this; }
        public IRippingThresholdConfig getRippingThresholdConfig() { return this; }

        // ICommonConfig
        public string getLoginPassword() { return ReadString("LoginPassword"); }
        public void setLoginPassword(string password) { Set("LoginPassword", password); }
        public bool getShowPinCategoriesWarningMessage() { return !ReadBool("PinCategoriesWarningOff"); }
        public void setShowPinCategoriesWarningMessage(bool show) { Set("PinCategoriesWarningOff", !show); }
        public bool getDebugShowUnfilteredWishlistState() { return false; }
        public string getCommonAppDataPath() { return DataDir("Common"); }
        /// <summary>
        /// The data-events (usage) server; empty keeps the program's default.
        /// </summary>
        public string DataEventsServer { get { return ReadString("DataEventsServer"); } }

        // IAutoRipConfig
        public bool StopStationIfLongSong { get { return ReadBool("StopStationIfLongSong"); } set { Set("StopStationIfLongSong", value); } }
        public int MaxSongLengthMinutes { get { return ReadInt("MaxSongLengthMinutes", 15); } set { Set("MaxSongLengthMinutes", value); } }
        public int CurrentSingleStationTab { get { return ReadInt("CurrentSingleStationTab"); } set { Set("CurrentSingleStationTab", value); } }
        /// <summary>
        /// The choices of the limits dialog, as lists of numbers the radio's limit logic parses:
        /// total bandwidth in kbit/s and the number of stations recorded at once.
        /// </summary>
        public string getBandwidthLimits() { return ReadString("BandwidthLimits", "384, 512, 768, 1024, 1536, 2048, 3072, 4096"); }
        public int getUserBandwidth() { return ReadInt("UserBandwidth"); }
        public void setUserBandwidth(int value) { Set("UserBandwidth", value); }
        public bool getLimitBandwidth() { return ReadBool("LimitBandwidth"); }
        public void setLimitBandwidth(bool value) { Set("LimitBandwidth", value); }
        public string getListServersCount() { return ReadString("ListServersCount", "1, 2, 3, 4, 5, 6, 7, 10, 15, 20, 30, 50"); }
        public int getMaxNrOfServers() { return ReadInt("MaxNrOfServers", 10); }
        public void setMaxNrOfServers(int value) { Set("MaxNrOfServers", value); }
        public bool getLimitServers() { return ReadBool("LimitServers"); }
        public void setLimitServers(bool value) { Set("LimitServers", value); }
        public bool getNoLimitAutoRipRipping() { return ReadBool("NoLimitAutoRipRipping"); }
        public void setNoLimitAutoRipRipping(bool value) { Set("NoLimitAutoRipRipping", value); }
        public int getSortType() { return ReadInt("SortType"); }
        public void setSortType(int value) { Set("SortType", value); }
        public bool getShowOnlyLocalHistoryTracks() { return ReadBool("ShowOnlyLocalHistoryTracks"); }
        public string getAutoRipLocalAppDataFolder() { return DataDir("AutoRip"); }
        public bool getDebugShowRipCutSDK() { return false; }
        public bool getDontBotherQualityWarning() { return ReadBool("DontBotherQualityWarning"); }
        public bool getDebugDoNotStartPlayStationOnForwardBtn() { return false; }
        public int getSoftStopTimeOut() { return ReadInt("SoftStopTimeOut", 10); }

        // IPodcastConfig
        public string PodcastFolder { get { return DataDir("Podcasts"); } }

        // IRadioStationsRestrictionsCfg
        public int getCurrentSettingsView() { return ReadInt("CurrentSettingsView"); }
        public void setCurrentSettingsView(int value) { Set("CurrentSettingsView", value); }
        public int getShowMultiStreamsFilter() { return ReadInt("ShowMultiStreamsFilter"); }
        public void setShowMultiStreamsFilter(int value) { Set("ShowMultiStreamsFilter", value); }
        public int getMinMP3BrowseBitrate() { return ReadInt("MinMP3BrowseBitrate"); }
        public void setMinMP3BrowseBitrate(int value) { Set("MinMP3BrowseBitrate", value); }
        public int getMinWMABrowseBitrate() { return ReadInt("MinWMABrowseBitrate"); }
        public void setMinWMABrowseBitrate(int value) { Set("MinWMABrowseBitrate", value); }
        public int getMinAACBrowseBitrate() { return ReadInt("MinAACBrowseBitrate"); }
        public void setMinAACBrowseBitrate(int value) { Set("MinAACBrowseBitrate", value); }
        public int getMinMP3MassRippingBitrate() { return ReadInt("MinMP3MassRippingBitrate"); }
        public void setMinMP3MassRippingBitrate(int value) { Set("MinMP3MassRippingBitrate", value); }
        public int getMinWMAMassRippingBitrate() { return ReadInt("MinWMAMassRippingBitrate"); }
        public void setMinWMAMassRippingBitrate(int value) { Set("MinWMAMassRippingBitrate", value); }
        public int getMinAACMassRippingBitrate() { return ReadInt("MinAACMassRippingBitrate"); }
        public void setMinAACMassRippingBitrate(int value) { Set("MinAACMassRippingBitrate", value); }
        public int getBrowsingSongDetectionRate() { return ReadInt("BrowsingSongDetectionRate"); }
        public void setBrowsingSongDetectionRate(int value) { Set("BrowsingSongDetectionRate", value); }
        public int getMassRippingSongDetectionRate() { return ReadInt("MassRippingSongDetectionRate"); }
        public void setMassRippingSongDetectionRate(int value) { Set("MassRippingSongDetectionRate", value); }
        public int getRadioSettingsSimpleMode() { return ReadInt("RadioSettingsSimpleMode", 1); }
        public void setRadioSettingsSimpleMode(int value) { Set("RadioSettingsSimpleMode", value); }
        public bool getEnableMP3Browse() { return !ReadBool("MP3BrowseOff"); }
        public void setEnableMP3Browse(bool value) { Set("MP3BrowseOff", !value); }
        public bool getEnableWMABrowse() { return !ReadBool("WMABrowseOff"); }
        public void setEnableWMABrowse(bool value) { Set("WMABrowseOff", !value); }
        public bool getEnableAACBrowse() { return !ReadBool("AACBrowseOff"); }
        public void setEnableAACBrowse(bool value) { Set("AACBrowseOff", !value); }
        public bool getEnableMP3MassRipping() { return !ReadBool("MP3MassRippingOff"); }
        public void setEnableMP3MassRipping(bool value) { Set("MP3MassRippingOff", !value); }
        public bool getEnableWMAMassRipping() { return !ReadBool("WMAMassRippingOff"); }
        public void setEnableWMAMassRipping(bool value) { Set("WMAMassRippingOff", !value); }
        public bool getEnableAACMassRipping() { return !ReadBool("AACMassRippingOff"); }
        public void setEnableAACMassRipping(bool value) { Set("AACMassRippingOff", !value); }
        public bool getMassRippingRecordabilityStationsCompleteSongs() { return ReadBool("MassRippingCompleteSongs"); }
        public void setMassRippingRecordabilityStationsCompleteSongs(bool value) { Set("MassRippingCompleteSongs", value); }
        public bool getBrowsingRecordabilityStationsCompleteSongs() { return ReadBool("BrowsingCompleteSongs"); }
        public void setBrowsingRecordabilityStationsCompleteSongs(bool value) { Set("BrowsingCompleteSongs", value); }
        public bool getShowBlackListedStations() { return ReadBool("ShowBlackListedStations"); }
        public void setShowBlackListedStations(bool value) { Set("ShowBlackListedStations", value); }

        // IRadioLeftSideRestrictionConfig
        public int getColumnView() { return ReadInt("ColumnView"); }
        public void setColumnView(int value) { Set("ColumnView", value); }
        public string getRestrictionType() { return ReadString("RestrictionType", "none"); }
        public void setRestrictionType(string value) { Set("RestrictionType", value); }

        // IRippingThresholdConfig
        public int BadLimit { get { return ReadInt("BadLimit", 3); } }
        public int BadLimitThresholdRel { get { return ReadInt("BadLimitThresholdRel", 50); } }
        public int GoodLimit { get { return ReadInt("GoodLimit", 3); } }
        public int GoodLimitThresholdRel { get { return ReadInt("GoodLimitThresholdRel", 50); } }
        public int UnitTime { get { return ReadInt("UnitTime", 60); } }
        public int UnitTimeRel { get { return ReadInt("UnitTimeRel", 60); } }

        // ICaptureVideoConfig
        public bool VSyncAnalysis { get { return ReadBool("VSyncAnalysis"); } set { Set("VSyncAnalysis", value); } }
        public bool ShowFilterBar { get { return ReadBool("ShowFilterBar"); } set { Set("ShowFilterBar", value); } }
        public bool IgnoreRamRequirementsToStartRecording { get { return false; } }
        public string QueuedRecordingStorageFilePath { get { return Path.Combine(DataDir("Capture"), "QueuedRecordings.json"); } }
        public bool QueuedRecordingTestingEnabled { get { return false; } }
        public int QueuedRecordingTestingTimePerTrack { get { return ReadInt("QueuedRecordingTestingTimePerTrack", 10); } }
    }
}
