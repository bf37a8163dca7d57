/*
 * Plays TV program items in an embedded browser player and ties that playback to TV recording
 * sessions from a capture data model, all through one shared instance. When a TV recording starts,
 * the browser is set to full volume and unmuted, and the user's saved volume and mute move onto
 * the recording session; when recording stops they go back to the browser. startActualPlayer
 * fetches play info by episode UID, then starts the URL, applies zoom and updates player state.
 * updateTimeAndPosition polls the browser and stops the current playlist item once playback has
 * reported ending for more than nine seconds. setCaptureVideoDataModel and browserPlayer must both
 * be set before recording, playback or volume calls, since several paths use them without null
 * checks.
 */
using System;
using System.Diagnostics;
using System.Windows;

using GlobalPlayer;
using log4net;

using com.garrotra.superbeam.manag;
using Microsoft.Shell;

using BelsaTra.Utils;
using Capture;
using ManagedInterfaces;
using IxroVex.TormeraServerAPI;
using System.Windows.Threading;
using BelsaTra.RSControls;
using com.garrotra.superbeam.managed;
using System.Xml.Serialization;
using System.Windows.Interop;
using jabber.connection;
using System.Windows.Controls;
using UIWrappersForManaged;
using fastJSON;

namespace IxroVex
{
    public class TVProgramsPlayer : ItemPlayerBase, ICODisturberManaged
    {
        /// <summary>
        /// Stays null until setCaptureVideoDataModel runs; isRecording and canStartRecording return
        /// false while it is null.
        /// </summary>
        private ICaptureVideoDataModel captureVideoDataModel;
        /// <summary>
        /// Assigned from outside the class and used directly by playback, zoom, volume and mute
        /// calls.
        /// </summary>
        public ITVBrowserPlayer browserPlayer = null;

        #region singleton
        /// <summary>
        /// The private constructor below keeps this the only instance.
        /// </summary>
        public static TVProgramsPlayer Instance { get; } = new TVProgramsPlayer();
        private TVProgramsPlayer() { }
        #endregion

        #region playInfo
        /// <summary>
        /// Replaced on each startActualPlayer call; startTVProgram and updateZoomInfo read the URL
        /// and zoom info from it.
        /// </summary>
        TVProgramsPlayInfo playInfo = new TVProgramsPlayInfo();
        #endregion

        private log4net.ILog getLogger()
        {
            return log4net.LogManager.GetLogger("MAIN");
        }

        #region recording
        /// <summary>
        /// The recording state last acted on, so that onRecordingStateChanged swaps audio settings
        /// only on a real transition.
        /// </summary>
        bool isRecordingSaved = false;
        /// <summary>
        /// The user's last requested mute and volume, kept whatever the recording state so they can
        /// be handed to the session or restored to the browser; the volume is 10 until setVolume is
        /// first called.
        /// </summary>
        bool mutedSaved = false;
        int volumePercentSaved = 10;

        public void setCaptureVideoDataModel(ICaptureVideoDataModel captureVideoDataModel)
        {
            this.captureVideoDataModel = captureVideoDataModel;

            // Syncs the current recording state first, then subscribes to later changes.
            onRecordingStateChanged();

            captureVideoDataModel.PropertyChanged += CaptureVideoDataModel_PropertyChanged;
        }

        private void CaptureVideoDataModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change to IsFeatureStarted also lands here, but the swap below depends only on
            // IsTVRecordingStarted, so such a change just refreshes the data models.
            if (e.PropertyName == nameof(ICaptureVideoDataModel.IsTVRecordingStarted) || e.PropertyName == nameof(ICaptureVideoDataModel.IsFeatureStarted))
            {
                onRecordingStateChanged();
            }
        }

        private void onRecordingStateChanged()
        {
            playerDataModel.IsRecording = captureVideoDataModel.IsTVRecordingStarted;

            // Global controls get the SaveAll session while recording and null otherwise.
            GlobalPlayerControlsDataModel.Instance.onRecordingStateChanged(captureVideoDataModel.IsTVRecordingStarted ? captureVideoDataModel.SaveAllVideoSession : null);

            bool newIsRecording = isRecording();
            if (isRecordingSaved != newIsRecording)
            {
                // Example: with saved volume 40 and muted true, starting a recording sets the
                // browser to 100 and unmuted and the session to 40 and muted; stopping it puts 40
                // and muted back on the browser.
                if (isRecording())
                {
                    browserPlayer.setVolume(100);
                    browserPlayer.setMuted(false);

                    captureVideoDataModel.SaveAllVideoSession.VolumeLevel = volumePercentSaved;
                    captureVideoDataModel.SaveAllVideoSession.IsMuted = mutedSaved;
                }
                else
                {
                    browserPlayer.setVolume(volumePercentSaved);
                    browserPlayer.setMuted(mutedSaved);
                }

                isRecordingSaved = newIsRecording;
            }
        }

