/*
 * Base classes for media players. startPlaying wraps a subclass's startActualPlayer with shared
 * bookkeeping: the video flags, the play-in-progress flag and the playing state in a
 * PlayerDataModel. stopPlaying and trySeekTo wrap stop and seek in the same way. Subclasses supply
 * the actual start, stop, pause, seek and time update. MfcLivePlayerBase adds window hooks whose
 * defaults create nothing.
 */
using IxroVex;
using ManagedConfig;
using System;
using SolneTor;
using IxroVex.TV;
using MusicTelevision;
using TormeraServices.RemotePlayer;
using System.Windows.Controls;
using IxroVex.EqualizerMixer;

namespace GlobalPlayer
{
    public abstract class ItemPlayerBase
    {
        public ItemPlayerBase()
        {
            // The runtime type name becomes the player id used in the model's log lines and
            // sleep-prevention calls.
            playerDataModel = new PlayerDataModel(this.GetType().ToString());
            CanAutoUpdateTimeAndPosition = true;
        }

        public PlayerDataModel getPlayerDataModel()
        {
            return playerDataModel;
        }

        #region PLAY

        /// <summary>
        /// The state goes to Buffering before the subclass start. On failure it returns to Idle and
        /// video is cleared; on success any further state change is up to the subclass. The return
        /// value is item.IsPlaying as set here.
        /// </summary>
        public bool startPlaying(ICustomLivePlayer customLivePlayer, PlayableItem item, bool popUpVideoWindow, PlayList pl
            , bool? next)
        {
            if(item == null)
                return false;

            System.Diagnostics.Trace.WriteLine("*** startPlaying ***");

            GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress = true;

            GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = item.IsVideo;
            // Playing a video as audio wins over IsVideo, so IsPlayingVideo ends false and no
            // pop-to-front event is raised.
            GlobalPlayerControlsDataModel.Instance.IsForceHideVideoWindow = item.IsPlayVideoAsAudio;
            if (GlobalPlayerControlsDataModel.Instance.IsForceHideVideoWindow)
                GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = false;
            if (popUpVideoWindow && item.IsVideo && ! item.IsPlayVideoAsAudio)
                GlobalPlayerControlsDataModel.Instance.raisePopToFrontEvent();

            playerDataModel.setPlayingState(PlayingStateType.Buffering);

            if (startActualPlayer(customLivePlayer, item))
            {
                item.IsPlaying = true;
                IxroVex.EqualizerDataModel.Instance.onPlayingStarted();
            }
            else
            {
                item.IsPlaying = false;
                GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = false;
                playerDataModel.setPlayingState(PlayingStateType.Idle);
            }

            GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress = false;

            return item.IsPlaying;
        }

        protected abstract bool startActualPlayer(ICustomLivePlayer customLivePlayer, PlayableItem item);

        public void stopPlaying()
        {
            // Idle is set before the subclass stops, which also resets seek position, buffered
            // position and current time in the model.
            playerDataModel.setPlayingState(PlayingStateType.Idle);
            stopActualPlayer();
        }

        protected abstract void stopActualPlayer();
        public abstract void pauseOrResumePlaying(); //called by PlayList for pause/resume command


        public abstract void updateTimeAndPosition();

        #region seek

        /// <summary>
        /// Buffers are cleared only after the seek passes canSeekTo, so a rejected seek leaves
        /// playback untouched.
        /// </summary>
        public bool trySeekTo(double seekToValue)
        {
            if (!canSeekTo(seekToValue))
                return false;

            IxroVex.AirplayBusinessLogic.Instance.clearBuffers();

            return seekTo(seekToValue);
        }

        /// <summary>
        /// Rejects seeks beyond the known buffered position: with BufferedPosition 40, a seek to 55
        /// returns false and a seek to 30 returns true. When the model reports no buffered position
        /// (a value above 100 was set), any seek passes.
        /// </summary>
        protected virtual bool canSeekTo(double seekToValue)
        {
            if (playerDataModel.HasBufferedPosition
             && playerDataModel.BufferedPosition < seekToValue)
                return false;

            return true;
        }
        protected abstract bool seekTo(double percent);

        #endregion

        public virtual void setMuted(bool muted)
        {

        }
        public virtual void setVolume(int volumePercent)
        {

        }

        /// <summary>
        /// Set true by the constructor; nothing in this class reads it.
        /// </summary>
        public bool CanAutoUpdateTimeAndPosition { get; set; }
        protected PlayerDataModel playerDataModel = null;
        #endregion

    }

    public abstract class MfcLivePlayerBase : ItemPlayerBase
    {

        /// <summary>
        /// The default hooks return IntPtr.Zero and do nothing; subclasses that own windows
        /// override them.
        /// </summary>
        public virtual IntPtr CreateVideoWindow(System.IntPtr ptrParentWnd)
        {
            return IntPtr.Zero;
        }

        public virtual void DestroyVideoWindow()
        { }


        public virtual IntPtr CreateBrowserWindow(string ID, System.IntPtr ptrParentWnd)
        {
            return IntPtr.Zero;
        }

        public virtual void DestroyBrowserWindow(string ID)
        { }

        public virtual void setZoomInState(Boolean zoomIn)
        {
        }
    }
}
