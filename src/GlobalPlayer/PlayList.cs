/*
 * Base playlist that drives playback through the shared GlobalPlayerControlsDataModel. A play
 * request goes from a display item to its playable item, through
 * ItemDisplayAndPlayerBusinessLogic, to the item player picked by get_ItemPlayer. Failed starts
 * and ended tracks feed two failure counters; these, with a remembered first auto-played item,
 * decide whether AutoPlayNextItem keeps advancing. Next and previous use selectNextItem and
 * selectPreviousItem in connected mode and startPlayNext and startPlayPrev otherwise. These hooks
 * return null here, so a plain PlayList never advances. Stop and pause act only when this list is
 * the current one.
 */
using IxroVex;
using SolneTor;
using TormeraServices.RemotePlayer;
using ManagedConfig;
using System;
using System.Linq;
using BelsaTra.BaseServices.DebugUtils;


namespace GlobalPlayer
{
    public partial class PlayList : ManagedInterfaces.BindableObject
        {

        /// <summary>
        /// Read on both this list and the current list in
        /// stopCurrentItem_dontchangecurrentplayingitem.
        /// </summary>
        public bool IS_SINGLE_STATION_PLAYLIST = false;    // Record Live Player: do not stop playing when switching from single station record mode to connected mode
        public bool HandleTrackEndedNotification { get; set; }
        public bool IsTormeraServerList { get; set; }
        /// <summary>
        /// Set by the base selectItemBasedOnUId; nothing in this class reads it.
        /// </summary>
        public bool DontSendSelectionChange { get; set; }   //for multi selection

        /// <summary>
        /// Called after a new selection is applied, in both the server-list branch and the normal
        /// branch.
        /// </summary>
        public Action<object> onDisplayItemSelected = null;

        public PlayList()
        {
            HandleTrackEndedNotification = true;
            IsTormeraServerList = false;
            DontSendSelectionChange = false;
        }

        #region ItemDisplay

        /// <summary>
        /// Null selections and already-current selections are ignored. Broadcast items on a server
        /// list, unless they are a multi-selection, go through SelectionChange_for_ServerList and
        /// skip the next/prev refresh. Every other selection becomes the current display item and
        /// the buttons are recomputed.
        /// </summary>
        public void applyNewSelectionToItemDisplay(ItemDisplayData selectedItem)
        {
            using (new ScopedTraceNET("GlobalPlayer.PlayList.applyNewSelectionToItemDisplay"))
            {
                if (selectedItem != null)
                {
                    if (!(GlobalItemDisplayDataModel.Instance.CurrentDisplayItem == selectedItem))
                    {
                        if (IsTormeraServerList && !(selectedItem is MultiSelectionItemDisplayData) && selectedItem.IsBroadcastItem)
                        {
                            ItemDisplayAndPlayerBusinessLogic.Instance.SelectionChange_for_ServerList(selectedItem as LivingItemDisplayData, false, this, null);
                        }
                        else
                        {
                            ItemDisplayAndPlayerBusinessLogic.Instance.setCurrentDisplayItem(this, selectedItem);
                            updateNextAndPrevButtonsState();
                        }

                        if (onDisplayItemSelected != null)
                        {
                            onDisplayItemSelected(selectedItem);
                        }
                    }
                } 
            }
        }

        /// <summary>
        /// Uses the subclass's getSelectedObject; the base returns null, which makes this call do
        /// nothing.
        /// </summary>
        public void applyNewSelectionToItemDisplay() //just for towerboxdetailedview, sorry(ugly)
        {
            using (new ScopedTraceNET("PlayList.applyNewSelectionToItemDisplay"))
            {
                applyNewSelectionToItemDisplay(getSelectedObject());
            }
        }

        #endregion

        #region LivingItemListSetter

        protected ItemDisplaySetterInterface livingItemSetter = null;
        public void setLivingItemSetter(ItemDisplaySetterInterface i)
        {
            livingItemSetter = i;
        }

        #endregion

        #region LivingItemIndexHelper

        protected LivingItemIndexHelper livingItemIndexHelper = null;
        public void setLivingItemIndexHelper(LivingItemIndexHelper i)
        {
            livingItemIndexHelper = i;
        }

