/*
 * Declares thirteen tab resource names, dashboard (0) through capture_youtube (12), and ten tab
 * button group kinds, DashboardGroup (0) through Neutral (9). The two enums are not linked, so a
 * tab's group cannot be read from its resource name value.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public enum TabResNames // icon, caption
    {
        dashboard,
        radio,
        podcasts,
        music,
        movies_entertainment,
        media_files,
        capture_video,
        capture_audio,
        convert,
        playlist,
        tv,
        tormera_apps,
        capture_youtube
    }

    public enum TabButtonGroupType
    {
        DashboardGroup,
        Music_More,
        Capture,
        Convert,
        Media_Center,
        Web_Recorder,
        Youtube_Downloader,
        Music,
        Entertainment,
        Neutral
    }

    //-----------------------------------------------------------------------//
}
