/*
 * Get/set pairs for station restrictions, mostly mirrored between browsing and mass recording: for
 * each of MP3, WMA and AAC an enable flag and a minimum bitrate, and for each mode a song
 * detection rate and complete-song recordability. A few further values select views or a simple
 * mode, and one flag shows blacklisted stations.
 */
namespace ManagedInterfaces
{
    /// <summary>
    /// Which radio stations are offered for browsing and for mass recording.
    /// </summary>
    public interface IRadioStationsRestrictionsCfg
    {
        /// <summary>
        /// The view, filter and simple mode selectors are plain ints with no enum naming their
        /// values.
        /// </summary>
        int getCurrentSettingsView();
        void setCurrentSettingsView(int value);
        int getShowMultiStreamsFilter();
        void setShowMultiStreamsFilter(int value);
        /// <summary>
        /// Minimum bitrates: one per format and mode, six in all, each with a matching enable flag
        /// further down.
        /// </summary>
        int getMinMP3BrowseBitrate();
        void setMinMP3BrowseBitrate(int value);
        int getMinWMABrowseBitrate();
        void setMinWMABrowseBitrate(int value);
        int getMinAACBrowseBitrate();
        void setMinAACBrowseBitrate(int value);
        int getMinMP3MassRippingBitrate();
        void setMinMP3MassRippingBitrate(int value);
        int getMinWMAMassRippingBitrate();
        void setMinWMAMassRippingBitrate(int value);
        int getMinAACMassRippingBitrate();
        void setMinAACMassRippingBitrate(int value);
        int getBrowsingSongDetectionRate();
        void setBrowsingSongDetectionRate(int value);
        int getMassRippingSongDetectionRate();
        void setMassRippingSongDetectionRate(int value);
        int getRadioSettingsSimpleMode();
        void setRadioSettingsSimpleMode(int value);
        bool getEnableMP3Browse();
        void setEnableMP3Browse(bool value);
        bool getEnableWMABrowse();
        void setEnableWMABrowse(bool value);
        bool getEnableAACBrowse();
        void setEnableAACBrowse(bool value);
        bool getEnableMP3MassRipping();
        void setEnableMP3MassRipping(bool value);
        bool getEnableWMAMassRipping();
        void setEnableWMAMassRipping(bool value);
        bool getEnableAACMassRipping();
        void setEnableAACMassRipping(bool value);
        bool getMassRippingRecordabilityStationsCompleteSongs();
        void setMassRippingRecordabilityStationsCompleteSongs(bool value);
        bool getBrowsingRecordabilityStationsCompleteSongs();
        void setBrowsingRecordabilityStationsCompleteSongs(bool value);
        /// <summary>
        /// A single flag, not split between browsing and mass recording.
        /// </summary>
        bool getShowBlackListedStations();
        void setShowBlackListedStations(bool value);
    }
}
