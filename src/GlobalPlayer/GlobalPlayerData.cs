/*
 * Holds the single, application-wide player state that WPF bindings and other player classes read
 * and change: the current playing item and its player, the active playlist, volume and mute,
 * shuffle and loop flags, where the video surface is hosted, and which commands are available
 * while recording. Setters raise property notifications through BindableObject and push changes on
 * to volume listeners, the current item player or the playlist. The video host methods move one
 * shared host control between five registered placeholders and resize the main window on the way.
 * initVideoPlayerGUI must run before video is shown. PlayerCommandState is a separate flag holder
 * that raises one untyped change event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using BelsaTra.RSControls;
using BelsaTra.Utils;
using System.ComponentModel;
using ManagedInterfaces;
using log4net;
using BelsaTra.Utils.Configuration;
using IxroVex;
using SolneTor;
using ManagedConfig;
using System.Windows.Input;
using Capture;

namespace GlobalPlayer
{
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    public class GlobalPlayerControlsDataModel : BindableObject
    {
        /// <summary>
        /// Builds the singleton before any static member is used, then registers its key handler
        /// with WPFWindow so media keys reach HandleKey. The HTML-controls flag is set after
        /// construction, so the constructor still sees it false.
        /// </summary>
        static GlobalPlayerControlsDataModel()
        {
            Instance = new GlobalPlayerControlsDataModel();
            WPFWindow.MediaKeyHandler = Instance.mediaKeyHandler;
            Instance.HideTVHtmlVideoControls = true;
        }

        /// <summary>
        /// Protected, so only the static constructor or a subclass creates an instance. The
        /// subscription keeps the recording and transport availability properties in step with the
        /// displayed item.
        /// </summary>
        protected GlobalPlayerControlsDataModel()
        {
            GlobalItemDisplayDataModel.Instance.ItemDisplayContentChanged += OnItemDisplayContentChanged;
        }

        private void OnItemDisplayContentChanged(object sender, EventArgs e)
        {
            onItemDisplayContentChanged();
        }

        #region setup player
        /// <summary>
        /// Reads and writes the shared TV configuration rather than a field here, so it takes
        /// effect in get_ItemPlayer at once without a notification.
        /// </summary>
        public bool PlayTVInIE
        {
            get { return TVProgramsConfig.Instance.PlayTVInIE; }
            set { TVProgramsConfig.Instance.PlayTVInIE = value; }
        }

        public bool HideTVHtmlVideoControls { get; set; }
        #endregion

        public static GlobalPlayerControlsDataModel Instance { get; private set; }
        private IVideoPlayerHost videoPlayerHost;
        
        private bool isMFCVideoPlayerActive = false;
        public bool IsMFCVideoPlayerActive
        {
            get { return isMFCVideoPlayerActive; }
            set { SetAndNotify(ref isMFCVideoPlayerActive, value, nameof(IsMFCVideoPlayerActive)); }
        }

        /// <summary>
        /// Counts nested "in progress" marks: setting true adds one and setting false takes one
        /// away, so two true sets followed by one false leave 1 and the getter still reports true.
        /// Setting false at zero takes the count below zero, so it then needs more than one true
        /// before it reads true again.
        /// </summary>
        private int isPlayCommandInProgress = 0;	// counting integer, not bool!
		public bool IsPlayCommandInProgress
        {
            get { return isPlayCommandInProgress > 0; }
            set { if (value) isPlayCommandInProgress++; else isPlayCommandInProgress--; 
                Logger.Instance().WriteLog(LogLevels.VERBOSE, "GLOBAL PLAYER set IsPlayCommandInProgress to " + value.ToString() + ", remains " + isPlayCommandInProgress);
            }
        }

        //---------------------------------------------------------------------------
        private DispatcherTimer updateTimer = null;
        /// <summary>
        /// Creates and starts the timer only once; later calls do nothing. Ticks run on the
        /// dispatcher thread every 500 ms.
        /// </summary>
        public void startUpdateTimer()
        {
            if (updateTimer == null)
            {
                updateTimer = new DispatcherTimer();
                updateTimer.Interval = TimeSpan.FromMilliseconds(500);
                updateTimer.Tick += new EventHandler(updateTimer_Tick);
                updateTimer.Start();
            }
        }

        /// <summary>
        /// Asks the player that serves the current item to refresh its time and position, but only
        /// while that item is playing.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if (CurrentPlayingItem.IsPlaying)
            {
                getCurrentItemPlayer().updateTimeAndPosition();
            }
        }

        //---------------------------------------------------------------------------
        protected PlayableItem currentPlayingItem = PlayableItem.DummyItem;

        /// <summary>
        /// Returns true only when the item actually changes. The old item is stopped through the
        /// current playlist before the switch. CurrentPlayerDataModel is then taken from whichever
        /// player get_ItemPlayer picks for the new item, so bindings follow the right player.
        /// Passing the same item again changes nothing and returns false.
        /// </summary>
        public bool setPlayingItemNEW(PlayableItem newItem)
        {
            bool result = false;
            if (newItem == null)
            {
                newItem = PlayableItem.DummyItem;
            }
            if (currentPlayingItem != newItem)
            {
                result = true;
                if (currentPlayingItem.IsPlaying)
                {
                    CurrentPlayList.stopCurrentItem();
                }
                currentPlayingItem = newItem;
                CurrentPlayerDataModel = get_ItemPlayer(newItem).getPlayerDataModel();
                Logger.Instance().WriteLog(LogLevels.VERBOSE, "GLOBAL PLAYER new CurrentPlayingItem is " + currentPlayingItem.Id4Logging);
                Notify("CurrentPlayingItem");
                onDisplayOrPlayingItemChanged();
            }
            return result;
        }

        public virtual PlayableItem CurrentPlayingItem
        {
            get { return currentPlayingItem; }
        }

        public void onDisplayOrPlayingItemChanged()
        {
            Notify("DisplayCurrentPlayingAsButton");
        }

        /// <summary>
        /// In connected mode the current-playing display shows as a button only while video plays,
        /// and in any other mode it always shows as a button. IsPlayingVideo's setter raises this
        /// property's notification as well.
        /// </summary>
        public bool DisplayCurrentPlayingAsButton 
        { 
            get 
            {
                if (ItemDisplayAndPlayerBusinessLogic.isConnectedMode())
                {
                    return IsPlayingVideo;
                }
                return true;
            } 
        }

        PlayList currentPlayList = new PlayList();
        public PlayList CurrentPlayList
        {
            get { return currentPlayList; }
            // When the list changes, the old list's item is stopped without touching
            // currentPlayingItem, and the old list's PropertyChanged handler is removed. The new
            // list gets the handler and refreshes its button states before CanPlayPrevious and
            // CanPlayNext are re-announced. A null value is accepted and only unhooks the old
            // list.
            set
            {
                if (currentPlayList != value)
                {
                    if (currentPlayList != null)
                    {
                        currentPlayList.stopCurrentItem_dontchangecurrentplayingitem();
                        currentPlayList.PropertyChanged -= CurrentPlayList_PropertyChanged;
                    }
                    currentPlayList = value;
                    if (value != null)
                    {
                        value.PropertyChanged += CurrentPlayList_PropertyChanged;
                        value.updateNextAndPrevButtonsState();
                    }
                    Notify("CurrentPlayList");
                    Notify("CanPlayPrevious");
                    Notify("CanPlayNext");
                }
            }
        }

        /// <summary>
        /// Forwards only the two navigation properties, so bindings to this model's CanPlayPrevious
        /// and CanPlayNext (which also fold in recording) refresh when the list's own values
        /// change.
        /// </summary>
        void CurrentPlayList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CanPlayPrevious") Notify("CanPlayPrevious");
            else if (e.PropertyName == "CanPlayNext") Notify("CanPlayNext");
        }

        public ItemPlayerBase getCurrentItemPlayer()
        {
            return get_ItemPlayer(currentPlayingItem);
        }

        /// <summary>
        /// Chooses the player by item kind, checked in order: the Radio_LivingItemDisplayData type
        /// goes first, then TV items unless PlayTVInIE is set, and everything else goes to the live
        /// player. item must not be null, because item.isTV is read on it.
        /// </summary>
        public ItemPlayerBase get_ItemPlayer(PlayableItem item)
        {
            if (item is Radio_LivingItemDisplayData)
                return PlayList.AutoRipPlayerInstance;
            if (item.isTV && !PlayTVInIE)
                return TVProgramsPlayer.Instance;
            return PlayList.LivePlayerInstance;
        }

        /// <summary>
        /// Changes the list only when oldPlaylist is the current one and a new list is given. It
        /// writes the field directly instead of going through CurrentPlayList, so the old list's
        /// item is not stopped and the PropertyChanged handler stays on the old list rather than
        /// the new one. Only CurrentPlayList is re-announced.
        /// </summary>
        public void replacePlaylists(PlayList oldPlaylist, PlayList newPlaylist)
        {
            if ( (currentPlayList == oldPlaylist) && (newPlaylist != null) )
            {
                currentPlayList = newPlaylist;
                currentPlayList.updateNextAndPrevButtonsState();
                Notify("CurrentPlayList");
            }
        }

        //---------------------------------------------------------------------------
        PlayerDataModel currentPlayerDataModel = new PlayerDataModel("DummyPlayerDataModel");
        public PlayerDataModel CurrentPlayerDataModel
        {
            get { return currentPlayerDataModel; }
            set
            {
                if (currentPlayerDataModel != value)
                {
                    currentPlayerDataModel = value;
                    Notify("CurrentPlayerDataModel");
                }
            }
        }

        //---------------------------------------------------------------------------
        private List<IVolumeControlListener> volumeControlsListeners = new List<IVolumeControlListener>();

        /// <summary>
        /// Pushes the current mute and volume into the listener at once, so a control added late
        /// starts in step with the model.
        /// </summary>
        public void addVolumeControlListener(IVolumeControlListener listener)
        {
            volumeControlsListeners.Add(listener);
            listener.setMuted(isMuted);
            listener.setVolume(volume);
        }

        /// <summary>
        /// Removing a listener that was never added does nothing, because List.Remove just returns
        /// false.
        /// </summary>
        public void removeVolumeControlListener(IVolumeControlListener listener)
        {
            volumeControlsListeners.Remove(listener);
        }

        //---------------------------------------------------------------------------
        private bool isMuted = false;

        public bool IsMuted
        {
            get { return isMuted; }
            // Acts only on a real change: it notifies, updates every volume listener, then updates
            // the player of the current item. Setting the same value twice sends nothing.
            set
            {
                if (isMuted != value)
                {
                    isMuted = value;
                    Notify("IsMuted");
                    foreach (var listener in volumeControlsListeners) listener.setMuted(isMuted);
                    getCurrentItemPlayer().setMuted(isMuted);
                }
            }
        }

        //---------------------------------------------------------------------------
        private int volume = 50;

        public int Volume
        {
            get { return volume; }
            // Accepts only a changed value from 0 to 100; anything else is ignored silently. At
            // 100, VolumeUp asks for 102, which is rejected, so the volume stays at 100. A valid
            // change also unmutes, and that goes through IsMuted, so listeners and the player get
            // setMuted only if the model was muted.
            set
            {
                if (volume != value && value >= 0 && value <= 100)
                {
                    volume = value;
                    Notify("Volume");
                    foreach (var listener in volumeControlsListeners) listener.setVolume(volume);
                    getCurrentItemPlayer().setVolume(volume);
                    IsMuted = false;
                }
            }
        }

        //---------------------------------------------------------------------------
        public void InitializeVolume(int volumePercent, bool muted)
        {
            volume = volumePercent;
            isMuted = muted;
            foreach (var listener in volumeControlsListeners)
            {
                listener.setMuted(isMuted);
                listener.setVolume(volume);
            }
        }

        //---------------------------------------------------------------------------
        // This is the basic idea: if the shuffle flag indicates shuffle, then we check
        // the playlist if we should do shuffling.
        // The shuffle flag is changed by the loop play state (LoopPlayMode)
        private bool isShuffleOn = false;

        /// <summary>
        /// Shuffle applies only when both the model flag and the current playlist's CanShuffle are
        /// true.
        /// </summary>
        public bool UseShuffle()
        {
            if (IsShuffleOn && CurrentPlayList.CanShuffle)
            {
                return true;
            }
            return false;
        }

        public bool IsShuffleOn
        {
            get { return isShuffleOn; }
            // Refreshes the playlist's next and previous button states, because whether a next or
            // previous item exists can depend on shuffle.
            set
            {
                if (isShuffleOn != value)
                {
                    isShuffleOn = value;
                    Notify("IsShuffleOn");
                    CurrentPlayList.updateNextAndPrevButtonsState();
                }
            }
        }

        private LoopPlayMode loopPlayState = LoopPlayMode.NoLoop;
        public LoopPlayMode LoopPlayState
        {
            get { return loopPlayState; }
            // The playlist button refresh runs on every set, even when SetAndNotify finds the
            // value unchanged.
            set
            {
                SetAndNotify(ref loopPlayState, value, nameof(LoopPlayState));
                CurrentPlayList.updateNextAndPrevButtonsState();
            }
        }

        //---------------------------------------------------------------------------
        private bool isPlayingVideo = false;
        public bool IsPlayingVideo
        {
            get { return isPlayingVideo; }
            // Only a real change, reported by SetAndNotify, moves the video.
            // showOrHideVideoInHolder is queued on the UI dispatcher and reads
            // currentVideoHostState when it runs, not when it is queued, while the captured value
            // decides show or hide.
            set
            {
                if (SetAndNotify(ref isPlayingVideo, value, nameof(IsPlayingVideo), nameof(DisplayCurrentPlayingAsButton)))
                {
                    UIDispatcher.BeginInvoke( () => { showOrHideVideoInHolder(currentVideoHostState, value); } );
                }
            }
        }

        /// <summary>
        /// MainTab and Miniplayer both count as embedded. Which of the two is used is decided by
        /// tormeraMainWindowShowsTabsOnly.
        /// </summary>
        public bool IsVideoEmbedded
        {
            get { return currentVideoHostState == VideoHostState.MainTab || currentVideoHostState == VideoHostState.Miniplayer; }
        }
        //---------------------------------------------------------------------------
        public bool IsVideoDetached
        {
            get { return currentVideoHostState == VideoHostState.Detached; }
        }

        //---------------------------------------------------------------------------
        public bool IsVideoFullScreen
        {
            get { return currentVideoHostState == VideoHostState.FullScreen; }
        }
        //---------------------------------------------------------------------------
        public bool isVideoDetachedOrFullScreen(VideoHostState state)
        {
            return state == VideoHostState.Detached || state == VideoHostState.FullScreen;
        }

        //---------------------------------------------------------------------------
        public bool IsItemDisplayOnlyMode
        {
            get { return currentVideoHostState == VideoHostState.ItemDisplayOnlyMode; }
        }

        private bool isForceHideVideoWindow = false;
        public bool IsForceHideVideoWindow
        {
            get { return isForceHideVideoWindow; }
            set { isForceHideVideoWindow = value;}
        }
        
        
        //---------------------------------------------------------------------------
        public void setVideoWindowSize(VideoWindowSize size)
        {
            if (!IsPlayingVideo) return;
            switch (size)
            {
                case VideoWindowSize.X1:
                    // this means, the videp will be displayed according to the aspect ratio
                    IsVideoSizeBound = true;
                    VideoSizeFactor = 1;
                    break;
                case VideoWindowSize.X2:
                    IsVideoSizeBound = true;
                    VideoSizeFactor = 2;
                    break;
                default:
                    break;
            }
        }

        //---------------------------------------------------------------------------
        Size detachedVideoSize = new Size(0,0);
        /// <summary>
        /// Adjust listeners are told only when the size really changes and the video size is bound
        /// to the window.
        /// </summary>
        public Size DetachedVideoSize 
        {
            get { return detachedVideoSize; }
            set 
            {
                if (detachedVideoSize != value)
                {
                    detachedVideoSize = value;
                    if (isVideoSizeBound) raiseAdjustVideoWindowEvent();
                }
            }
        }

        private bool isVideoSizeBound = true;
        public bool IsVideoSizeBound
        {
            get { return isVideoSizeBound; }
            set
            {
                if (isVideoSizeBound != value)
                {
                    isVideoSizeBound = value;
                }
            }
        }

        int videoSizeFactor = 1;
        /// <summary>
        /// Unlike DetachedVideoSize, this raises the adjust event on every set while bound, even
        /// when the factor is unchanged, so setVideoWindowSize always triggers a re-layout.
        /// </summary>
        public int VideoSizeFactor 
        {
            get { return videoSizeFactor; }
            set 
            {
                videoSizeFactor = value;
                if (isVideoSizeBound) raiseAdjustVideoWindowEvent();
            }
        }

        //---------------------------------------------------------------------------
        private string playingVideoName = "";
        public string PlayingVideoName
        {
            get { return playingVideoName; }
            set
            {
                if (value != playingVideoName)
                {
                    playingVideoName = value;
                    Notify("PlayingVideoName");
                }
            }
        }

        /// <summary>
        /// -1 is the starting value before any state has been reported. The numbers are passed
        /// through as given and are not interpreted here.
        /// </summary>
        private int playingVideoState = -1;
        public int PlayingVideoState
        {
            get { return playingVideoState; }
            set
            {
                if (value != playingVideoState)
                {
                    playingVideoState = value;
                    Notify("PlayingVideoState");
                }
            }
        }

        //---------------------------------------------------------------------------
        public Rect rectVideoWindow =  new Rect(0, 0, 0, 0);

        //----------- event mechanism ---------------------------------------------
        event EventHandler AdjustVideoWindowEvent;

        /// <summary>
        /// The first subscriber creates the delegate; later ones are added while locking the
        /// current delegate instance. Removing when there are no subscribers does nothing. Invoked
        /// through raiseAdjustVideoWindowEvent on size, factor or placeholder changes.
        /// </summary>
        public event EventHandler OnAdjustVideoWindow
        {
            add
            {
                if (AdjustVideoWindowEvent != null)
                {
                    lock (AdjustVideoWindowEvent)
                    {
                        AdjustVideoWindowEvent += value;
                    }
                }
                else
                {
                    AdjustVideoWindowEvent = new EventHandler(value);
                }
            }
            remove
            {
                if (AdjustVideoWindowEvent != null)
                {
                    lock (AdjustVideoWindowEvent)
                    {
                        AdjustVideoWindowEvent -= value;
                    }
                }
            }
        }

        void raiseAdjustVideoWindowEvent()
        {
            if (AdjustVideoWindowEvent != null)
                AdjustVideoWindowEvent(this, new EventArgs());
        }

        //----------- event mechanism ---------------------------------------------
        event EventHandler ForceHideVideoWindowEvent;

        /// <summary>
        /// Works like OnAdjustVideoWindow. The event is raised only through
        /// raiseForceHideVideoWindowEvent, and IsForceHideVideoWindow is neither set nor read along
        /// that path.
        /// </summary>
        public event EventHandler OnForceHideVideoWindowEvent
        {
            add
            {
                if (ForceHideVideoWindowEvent != null)
                {
                    lock (ForceHideVideoWindowEvent)
                    {
                        ForceHideVideoWindowEvent += value;
                    }
                }
                else
                {
                    ForceHideVideoWindowEvent = new EventHandler(value);
                }
            }
            remove
            {
                if (ForceHideVideoWindowEvent != null)
                {
                    lock (ForceHideVideoWindowEvent)
                    {
                        ForceHideVideoWindowEvent -= value;
                    }
                }
            }
        }

        public void raiseForceHideVideoWindowEvent()
        {
            if (ForceHideVideoWindowEvent != null)
                ForceHideVideoWindowEvent(this, new EventArgs());
        }


        //----------- event mechanism ---------------------------------------------
        event EventHandler PopToFrontEvent;

        /// <summary>
        /// Same add and remove pattern as the other events here. It is raised only by
        /// raisePopToFrontEvent, which is public.
        /// </summary>
        public event EventHandler OnPopToFront
        {
            add
            {
                if (PopToFrontEvent != null)
                {
                    lock (PopToFrontEvent)
                    {
                        PopToFrontEvent += value;
                    }
                }
                else
                {
                    PopToFrontEvent = new EventHandler(value);
                }
            }
            remove
            {
                if (PopToFrontEvent != null)
                {
                    lock (PopToFrontEvent)
                    {
                        PopToFrontEvent -= value;
                    }
                }
            }
        }

        public void raisePopToFrontEvent()
        {
            if (PopToFrontEvent != null)
                PopToFrontEvent(this, new EventArgs());
        }

        /// <summary>
        /// The starting placement depends on the player type: ItemDisplayOnlyMode when
        /// IsTormeraTVPlayer is set, otherwise Miniplayer. initVideoPlayerGUI puts the host control
        /// into whichever holder this names.
        /// </summary>
        VideoHostState currentVideoHostState = TormeraInfo.Instance.IsTormeraTVPlayer ? 
                VideoHostState.ItemDisplayOnlyMode : VideoHostState.Miniplayer;

        /// <summary>
        /// Filled only by initVideoPlayerGUI. Until then showOrHideVideoInHolder finds no key and
        /// does nothing.
        /// </summary>
        Dictionary<VideoHostState, IVideoPlayerUserControl> videoPlaceHolders = new Dictionary<VideoHostState, IVideoPlayerUserControl>();

        /// <summary>
        /// Registers the five placeholders by state and puts the shared host control into the
        /// holder for the current state. Unless IsTormeraTVPlayer is set, it then checks that the
        /// host's visual root is the application's main window. If it is not, it logs both roots'
        /// types and throws, so the rest of start-up stops there.
        /// </summary>
        public void initVideoPlayerGUI(IVideoPlayerHost videoPlayerHost,
            IVideoPlayerUserControl videoPlaceholderMain, IVideoPlayerUserControl videoPlaceholderMP, 
            IVideoPlayerUserControl videoPlaceholder_ItemDisplayOnlyMode,
            IVideoPlayerUserControl videoPlaceHolderDetached, IVideoPlayerUserControl videoPlaceHolderFullScreen)
        {
            this.videoPlayerHost = videoPlayerHost;
            videoPlaceHolders[VideoHostState.MainTab] = videoPlaceholderMain;
            videoPlaceHolders[VideoHostState.Miniplayer] = videoPlaceholderMP;
            videoPlaceHolders[VideoHostState.ItemDisplayOnlyMode] = videoPlaceholder_ItemDisplayOnlyMode;
            videoPlaceHolders[VideoHostState.Detached] = videoPlaceHolderDetached;
            videoPlaceHolders[VideoHostState.FullScreen] = videoPlaceHolderFullScreen;
            videoPlaceHolders[currentVideoHostState].VideoPlaceHolder.Children.Add(videoPlayerHost.getParentControl());
            if (!TormeraInfo.Instance.IsTormeraTVPlayer)
            {
                DependencyObject visualRoot = GUIUtils.FindVisualRoot(videoPlayerHost.getParentControl());
                if (visualRoot != Application.Current.MainWindow)
                {
                    String dd = WpfDebuggingUtils.GetName(visualRoot);
                    ILog log = LogManager.GetLogger("MAIN");
                    log.FatalFormat("videoHost not initialized properly!");
                    log.FatalFormat("  typeof(visualRoot)='{0}' but should be 'MainWindow'", visualRoot.GetType().Name);
                    DependencyObject placeHolderRoot = GUIUtils.FindVisualRoot(videoPlaceHolders[currentVideoHostState].VideoPlaceHolder);
                    log.FatalFormat("  typeof(VideoPlaceHolder)='{0}' but should be 'MainWindow'", placeHolderRoot.GetType().Name);
                    throw new Exception("videoHost not initialized properly");
                }
            }
        }

        /// <summary>
        /// Chooses between MainTab and Miniplayer whenever the video goes back to embedded mode; it
        /// starts as the IsTormeraTVPlayer flag.
        /// </summary>
        bool tormeraMainWindowShowsTabsOnly = TormeraInfo.Instance.IsTormeraTVPlayer;

        /// <summary>
        /// The flag is always stored, but the video moves only when it is already embedded. For
        /// example, Miniplayer with showVideoInTabsOnly true moves to MainTab. Detached,
        /// full-screen or item-display-only video stays where it is and picks up the flag on its
        /// next setEmbeddedMode.
        /// </summary>
        public void onMainWndFoldingStateChanged(bool showVideoInTabsOnly)
        {
            tormeraMainWindowShowsTabsOnly = showVideoInTabsOnly;
            if ((currentVideoHostState == VideoHostState.MainTab) || 
                (VideoHostState.Miniplayer == currentVideoHostState ) )
            {
                VideoHostState storedVideoHostState = showVideoInTabsOnly ? 
                    VideoHostState.MainTab : VideoHostState.Miniplayer;
                if (storedVideoHostState != currentVideoHostState) updateVideoPlayerLocation(storedVideoHostState);
            }
        }

        /// <summary>
        /// Only one holder can hold the host control at a time, so the add is skipped when the
        /// holder already has children. Hiding clears every child of the holder. In both cases the
        /// holder's visibility is set and adjust listeners are asked to re-layout.
        /// </summary>
        private void showOrHideVideoInHolder(VideoHostState videoHostState, bool show)
        {
            if (videoPlaceHolders.ContainsKey(videoHostState))
            {
                IVideoPlayerUserControl videoPlaceHolder = videoPlaceHolders[videoHostState];
                if (show)
                {
                    if (videoPlaceHolder.VideoPlaceHolder.Children.Count == 0)
                        videoPlaceHolder.VideoPlaceHolder.Children.Add(videoPlayerHost.getParentControl());
                }
                else 
                {
                    if (videoPlaceHolder.VideoPlaceHolder.Children.Count > 0)
                        videoPlaceHolder.VideoPlaceHolder.Children.Clear();
                }
                videoPlaceHolder.setVisible(show);

                raiseAdjustVideoWindowEvent();
            }
        }

        public void setEmbeddedMode()
        {
            updateVideoPlayerLocation(tormeraMainWindowShowsTabsOnly ? VideoHostState.MainTab : VideoHostState.Miniplayer);

        }

        public void setDetachedMode()
        {
            updateVideoPlayerLocation(VideoHostState.Detached);
        }

        public void setFullScreenMode()
        {
            initStatesForFullScreen();
            updateVideoPlayerLocation(VideoHostState.FullScreen);
        }

        public void setItemDisplayOnlyMode()
        {
            updateVideoPlayerLocation(VideoHostState.ItemDisplayOnlyMode);
        }

        /// <summary>
        /// Starts as ItemDisplayOnlyMode. If the model starts in that mode, toggling asks to move
        /// to the state it is already in, which updateVideoPlayerLocation ignores.
        /// </summary>
        VideoHostState videoHostStateBeforeItemDisplayOnly = VideoHostState.ItemDisplayOnlyMode;

        /// <summary>
        /// Remembers the current state before entering item-display-only mode, so a second toggle
        /// returns to it.
        /// </summary>
        public void toggleItemDisplayOnlyMode()
        {
            if (IsItemDisplayOnlyMode)
            {
                updateVideoPlayerLocation(videoHostStateBeforeItemDisplayOnly);
            }
            else
            {
                videoHostStateBeforeItemDisplayOnly = currentVideoHostState;
                setItemDisplayOnlyMode();
            }
        }

        /// <summary>
        /// Keeps the main window's Topmost value from the moment it last left item-display-only
        /// mode; it is put back when that mode is entered again. It starts as false.
        /// </summary>
        bool isPinnedInItemDisplayOnly = false;
        /// <summary>
        /// The main window's minimum size in units divided by the zoom factor, stored on entering
        /// item-display-only mode so it can be restored later at the zoom factor then in force.
        /// </summary>
        Size minSize_Tormera = new Size();

        /// <summary>
        /// Does nothing when the state does not change. The old holder is always emptied first, and
        /// the new one is filled only while video plays. The window is repositioned on entering
        /// item-display-only mode, on leaving it, and on leaving full screen that had been entered
        /// from it. The new state must be stored before the four placement properties are announced
        /// and before the target rect is chosen.
        /// </summary>
        void updateVideoPlayerLocation(VideoHostState newVideoHostState)
        {
            if (currentVideoHostState != newVideoHostState)
            {
                // Item-display-only mode may have pinned the window on top. That pin is saved here
                // and cleared, so the other layouts never stay topmost.
                if (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode)
                {
                    isPinnedInItemDisplayOnly = Application.Current.MainWindow.Topmost;
                    Application.Current.MainWindow.Topmost = false;
                }
                showOrHideVideoInHolder(currentVideoHostState, false);
                double dpiZoomFactor = GUIUtils.GetZoomFactor();
                bool setWindowPos = false;
                if (newVideoHostState == VideoHostState.ItemDisplayOnlyMode)
                {
                    setWindowPos = true;
                    // Divides by the zoom factor so the value can be multiplied back later. With
                    // zoom 1.25 and MinWidth 1000, 800 is stored, and 1000 comes back on restore.
                    minSize_Tormera.Width = Application.Current.MainWindow.MinWidth / dpiZoomFactor;
                    minSize_Tormera.Height = Application.Current.MainWindow.MinHeight / dpiZoomFactor;
                }
                else if (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode ||
                        (currentVideoHostState == VideoHostState.FullScreen && IsVideoBeforeFullScreenItemDisplayOnly)  )
                {
                    setWindowPos = true;
                }
                currentVideoHostState = newVideoHostState;
                Notify("IsVideoEmbedded");
                Notify("IsVideoDetached");
                Notify("IsItemDisplayOnlyMode");
                Notify("IsVideoFullScreen");
                if (IsPlayingVideo)
                {
                    showOrHideVideoInHolder(newVideoHostState, true);
                }
                if (setWindowPos)
                {
                    Rect rect;
                    if (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode)
                    {
                        rect = MainWndStatus.Instance.MainWndItemDisplayOnlyRect.ZoomRect(dpiZoomFactor, false);

                        // Item-display-only mode has its own minimum size: 600 wide, and the
                        // height taken from the item display model, both scaled by the current
                        // zoom factor.
                        Application.Current.MainWindow.MinWidth = 600 * dpiZoomFactor;
                        Application.Current.MainWindow.MinHeight = GlobalItemDisplayDataModel.Instance.MinHeightForItemDisplayOnly * dpiZoomFactor;
                    }
                    else
                    {
                        rect = MainWndStatus.Instance.MainWndRect.ZoomRect(dpiZoomFactor, false);

                        Application.Current.MainWindow.MinWidth = minSize_Tormera.Width * dpiZoomFactor;
                        Application.Current.MainWindow.MinHeight = minSize_Tormera.Height * dpiZoomFactor;
                    }
                    Application.Current.MainWindow.SetWindowPosition(rect);
                }
                if (newVideoHostState == VideoHostState.ItemDisplayOnlyMode)
                {
                    // At least under Win10/small interface, the video seems to popup but the mainWindow stays behind. 
                    // Re-doing topmost with same value in fact brings the window back to top, but under win10/Small Interface the player-window seems to
                    // remain on top. Caused by the special handling of detached reactivation on win10?
                    // That's why we re-init at a safe low priority asynchronously after initializing the player
                    UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (System.Action)(() => Application.Current.MainWindow.Topmost = isPinnedInItemDisplayOnly));
                }
            }
        }


        /// <summary>
        /// Applies a new minimum height only in item-display-only mode. Other modes keep their own
        /// minimum so it is not overwritten.
        /// </summary>
        public void UpdateItemDisplayOnlyWindowMinHeightBecauseOfEditing(double minHeightForItemDisplay)
        {
            if (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode)
            {
                double dpiZoomFactor = GUIUtils.GetZoomFactor();
                Application.Current.MainWindow.MinHeight = minHeightForItemDisplay * dpiZoomFactor;
            }
        }


        /// <summary>
        /// Must run before the switch to full screen, because it records which mode came before;
        /// setFullScreenMode calls it first. When it is called while already in full screen, all
        /// three flags become false and restoreFromFullScreen then does nothing.
        /// </summary>
        public void initStatesForFullScreen()
        {
            IsVideoBeforeFullScreenInMain = (currentVideoHostState == VideoHostState.MainTab || currentVideoHostState == VideoHostState.Miniplayer);
            IsVideoBeforeFullScreenDetached = (currentVideoHostState == VideoHostState.Detached);
            IsVideoBeforeFullScreenItemDisplayOnly = (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode);
        }

        /// <summary>
        /// Checks the three flags in order. Embedded returns through setEmbeddedMode, so it lands
        /// in MainTab or Miniplayer according to the current folding flag rather than the exact
        /// earlier holder.
        /// </summary>
        public void restoreFromFullScreen()
        { 
            if (IsVideoBeforeFullScreenInMain)
            {
                setEmbeddedMode();
            }
            else if (IsVideoBeforeFullScreenDetached)
            {
                setDetachedMode();
            }
            else if (IsVideoBeforeFullScreenItemDisplayOnly)
            {
                setItemDisplayOnlyMode();
            }
        }


        public void toggleFullScreen()
        {
            if (IsVideoFullScreen) restoreFromFullScreen();
            else setFullScreenMode();
        }

        public bool IsVideoBeforeFullScreenInMain { get; private set; }
        //---------------------------------------------------------------------------
        public bool IsVideoBeforeFullScreenDetached { get; private set; }
        //---------------------------------------------------------------------------
        public bool IsVideoBeforeFullScreenItemDisplayOnly { get; private set; }

        public PlayerCommandState PlayerCommandState { get; } = new PlayerCommandState();

        private void mediaKeyHandler(KeyEventArgs e)
        {
            e.Handled = HandleKey(e.Key);
        }

        /// <summary>
        /// Returns true for the keys it handles, and mediaKeyHandler copies that into
        /// KeyEventArgs.Handled. Volume keys go through Volume, so a step of 2 outside 0 to 100 is
        /// ignored (volume 1 minus 2 gives -1 and stays 1). Play/pause plays when a play can run
        /// and pauses otherwise.
        /// </summary>
        public bool HandleKey(Key key)
        {
            bool result = true;
            switch (key)
            {
                case Key.VolumeMute:
                    IsMuted = !IsMuted;
                    break;
                case Key.VolumeDown:
                    Volume -= 2;
                    break;
                case Key.VolumeUp:
                    Volume += 2;
                    break;
                case Key.MediaNextTrack:
                    PlayerControlCommands.Next();
                    break;
                case Key.MediaPreviousTrack:
                    PlayerControlCommands.Previous();
                    break;
                case Key.MediaStop:
                    PlayerControlCommands.Stop();
                    break;
                case Key.MediaPlayPause:
                    if (PlayerControlCommands.CanExecutePlay()) 
                        PlayerControlCommands.Play(); 
                    else 
                        PlayerControlCommands.Pause();
                    break;
                default:
                    result = false; break;
            }
            return result;
        }

        protected bool nextEnabled = false;
        protected bool previousEnabled = false;
        /// <summary>
        /// Stores the server-provided availability and passes it to the playlist, so
        /// UpdateNextPrev_FromStoredResult can apply the same pair again later.
        /// </summary>
        public void UpdateNext_Prev(bool next, bool prev)
        {
            nextEnabled = next;
            previousEnabled = prev;
            CurrentPlayList.updateNextAndPrevButtonsStateFromServerResponse(nextEnabled, previousEnabled);
        }

        /// <summary>
        /// Re-applies the last stored pair to the playlist that is current at call time; before any
        /// UpdateNext_Prev call both are false.
        /// </summary>
        public void UpdateNextPrev_FromStoredResult()
        {
            CurrentPlayList.updateNextAndPrevButtonsStateFromServerResponse(nextEnabled, previousEnabled);
        }

        /// <summary>
        /// All four transport availability properties below are forced to false while recording.
        /// They are re-announced by onItemDisplayContentChanged and onRecordingStateChanged, and
        /// CanPlayPrevious and CanPlayNext also by playlist changes.
        /// </summary>
        public bool CanPlayPrevious
        { 
            get
            {
                return CurrentPlayList.CanPlayPrevious && !IsRecording;
            }
        }

        public bool CanStartPlay 
        { 
            get 
            { 
                return GlobalItemDisplayDataModel.Instance.CurrentDisplayItem.CanStartPlay && !IsRecording;
            }
        }

        public bool IsPauseAllowed 
        {
            get
            {
                return CurrentPlayerDataModel.IsPauseAllowed && !IsRecording;
            }
        }
       
        public bool CanPlayNext 
        { 
            get 
            { 
                return CurrentPlayList.CanPlayNext && !IsRecording;
            }
        }

        public void onItemDisplayContentChanged()
        {
            Notify(nameof(IsVisibleStartRecording));
            Notify(nameof(CanPlayPrevious));
            Notify(nameof(CanStartPlay));
            Notify(nameof(IsPauseAllowed));
            Notify(nameof(CanPlayNext));
        }

        /// <summary>
        /// The recording-dependent properties are announced before VideoSession is replaced, so
        /// handlers for that first batch still see the previous session. VideoSession and the
        /// performance monitor visibility come after it.
        /// </summary>
        public void onRecordingStateChanged(ISaveAllVideoSession videoSession)
        {
            Notify(nameof(IsRecording));
            Notify(nameof(IsVisibleStartRecording));
            Notify(nameof(IsEnabledStartRecording));
            Notify(nameof(IsVisibleStopRecording));
            Notify(nameof(CanPlayPrevious));
            Notify(nameof(CanStartPlay));
            Notify(nameof(IsPauseAllowed));
            Notify(nameof(CanPlayNext));
            VideoSession = videoSession;
            Notify(nameof(VideoSession));
            onPerformanceMonitorStateChanged();
        }

        private void onPerformanceMonitorStateChanged() 
        {
            Notify(nameof(IsVisiblePerformanceMonitor));
            Notify(nameof(IsVisibleShowPerformanceMonitor));
        }

        /// <summary>
        /// Recording is offered only for TV items, judged by the item currently displayed and not
        /// by the one playing.
        /// </summary>
        public bool CanRecordCurrentItem
        {
            get
            {
                return GlobalItemDisplayDataModel.Instance.CurrentDisplayItem.isTV;
            }
        }

        public bool IsRecording
        {
            get
            {
                return TVProgramsPlayer.Instance.isRecording();
            }
        }

        public bool IsVisibleStartRecording
        {
            get
            {
                // Shown only when nothing is recording, the displayed item is TV, and
                // IsComputerBuild2019 is not set; IsEnabledStartRecording separately decides
                // whether it can be pressed.
                return !IsRecording && CanRecordCurrentItem && ! TormeraInfo.Instance.IsComputerBuild2019;
            }
        }

        public bool IsEnabledStartRecording
        {
            get
            {
                return TVProgramsPlayer.Instance.canStartRecording() && ! TormeraInfo.Instance.IsComputerBuild2019;
            }
        }

        public bool IsVisibleStopRecording
        {
            get
            {
                return IsRecording;
            }
        }

        public ISaveAllVideoSession VideoSession { get; private set; }
        
        private bool _showPerformanceMonitor = false;
        /// <summary>
        /// The monitor shows only while recording and after showPerformanceMonitor(true). While
        /// recording, exactly one of the monitor and its show button is visible. When not
        /// recording, neither is, whatever the flag holds.
        /// </summary>
        public bool IsVisiblePerformanceMonitor {  get { return _showPerformanceMonitor && IsRecording; } }
        public bool IsVisibleShowPerformanceMonitor { get { return !IsVisiblePerformanceMonitor && IsRecording; } }
        /// <summary>
        /// The flag persists across recordings. After the visibility notifications, the item
        /// display height is adjusted, since the monitor's visibility can change the space it
        /// needs.
        /// </summary>
        public void showPerformanceMonitor(bool show) 
        {
            _showPerformanceMonitor = show;
            onPerformanceMonitorStateChanged();
            GlobalItemDisplayDataModel.Instance.adjustItemDisplayHeight();
        }
    }
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    public class PlayerCommandState
    {
        /// <summary>
        /// Each flag below raises the shared change event only on a real change. The event carries
        /// no property name, so listeners have to read every flag again.
        /// </summary>
        private bool playCommandEnabled = false;
        public bool PlayCommandEnabled
        {
            get { return playCommandEnabled; }
            set
            {
                if (playCommandEnabled != value)
                {
                    playCommandEnabled = value;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }

        private bool stopCommandEnabled = false;
        public bool StopCommandEnabled
        {
            get { return stopCommandEnabled; }
            set
            {
                if (stopCommandEnabled != value)
                {
                    stopCommandEnabled = value;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }

        private bool pauseCommandEnabled = false;
        public bool PauseCommandEnabled
        {
            get { return pauseCommandEnabled; }
            set
            {
                if (pauseCommandEnabled != value)
                {
                    pauseCommandEnabled = value;
                    // Turning pause off also clears IsPaused. When that was true, listeners get
                    // two change events, one from IsPaused and one from this setter.
                    if (!pauseCommandEnabled) IsPaused = false;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }

        private bool nextCommandEnabled = false;
        public bool NextCommandEnabled
        {
            get { return nextCommandEnabled; }
            set
            {
                if (nextCommandEnabled != value)
                {
                    nextCommandEnabled = value;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }

        private bool previousCommandEnabled = false;
        public bool PreviousCommandEnabled
        {
            get { return previousCommandEnabled; }
            set
            {
                if (previousCommandEnabled != value)
                {
                    previousCommandEnabled = value;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }
        
        private bool isPaused = false; 
        public bool IsPaused
        {
            get { return isPaused; }
            set
            {
                if (isPaused != value)
                {
                    isPaused = value;
                    raisePlayerCommandStateChangedEvent();
                }
            }
        }

        event EventHandler PlayerCommandStateChangeEvent;

        /// <summary>
        /// Follows the same subscribe pattern as the model's video events. Removing when nothing is
        /// subscribed does nothing.
        /// </summary>
        public event EventHandler PlayerCommandStateChanged
        {
            add
            {
                if (PlayerCommandStateChangeEvent != null)
                {
                    lock (PlayerCommandStateChangeEvent)
                    {
                        PlayerCommandStateChangeEvent += value;
                    }
                }
                else
                {
                    PlayerCommandStateChangeEvent = new EventHandler(value);
                }
            }
            remove
            {
                if (PlayerCommandStateChangeEvent != null)
                {
                    lock (PlayerCommandStateChangeEvent)
                    {
                        PlayerCommandStateChangeEvent -= value;
                    }
                }
            }
        }

        private void raisePlayerCommandStateChangedEvent()
        {
            if (PlayerCommandStateChangeEvent != null)
                PlayerCommandStateChangeEvent(this, new EventArgs());
        }
    }
}