        #endregion

        #region AutoPlayNext
        /// <summary>
        /// Off by default, so AutoPlayNextItem declines until the feature is switched on through
        /// the write-only property.
        /// </summary>
        bool hasAutoPlayNextFeature = false;
        public bool HasAutoPlayNextFeature
        {
            set { hasAutoPlayNextFeature = value; }
        }
        bool isAutoPlayNextAllowed()
        {
            return hasAutoPlayNextFeature;
        }

        #endregion

        #region NextPrev

        protected bool canPlayPrevious = false;
        /// <summary>
        /// The setter raises a change notification only when the value differs; CanPlayNext and
        /// CanShuffle follow the same pattern.
        /// </summary>
        public virtual bool CanPlayPrevious
        {
            get
            {
                return canPlayPrevious;
            }
            set
            {
                if (canPlayPrevious != value)
                {
                    canPlayPrevious = value;
                    Notify("CanPlayPrevious");
                }
            }
        }

        protected bool canPlayNext = false;
        public virtual bool CanPlayNext
        {
            get
            {
                return canPlayNext;
            }
            set
            {
                if (canPlayNext != value)
                {
                    canPlayNext = value;
                    Notify("CanPlayNext");
                }
            }
        }

        #endregion

        /// <summary>
        /// Auto-play advances while each counter is below 3, that is after 0, 1 or 2 consecutive
        /// failures. Once a counter reaches 3, AutoPlayNextItem declines and resets both counters.
        /// </summary>
        const int MAX_ALLOWED_CONSECUTIVE_PLAY_START_FAILURES = 3;
        const int MAX_ALLOWED_CONSECUTIVE_PLAYBACK_FAILURES = 3;
        int consecutivePlayStartFailures = 0;
        int consecutivePlaybackFailures = 0;
        /// <summary>
        /// The item that was playing when an auto-play chain began. Without loop play, the chain
        /// ends when playback comes back round to this item.
        /// </summary>
        PlayableItem firstAutoPlayItem = null;

        #region access from outside

        #region selected object/item

        protected virtual ItemDisplayData getSelectedObject()
        {
            return null;
        }

        /// <summary>
        /// Only the current playlist reports a playing item; any other list returns null.
        /// </summary>
        public ItemDisplayData getCurrentPlayingItem()
        {
            if (this == GlobalPlayerControlsDataModel.Instance.CurrentPlayList)
            {
                return GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.getDisplayItem();
            }
            return null;
        }

        #endregion

        #region playItem

        public void playObject(object item, bool popUpVideoWindow)
        {
            playDisplayItem(convertToItemDisplayData(item), popUpVideoWindow);
        }
        /// <summary>
        /// next is passed through to the player: true from playNextItem, false from
        /// playPreviousItem and null for direct play. Both the display item and the playing item
        /// are set before the start, so the player sees the new current item.
        /// </summary>
        protected virtual void playDisplayItem(ItemDisplayData displayItem, bool popUpVideoWindow, bool? next = null)
        {
            if (displayItem != null)
            {
                bool started = false;

                PlayableItem item = displayItem.getPlayableItem();
                if (item != null)
                {
                    GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress = true;

                    ItemDisplayAndPlayerBusinessLogic.Instance.setCurrentDisplayItem(this, displayItem);

                    ItemDisplayAndPlayerBusinessLogic.Instance.setCurrentPlayingItemX(this, displayItem);

                    started = playPlayableItem(item, popUpVideoWindow, next);
                    
                    GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress = false;
                }

                // A null display item is ignored. A missing playable item or a failed start both
                // fall through to auto-play next with withError true.
                if (!started)
                {
                    AutoPlayNextItem(popUpVideoWindow, true);
                }
            }

        }

        public bool playItemX(PlayableItem item, bool popUpVideoWindow)
        {
            return playPlayableItem(item, popUpVideoWindow);
        }