        public bool isRecording()
        {
            return captureVideoDataModel != null ? captureVideoDataModel.IsTVRecordingStarted : false;
        }

		internal bool canStartRecording()
		{
            return captureVideoDataModel != null ? !captureVideoDataModel.IsFeatureStarted : false;
		}

        public void recordViaBrowser(TVPrograms.TVProgramItem item)
        {
            TVProgram_LivingItemDisplayData i = item.getDisplayItem() as TVProgram_LivingItemDisplayData;
            recordViaBrowser(i);
        }

        public void recordViaBrowser(TVProgram_LivingItemDisplayData item)
        {
            // The browser opens only if the capture session actually started.
            if (startRecording(item, true))
                playInBrowser(item);
        }

        public bool startRecordingInPlayer(TVPrograms.TVProgramItem item)
        {
            TVProgram_LivingItemDisplayData i = item.getDisplayItem() as TVProgram_LivingItemDisplayData;
            return startRecordingInPlayer(i);
        }

        public bool startRecordingInPlayer(TVProgram_LivingItemDisplayData item)
        {
            return startRecording(item, false);
        }

        /// <summary>
        /// Any running TV recording is stopped first. With no active session, a new one starts if
        /// the model allows it. With an active started session, a non-SaveAll session is stopped
        /// and a SaveAll one is kept, and a start follows either way. An active but unstarted
        /// session leads to no start and false.
        /// </summary>
        public bool startRecording(TVProgram_LivingItemDisplayData item, bool viaBrowser)
        {
            if (isRecording())
                stopRecording();

            bool needToStartRecording = false;

            CaptureSession session = captureVideoDataModel.ActiveSession;

            if (session == null)
            {
                if (captureVideoDataModel.CanStartRecording())
                    needToStartRecording = true;
            }
            else if (session != null && session.IsStarted)
            {
                if (session.Type != CaptureSessionMethod.SaveAll)
                    session.stopCaptureSession();

                needToStartRecording = true;
            }

			if (needToStartRecording)
			{
                CaptureSessionInfo info = CaptureSessionInfo.getMethodSessionInfo(CaptureSessionMethod.SaveAll, true, false);
                info.ProgramName = item.ChannelName;

                TagsViewModel tags = new TagsViewModel();
                tags.Title = item.Title;
                // Example: a headline "News - Channel1" with channel "Channel1" becomes "News";
                // every occurrence of the suffix is removed.
                tags.TvShow = item.Headline.Replace(" - " + item.ChannelName, "");
                tags.Year = Convert.ToString(item.Year);
                tags.TvNetworkName = item.ChannelName;
                tags.Source = item.ChannelName;
                tags.Lyrics = item.Lyrics;

                // The flag is inverted, so viaBrowser true passes false here.
                if (captureVideoDataModel.SaveAllVideoSession.startCaptureSessionFromTvTab(info, !viaBrowser, tags, false))
				{
                    return true;
                }
            }

            return false;
        }

        public void stopRecording()
        {
            // Returns early only when a model exists and no TV recording runs; with a null model
            // the null-conditional reads below find no session and do nothing.
            if (captureVideoDataModel?.IsTVRecordingStarted == false)
                return;

            CaptureSession session = captureVideoDataModel?.ActiveSession;
            if (session?.IsStarted == true)
                session.stopCaptureSession();
        }
		#endregion

		#region Play stuff
		#region Engine start/stop/pause/resume
		bool isStopPlaybackPending = false;
        long timeStopPlaybackPendingStarted = 0;
        /// <summary>
        /// DateTime ticks are 100 ns, so 90,000,000 ticks is 9 seconds.
        /// </summary>
        long timeToStopPlayback = 90000000; //9 seconds

