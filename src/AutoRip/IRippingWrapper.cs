namespace AutoRip
{
    /// <summary>
    /// The recording kernel's recorder for one stream: starts it in a mode, switches modes while it
    /// runs and stops it with a kill code.
    /// </summary>
    public interface IRippingWrapper
    {
        string StreamUID { get; }

        void StartManual(bool continous);
        void StartAutomatic();
        void Start_NEW_WishHunting(ExtendedStreamData extendedStreamData);
        void StartRecordingTimer(string recordingJobComment);
        void StartPlayOnly();

        void SetManual(bool continous);
        void SetPlay(bool play);
        void SetRecordingTimer();
        void SwitchPlayOnly();

        void Stop(int stopCode);
        void ResetRequestNumber();
    }
}