        /// <summary>
        /// Counts consecutive start failures; any successful start resets the count to 0.
        /// </summary>
        protected bool playPlayableItem(PlayableItem item, bool popUpVideoWindow, bool? next = null)
        {
            if (GlobalPlayerControlsDataModel.Instance.get_ItemPlayer(item).startPlaying(customLivePlayer, item, popUpVideoWindow, this, next))
            {
                consecutivePlayStartFailures = 0;
                return true;
            }
            else
            {
                consecutivePlayStartFailures += 1; 
                return false;
            }

        }

        #endregion


        /// <summary>
        /// An error-free track end resets the playback failure count, so only back-to-back errors
        /// add up.
        /// </summary>
        public void onTrackEndedNotification(bool trackError)
        {
            if (trackError)
            {
                consecutivePlaybackFailures += 1;
            }
            else
            {
                consecutivePlaybackFailures = 0;
            }
        }

        public bool isLoopPlayEnabled()
        {
            return (GlobalPlayerControlsDataModel.Instance.LoopPlayState == LoopPlayMode.LoopOne
                || GlobalPlayerControlsDataModel.Instance.LoopPlayState == LoopPlayMode.LoopAll);
        }

        /// <summary>
        /// Every condition must hold: the feature is on, loop play is on or the current item
        /// differs from firstAutoPlayItem, no critical operation is running, and both counters are
        /// under their limits. Example: after two failed starts the counter is 2, so a third
        /// attempt runs. If that fails the counter becomes 3, and the next call returns false and
        /// clears all three values. While a chain runs, firstAutoPlayItem is recorded once and not
        /// replaced.
        /// </summary>
        public bool AutoPlayNextItem(bool popUpVideoWindow, bool withError)
        {

            if (isAutoPlayNextAllowed()
                && (isLoopPlayEnabled() || firstAutoPlayItem != GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem)
                && !TormeraStatus.Instance.IsCriticalOperationInProgress
                && consecutivePlaybackFailures < MAX_ALLOWED_CONSECUTIVE_PLAYBACK_FAILURES
                && consecutivePlayStartFailures < MAX_ALLOWED_CONSECUTIVE_PLAY_START_FAILURES
                )
            {
                if (firstAutoPlayItem == null)
                {
                    firstAutoPlayItem = GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem;
                }

                return playNextItem(GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem, popUpVideoWindow, withError);
            }
            else
            {
                consecutivePlayStartFailures = 0;
                consecutivePlaybackFailures = 0;
                firstAutoPlayItem = null;
                return false;
            }
        }

        /// <summary>
        /// In connected mode this reports true as soon as a next item is selected and handed to
        /// playDisplayItem, even if that start then fails. In the other mode it reports whether
        /// startPlayNext returned an item.
        /// </summary>
        public bool playNextItem(PlayableItem currentItem, bool popUpVideoWindow, bool withError)
        {
            if (ItemDisplayAndPlayerBusinessLogic.isConnectedMode())
            {
                ItemDisplayData next = selectNextItem(currentItem, true, withError);
                if (next != null)
                {
                    playDisplayItem(next, popUpVideoWindow, true);
                    return true;
                }
            }
            else
            {
                return startPlayNext(currentItem, popUpVideoWindow, withError) != null? true : false;
            }

            return false;
        }

        public void playPreviousItem(PlayableItem currentItem, bool popUpVideoWindow)
        {
            if (ItemDisplayAndPlayerBusinessLogic.isConnectedMode())
            {
                ItemDisplayData prev = selectPreviousItem(currentItem, true);
                if (prev != null)
                {
                   
                    playDisplayItem(prev, popUpVideoWindow, false);
                }
            }
            else
            {
                startPlayPrev(currentItem);
            }
        }