		/// <summary>
		/// Playing cancels a pending stop. A first ended report records the time, and later ended
		/// reports stop the item once more than 9 s have passed. Example: end reported at 0 s
		/// schedules, at 5 s does nothing, at 9.5 s stops. Any other state leaves the pending flag
		/// untouched.
		/// </summary>
		private void checkStopPlayback(bool playEnded)
        {
			if (playerDataModel.PlayingState == PlayingStateType.Playing)
            {
                if(isStopPlaybackPending)
				{
                    getLogger().Debug("TVProgramsPlayer.checkStopPlayback: canceling StopPlaybackPending because PlayingState = Playing");
                    isStopPlaybackPending = false;
                }
            }
            else if(playEnded)
			{
                long currentTicks = DateTime.Now.Ticks;

                if(isStopPlaybackPending)
				{
                    long timeEllapsed = currentTicks - timeStopPlaybackPendingStarted;
                    if(timeEllapsed > timeToStopPlayback)
					{
                        getLogger().Debug("TVProgramsPlayer.checkStopPlayback: stopping playback (timeEllapsed > timeToStopPlayback)");

                        isStopPlaybackPending = false;
                        GlobalPlayerControlsDataModel.Instance.CurrentPlayList.stopCurrentItem();
                    }
                }
				else
				{
                    getLogger().Debug("TVProgramsPlayer.checkStopPlayback: scheduling StopPlaybackPending because playEnded");

                    isStopPlaybackPending = true;
                    timeStopPlaybackPendingStarted = currentTicks;
                }
            }
        }

        public void playInBrowser(TVPrograms.TVProgramItem item)
        {
            TVProgram_LivingItemDisplayData i = item.getDisplayItem() as TVProgram_LivingItemDisplayData;
            playInBrowser(i);
        }

        /// <summary>
        /// Opens the URL with the system handler via Process.Start rather than the embedded player,
        /// and only for absolute http or https addresses.
        /// </summary>
        public void playInBrowser(TVProgram_LivingItemDisplayData livingItem)
        {
		    if(livingItem == null)
                return;

            // This local hides the field, so opening in the browser leaves the play info used by
            // the embedded player unchanged.
            TVProgramsPlayInfo playInfo = BroadcastEpisodeAPI.getTVPlayInfo(livingItem.PlayableEpisodeUID);
            if (string.IsNullOrEmpty(playInfo.playableUrl))
                return;

            Uri browserUri;
            if (!Uri.TryCreate(playInfo.playableUrl, UriKind.Absolute, out browserUri)
                || (browserUri.Scheme != Uri.UriSchemeHttp && browserUri.Scheme != Uri.UriSchemeHttps))
            {
                getLogger().Warn("TVProgramsPlayer.playInBrowser: ignoring playable url that is not an http or https address");
                return;
            }

            System.Diagnostics.Process.Start(playInfo.playableUrl);
            livingItem.PlayableUrl = playInfo.playableUrl;

            // The false flag marks browser playback; startActualPlayer reports true.
            UserDataEvents.TVPrograms_PlayStarted(livingItem, false);
        }

		/// <summary>
		/// The URL last handed to the browser player.
		/// </summary>
		public string PlayingUrl { get; private set; }

		private void playUrl(string url)
		{
			PlayingUrl = url;
			// The window background brush stays off while the browser player shows video and comes
			// back in stopTVProgram.
			SkinHelper.DisableMainWindowBackgroundBrush();
			browserPlayer.play(url);
		}

		private void startTVProgram()
		{
			// Goes through the overrides so the saved values and any recording session are updated
			// as well.
			setVolume(GlobalPlayerControlsDataModel.Instance.Volume);
			setMuted(GlobalPlayerControlsDataModel.Instance.IsMuted);
            playUrl(playInfo.playableUrl);
        }

		private void stopTVProgram()
		{
            browserPlayer.stop();
            SkinHelper.EnableMainWindowBackgroundBrush();
        }

		/// <summary>
		/// Skips startActualPlayer, so no play info fetch, zoom or player-state update happens;
		/// only the global controls and the browser are set.
		/// </summary>
		public void playExternalUrl(string url, string displayName)
		{
			PlayableItem playableItem = new PlayableItem()
			{
				Headline = displayName,
				PlayerDisplayName = displayName,
				isTV = true,
                IsVideo = true,
				IsPlaying = true
			};

			GlobalPlayerControlsDataModel.Instance.setPlayingItemNEW(playableItem);
			GlobalPlayerControlsDataModel.Instance.IsMFCVideoPlayerActive = false;
			GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = true;
			GlobalPlayerControlsDataModel.Instance.PlayingVideoName = displayName;

			playUrl(url);
        }
        #endregion

        private void updateZoomInfo()
		{
            // Zoom applies only when the viewport setting is on and the play info carries zoom
            // info.
            if (TVPrograms.TVProgramsPlayerSettings.Instance.UseViewport && playInfo.zoomInfo != null)
            {
                browserPlayer.setZoomInfo(playInfo.zoomInfo);
            }
        }

        public void setZoomInState(bool zoomIn)
		{
            browserPlayer.setZoomInState(zoomIn);
        }

