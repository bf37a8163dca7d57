namespace ManagedInterfaces
{
    /// <summary>
    /// Features whose availability the licence decides. -1 stands for "no feature" (UNKNOWN). The
    /// callers also use numbers that have no name here (for example 407 for the screen recording
    /// sessions), so no named member may take such a number.
    /// </summary>
    public enum EnumTormeraFeatures
    {
        UNKNOWN = -1,
        eUnlimitedMusicRippingServers,
        RIP_PMP_RADIO,
        musicStoreDownload,
        startupBuynow,
        exitBuynow,
        ENABLE_TORMERA_LITE_ALLOW_BACKGROUND_SAVE,
        MESSAGING_TESTTOOL_TAB,
        MESSAGING_TESTTOOL_VOICE,
        _VIDEO_STREAMS,
        TVPrograms,
        radioRelisting_or_broadcaster_labels,
        MEDIALOAD_DOWNLOAD_ENABLED,
        MEDIALOAD_AUTO_DOWNLOAD_ENABLED,
        EllemexEngine,
        TormeraMusicRecorder_CreateAutomusicJobAndFulfill_InternetRadio
    }
}