        /// <summary>
        /// After stopping, the shared play state is reset only when no play command is in progress;
        /// state set by a running play command is left alone.
        /// </summary>
        public void stopCurrentItem()
        {

            if (stopCurrentItem_dontchangecurrentplayingitem())
            {
                if (!GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress)
                {
                    ItemDisplayAndPlayerBusinessLogic.Instance.setPlayStateToStop();
                    ItemDisplayAndPlayerBusinessLogic.Instance.resetCurrentPlayingItemToDisplayItemIfNotPlaying();  // probably better to do this in ItemDisplayAndPlayerBusinessLogic but would produce dependencies
                    GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = false;
                }
            }
        }
        /// <summary>
        /// Acts when this list is current, or when both this list and the current list are
        /// single-station lists, and even then only if the item is playing. Returns true only when
        /// it stopped something. Stopping clears firstAutoPlayItem, which ends any auto-play chain.
        /// </summary>
        public bool stopCurrentItem_dontchangecurrentplayingitem()
        {
            if (   (GlobalPlayerControlsDataModel.Instance.CurrentPlayList.IS_SINGLE_STATION_PLAYLIST && IS_SINGLE_STATION_PLAYLIST)  // Record Live Player: do not stop playing when switching from single station record mode to connected mode
                 || GlobalPlayerControlsDataModel.Instance.CurrentPlayList == this)
            {
                if (GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.IsPlaying)
                {
                    firstAutoPlayItem = null;
                    GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.IsPlaying = false;
                    GlobalPlayerControlsDataModel.Instance.getCurrentItemPlayer().stopPlaying();
                    IxroVex.AirplayBusinessLogic.Instance.clearBuffers();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pause or resume is forwarded only when this list is current and its item is playing; the
        /// player decides which of the two to do.
        /// </summary>
        public virtual void togglePause()
        {
            if (GlobalPlayerControlsDataModel.Instance.CurrentPlayList == this)
            {
                if (GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.IsPlaying)
                {
                    GlobalPlayerControlsDataModel.Instance.getCurrentItemPlayer().pauseOrResumePlaying();
                }
            }
        }

        public virtual void selectCurrentDisplayItem(PlayableItem item)
        {
        }

        public virtual ItemDisplayData selectPreviousItem(PlayableItem currentItem, bool playableOnly)
        {
            return null;
        }

        public virtual ItemDisplayData selectNextItem(PlayableItem currentItem, bool playableOnly, bool withError)
        {
            return null;
        }

        protected virtual ItemDisplayData startPlayPrev(PlayableItem currentItem)
        {
            return null;
        }

        protected virtual ItemDisplayData startPlayNext(PlayableItem currentItem, bool popUpVideoWindow, bool withError)
        {
            return null;
        }

        protected bool canShuffle = false;

        public bool CanShuffle
        {
            get
            {
                return canShuffle;
            }
            set
            {
                if (canShuffle != value)
                {
                    canShuffle = value;
                    Notify("CanShuffle");
                }
            }
        }

        /// <summary>
        /// Used when a server response decides the buttons; the base updateNextAndPrevButtonsState
        /// disables both.
        /// </summary>
        public virtual void updateNextAndPrevButtonsStateFromServerResponse(bool next, bool prev)
        {
            CanPlayPrevious = prev;
            CanPlayNext = next;
        }

        public virtual void updateNextAndPrevButtonsState()
        {
            CanPlayPrevious = false;
            CanPlayNext = false;
        }

        public virtual bool isEmpty()
        {
            return false;
        }

        protected ICustomLivePlayer customLivePlayer = null;

        #endregion

        /// <summary>
        /// Static, so one instance is shared by every playlist.
        /// </summary>
        public static MfcLivePlayerBase LivePlayerInstance { get; set; }
        public static ItemPlayerBase AutoRipPlayerInstance { get; set; }

        /// <summary>
        /// The base only sets DontSendSelectionChange; subclasses do the actual selection.
        /// </summary>
        public virtual void selectItemBasedOnUId(string uid)
        {
            DontSendSelectionChange = true; ;
        }

        /// <summary>
        /// Forwarded only after setLivingItemSetter has supplied a setter; otherwise the call is
        /// ignored.
        /// </summary>
        public void setPlayingItemDisplayToTabListItems(object itemPlay)
        {
            if (livingItemSetter != null)
            {
                livingItemSetter.setItemPlay(itemPlay);
            }
        }

        public void setItemDisplayToTabListItems(object itemDisplay)
        {
            if (livingItemSetter != null)
            {
                livingItemSetter.setItemDisplay(itemDisplay);
            }
        }
    }
}