        protected override bool startActualPlayer(ICustomLivePlayer customLivePlayer, PlayableItem item)
        {
            TVProgram_LivingItemDisplayData livingItem = item as TVProgram_LivingItemDisplayData;

            // Items that are not living items or have no episode UID are refused before any player
            // state changes.
            if (null == livingItem || String.IsNullOrEmpty(livingItem.PlayableEpisodeUID))
                return false;

            // Must come before startTVProgram, which plays the URL from this field.
            playInfo = BroadcastEpisodeAPI.getTVPlayInfo(livingItem.PlayableEpisodeUID);
            livingItem.PlayableUrl = playInfo.playableUrl;

			// Hiding the player would send the complete browser to the back.
			// This should not happen.
			GlobalPlayerControlsDataModel.Instance.IsMFCVideoPlayerActive = false;

			startTVProgram();

            updateZoomInfo();
            // Live items hide the position slider.
            playerDataModel.IsPositionSliderVisible = !livingItem.IsLive;
            playerDataModel.setCurrentItemIsSeekable(true);
            playerDataModel.setPlayingState(PlayingStateType.Playing);
			GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = true;
			GlobalPlayerControlsDataModel.Instance.PlayingVideoName = livingItem.PlayableDisplayName;

            UserDataEvents.TVPrograms_PlayStarted(livingItem, true);

            return true;
        }

        protected override void stopActualPlayer()
        {
            stopTVProgram();
            // Stopping playback also ends any TV recording.
            stopRecording();
        }

        public override void pauseOrResumePlaying()
        {
            browserPlayer.pauseOrResumePlaying();
        }

        public override void updateTimeAndPosition()
        {
            // The browser is polled only when auto-updating is enabled; checkStopPlayback then
            // acts on the ended flag.
            if (CanAutoUpdateTimeAndPosition == true)
            {
                bool playEnded;
                browserPlayer.updateTimeAndPosition(playerDataModel, out playEnded);

                checkStopPlayback(playEnded);
            }
        }

        protected override bool canSeekTo(double seekToValue)
        {
            // Every value is accepted here; the browser's seekTo result decides success.
            return true;
        }

        protected override bool seekTo(double percent)
        {
            return browserPlayer.seekTo(percent);
        }

        public override void setMuted(bool muted)
        {
            mutedSaved = muted;

            // While recording, the browser stays unmuted at full volume and the mute goes to the
            // session; setVolume below follows the same rule.
            if (isRecording())
                captureVideoDataModel.SaveAllVideoSession.IsMuted = muted;
            else
                browserPlayer.setMuted(muted);
        }

        public override void setVolume(int volumePercent)
        {
            volumePercentSaved = volumePercent;

            if (isRecording())
                captureVideoDataModel.SaveAllVideoSession.VolumeLevel = volumePercent;
            else
                browserPlayer.setVolume(volumePercent);
        }

        #endregion

        #region ICODisturberManaged

        bool ICODisturberManaged.isDisturbing(CriticalOperationType coType)
        {
            // Starting a video session is never disturbed; other operations are disturbed only
            // while playing.
            if (coType == CriticalOperationType.CO_VideoSessionStart)
                return false;

            PlayingStateType state = playerDataModel.PlayingState;

            if (state == PlayingStateType.Playing)
                return true;
            else
                return false;
        }

        void ICODisturberManaged.onCOInitiated(CriticalOperationType coType)
        {
            if (coType == CriticalOperationType.CO_VideoSessionStart)
                return;

            // The stop is queued on the UI dispatcher and skipped while the MFC video player is
            // active.
            if (false == GlobalPlayerControlsDataModel.Instance.IsMFCVideoPlayerActive)
            {
                UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => {
                    StopCurrentPlayingItem();
                }));
            }
        }

        void ICODisturberManaged.onCOFinalized(CriticalOperationType coType)
        {
        }

        private static void StopCurrentPlayingItem()
        {
            GlobalPlayerControlsDataModel.Instance.CurrentPlayList.stopCurrentItem();
        }

        #endregion
    }

    public class TVProgramsZoomInfo
    {
        public Size browserSize;
        public Int32Rect videoRect;

        public bool hideVideoControls = true;
        public bool fullScreen = true;

        /// <summary>
        /// Nullable, so it can be left unset; the default is 500 ms.
        /// </summary>
        public int? retryFullScreenIntervalMilliSecs = 500;
    }

    public class TVProgramsPlayInfo
    {
        public TVProgramsZoomInfo zoomInfo;
        /// <summary>
        /// Empty defaults let the IsNullOrEmpty check in playInBrowser catch a missing URL.
        /// </summary>
        public string programName = String.Empty;
        public string playableUrl = String.Empty;
		public Int32Rect? viewport = null;
    }
}
