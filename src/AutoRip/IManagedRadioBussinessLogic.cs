namespace AutoRip
{
    /// <summary>
    /// The kernel side of the radio business logic: its dialogs, the post-processing queue count,
    /// statistics upload and playback notifications (set on RTBusinessLogic.ManagedRadioBussinessLogic).
    /// </summary>
    public interface IManagedRadioBussinessLogic
    {
        string FormatFileSizeLowPrecision(long size);
        int GetNumberOfActiveAutoRipsFromPPQ();
        void UploadCutStatistics();
        void OpenAddManuallyStationMFCDialog(string filePath);
        eCutWarningReturnType ShowCutWarningDlg();
        eStopAutomaticDialogReturnCode ShowStopAllDialog(int count);
        void OnPlayStarted(string streamUID);
        bool OnPlayStopped(string streamUID);
        void OnPlayPause(bool paused);
        void OnLicenseChanged();
    }
}
