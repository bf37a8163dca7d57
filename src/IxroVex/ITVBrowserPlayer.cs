/*
 * Declares a player contract with play by URL, stop, pause or resume, seek by percent, zoom, mute
 * and volume. Its time update reports through an out flag whether playback ended.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public interface ITVBrowserPlayer
    {
        bool play(string url);
        void stop();
        void setZoomInState(bool zoomIn);
        void setZoomInfo(TVProgramsZoomInfo zoomInfo);

        void updateTimeAndPosition(GlobalPlayer.PlayerDataModel playerDataModel, out bool playEnded);
        void pauseOrResumePlaying();
        bool seekTo(double percent);

        void setMuted(bool muted);
        void setVolume(int volumePercent);
    }

    //-----------------------------------------------------------------------//
}
