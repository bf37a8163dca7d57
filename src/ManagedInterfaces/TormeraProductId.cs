namespace ManagedInterfaces
{
    /// <summary>
    /// One product may appear under up to three names: the licence matrix's (Radio, Rumba, ...),
    /// the buy-now dialog's (TormeraToolbox, RadioTracker, ...) and the messaging test tool's
    /// placeholder names (TOTALCD_JUKEBOX, ...); the names of one product share its value.
    /// </summary>
    public enum TormeraProductId
    {
        None,
        Radio,
        Rumba,
        Tunebite,
        Light,
        Moviebox,
        MovieRocket,
        MovieRecorder,
        TVRecorder,
        PelmerelTVRecorder,
        TormeraToolbox = Radio,
        RadioTracker = Rumba,
        DownloaderLight = Light,
        MovieBOX = Moviebox,
        MusicRecorder = MovieRocket,
        Recorder = MovieRecorder,
        VideoRecorder = TVRecorder,
        TVRecorderPelmerel = PelmerelTVRecorder,
        TOTALCD_JUKEBOX = Radio,
        TOTALAV_STANDARD_ED = Rumba,
        TOTALAV_PRO_ED = Tunebite,
        TOTALPODCAST_STANDARD = Light,
        TOTALMEDIA_STANDARD = Moviebox,
        TOTALSTUDIO_SVCD = MovieRocket,
        TESTTOOL_STUDIO = MovieRecorder,
        TESTTOOL_WDM_STUDIO = TVRecorder,
        TESTTOOL_VISTA_STUDIO = PelmerelTVRecorder
    }
}
