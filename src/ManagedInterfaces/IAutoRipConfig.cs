/*
 * Radio recording settings: most come as get/set method pairs, three as read-write properties, and
 * several are read-only here (debug flags, the local app data folder, the quality warning flag,
 * the soft stop timeout). The last three getters hand out the nested settings for station
 * restrictions, left-side restrictions and ripping thresholds.
 */
namespace ManagedInterfaces
{
    /// <summary>
    /// Radio recording settings kept by the kernel's config store.
    /// </summary>
    public interface IAutoRipConfig
    {
        bool StopStationIfLongSong { get; set; }
        int MaxSongLengthMinutes { get; set; }
        int CurrentSingleStationTab { get; set; }

        /// <summary>
        /// Bandwidth: a flag switching the limit on, with the user's value as an int;
        /// getBandwidthLimits returns text, not a number.
        /// </summary>
        string getBandwidthLimits();
        int getUserBandwidth();
        void setUserBandwidth(int value);
        bool getLimitBandwidth();
        void setLimitBandwidth(bool value);

        string getListServersCount();
        int getMaxNrOfServers();
        void setMaxNrOfServers(int value);
        bool getLimitServers();
        void setLimitServers(bool value);

        bool getNoLimitAutoRipRipping();
        void setNoLimitAutoRipRipping(bool value);

        int getSortType();
        void setSortType(int value);

        bool getShowOnlyLocalHistoryTracks();
        string getAutoRipLocalAppDataFolder();
        bool getDebugShowRipCutSDK();
        bool getDontBotherQualityWarning();
        bool getDebugDoNotStartPlayStationOnForwardBtn();

        /// <summary>
        /// Minutes a soft stop waits for the current track to end.
        /// </summary>
        int getSoftStopTimeOut();

        /// <summary>
        /// Each getter returns a nested settings object that has its own getters and setters.
        /// </summary>
        IRadioStationsRestrictionsCfg getRadioStationsRestrictionsCfg();
        IRadioLeftSideRestrictionConfig getRadioLeftSideRestrictionCfg();
        IRippingThresholdConfig getRippingThresholdConfig();
    }
}
