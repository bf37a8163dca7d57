/*
 * Holds the values exchanged with the recording kernel: the rip-type and dialog-answer enums, the
 * record of a hand-entered station and the callback interface through which the kernel reports
 * recorder, track, connection and broadcast events to the radio logic.
 */
namespace AutoRip
{
    /// <summary>
    /// How a stream is recorded, as the kernel reports it with connect/record state changes.
    /// </summary>
    public enum eRecordRipType
    {
        /// <summary>
        /// Members have implicit values starting at 0, so default(eRecordRipType) is Undefined.
        /// </summary>
        eRecordRipType_Undefined,
        eRecordRipType_Manual,
        eRecordRipType_Automatic,
        eRecordRipType_WishItem
    }

    /// <summary>Answer of the kernel's cut-quality warning dialog.</summary>
    public enum eCutWarningReturnType
    {
        /// <summary>
        /// eCancel is 0 and therefore the default value of this type.
        /// </summary>
        eCancel,
        eContinue
    }

    /// <summary>Answer of the kernel's "stop mass recording" dialog.</summary>
    public enum eStopAutomaticDialogReturnCode
    {
        /// <summary>
        /// eHardStop is 0, so an unset answer of this type reads as a hard stop.
        /// </summary>
        eHardStop,
        eSoftStop,
        eCancel_SoftStop
    }

    /// <summary>
    /// A station the user entered by hand (the kernel's add-station dialog hands it to
    /// RTBusinessLogic.AddManualFavoriteStation).
    /// </summary>
    public class ManualAddedStation
    {
        public string CountryCode { get; set; }
        public string Name { get; set; }
        public string MirrorUrl { get; set; }
        public int Bitrate { get; set; }
        /// <summary>
        /// StreamType is UNSPECIFIED (0) until it is set.
        /// </summary>
        public eStreamType StreamType { get; set; }
    }

    /// <summary>
    /// The radio logic as the recording kernel calls it back (RTBusinessLogic implements it).
    /// </summary>
    public interface IRadioBussinessLogic
    {
        void OnRipperStarted(string streamUID);
        /// <summary>
        /// The stop code is an int here, the same type IRippingWrapper.Stop takes.
        /// </summary>
        void OnRipperStopped(string streamID, int stopCode);
        void OnTrackDone(string streamUID);
        void OnContinousRippingEnd(ContinuousTrackEndInfo info);
        /// <summary>
        /// The start and end reports of one track share a songId; isStarting tells them apart.
        /// </summary>
        void UpdateTrackName(string streamUID, TrackName trackName);
        void UpdateRipModeChanged(string streamUID, bool isRecording, bool isContinous, bool isPlaying);
        void UpdateServerStatus(string streamUID, int status);
        void UpdateDownloadedBytes(string streamUID, long dwonloadedBytes);
        void UpdateJustStartedState(string streamUID, bool justStatrted);
        void SetTrackId(string streamUId, string trackId);
        /// <summary>
        /// Returns the mirror URLs and cut settings in the form
        /// IRippingWrapper.Start_NEW_WishHunting takes.
        /// </summary>
        ExtendedStreamData GetExtendedStreamBase(string streamUID);
        void ReportCutEndFailed(string streamUId, string songId, string medialoadItemId, string medialoadItemWishlistUid);
        void OnTrackSentToPPQ(string streamUId, string songId, string medialoadItemId, string medialoadItemWishlistUid);
        /// <summary>
        /// The rip type arrives as eRecordRipType here, while ReportTrackEndEvent gets its ripMode
        /// as a plain int.
        /// </summary>
        void ReportConnectState(string streamUId, string stationUId, string mirrorUrl, bool connectOk, bool useFPLib, eRecordRipType recType, bool isPlay);
        /// <summary>
        /// In this report the stop code arrives as a string, not as the int that OnRipperStopped
        /// receives.
        /// </summary>
        void ReportDisconnectState(string streamUId, eRecordRipType recType, bool isPlay, string stopCode);
        /// <summary>
        /// lengthSec is in seconds, while the missing begin and end parts are in milliseconds.
        /// </summary>
        void ReportTrackEndEvent(string id, string streamUId, bool fpCut, int lengthSec, string trackName, string origTrackName, bool bSuccess, int missingBeginMs, int missingEndMs, string separationQuality, int ripMode);
        /// <summary>
        /// All six broadcast reports carry a requestNumber, and the cut and tag reports give their
        /// place in the stream as a Broadcast_TrackPosition.
        /// </summary>
        void ReportBroadcastStreamConnectionSucceeded(string streamUId, string mirrorUrl, string icyHeader, long timeStamp, int requestNumber, bool isWishHunting);
        void ReportBroadcastStreamConnectionEnded(string streamUId, string reason, string mirrorUrl, int requestNumber);
        void ReportBroadcastStreamConnectionFailed(string streamUId, string mirrorUrl, string httpStatus, int requestNumber);
        void ReportBroadcastTagChanged(string streamUId, string tagstring, Broadcast_TrackPosition pos, int requestNumber);
        void ReportBroadcastTrackCutBegin(string streamUId, string songId, Broadcast_TrackPosition pos, string quality, int silenceQualityThresholdLevel, int requestNumber);
        void ReportBroadcastTrackCutEnd(string streamUId, string songId, Broadcast_TrackPosition pos, string quality, int silenceQualityThresholdLevel, int requestNumber);
    }
}
