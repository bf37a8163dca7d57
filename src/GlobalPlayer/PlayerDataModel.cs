/*
 * Bindable view state for one player. setPlayingState is the one entry point for state changes.
 * From the state it derives the flags and texts the UI binds to: stop and pause availability,
 * slider visibility, buffering and error flags, and formatted times. It also asks PowerManagement
 * to keep the machine awake while playing or buffering, keyed by the player id. Seek position,
 * buffered position and current and total time are pushed in from outside; ItemPlayerBase reads
 * the buffered position back when deciding seeks. Several getters check the current playing item
 * in GlobalPlayerControlsDataModel, so TV items hide the times and pause.
 */
using IxroVex;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using MusicTelevision;

namespace GlobalPlayer
{
    public class PlayerDataModel : ManagedInterfaces.BindableObject
    {
        string playerId;
        PlayingStateType playingState = PlayingStateType.Idle;

        bool isStopAllowed = false;
        bool isPauseAllowed = false;
        bool isPositionSliderVisible = true;
        bool isCurrentPlayingItemSeekable = false;

        /// <summary>
        /// Reset to 0 when the state goes to Idle or PlayingError.
        /// </summary>
        public double SeekPosition = 0;
        public bool NeedsToDelayPositionUpdateAfterSeeking = false;
        bool isPlaying_PlayingOrPaused = false;
        bool isPlaying_Buffering = false;
        bool isPlaying_Error = false;
        bool isRecording = false;

        /// <summary>
        /// -1 marks that no value is pending; setPlayingState and tryGetNewSliderPosition both set
        /// it back to -1.
        /// </summary>
        public double lastSeekSliderPosition = -1;//store here only new values and once updated let this value to "eat" update
                                                    // values calculated before seek commend was sent
        bool hasBufferedPosition = true;
        double bufferedPosition = 66.3;
        int currentTime = 0;
        int totalTime = 0;

        public PlayerDataModel(string id)
        {
            playerId = id;
        }

        public PlayingStateType PlayingState
        {
            get
            {
                return playingState;
            }

        }
        
        /// <summary>
        /// lastSeekSliderPosition is cleared on every call, even when the state is unchanged.
        /// Logging, flag updates and notifications run only on a real change.
        /// </summary>
        public void setPlayingState(PlayingStateType state)
        {
            lastSeekSliderPosition = -1;
            if (playingState != state)
            {

                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.MediaPlayer,
                    "GLOBAL PLAYER player "+ playerId+ " state changed from "
                    + playingState.ToString() + " to " + state.ToString());
                playingState = state;

                // Idle and error reset seek position, buffered position and current time. Setting
                // BufferedPosition to 0 also makes HasBufferedPosition true.
                if(state == PlayingStateType.Idle || PlayingStateType.PlayingError == state)
                {
                    SeekPosition = 0;
                    BufferedPosition = 0;
                    setCurrentTime(0);
                }

                IsPlaying_Buffering = state == PlayingStateType.Buffering;
                IsPlaying_Error = state == PlayingStateType.PlayingError;
                IsPlaying_PlayingOrPaused = state == PlayingStateType.Playing || state == PlayingStateType.Paused;
                IsStopAllowed = playingState != PlayingStateType.Idle;
                IsPauseAllowed = playingState == PlayingStateType.Playing || playingState == PlayingStateType.Paused;
                // Sleep is prevented while Playing or Buffering and released for every other
                // state; each call is tagged with this player's id.
                bool preventSleep = playingState == PlayingStateType.Playing || playingState == PlayingStateType.Buffering;
                PowerManagement.Instance.preventSleep(preventSleep, playerId);
                //Notify() all time and position props
                Notify("CanChangePosition");
                Notify("DisplayTime");
                Notify("DisplayCurrentTime");
                Notify("DisplayTotalTime");
                Notify("IsPositionSliderVisible");
                Notify("PlayingState");
            }
        }

        /// <summary>
        /// Controls availability of Stop button in UI
        /// </summary>
        public bool IsStopAllowed
        {
            get
            {
                return isStopAllowed;
            }
            set
            {
                SetAndNotify(ref isStopAllowed, value, "IsStopAllowed");
            }
        }
        /// <summary>
        /// controls availability of Pause button in UI
        /// </summary>
        public bool IsPauseAllowed
        {
            // TV items never allow pause, whatever flag is stored.
            get
            {
                if (GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is TelevisionGenericItem)
                    return false;

                return isPauseAllowed;
            }
            set
            {
                // The controls model is told about content changes only when the stored value
                // actually changed.
                if (SetAndNotify(ref isPauseAllowed, value, "IsPauseAllowed"))
                {
                    GlobalPlayerControlsDataModel.Instance.onItemDisplayContentChanged();
                }
            }
        }

        public bool IsPositionSliderVisible
        {
            // Idle, error and buffering hide the slider whatever value is stored; the stored value
            // applies only in the other states.
            get
            {
                if ((playingState == PlayingStateType.Idle) || PlayingStateType.PlayingError == playingState)
                    return false;
                else if (IsPlaying_Buffering)
                    return false;

                return isPositionSliderVisible;
            }
            set
            {
                if (isPositionSliderVisible != value)
                {
                    isPositionSliderVisible = value;
                    Notify("IsPositionSliderVisible");
                }
            }
        }

        public void setCurrentItemIsSeekable(bool isEnabled)
        {
            isCurrentPlayingItemSeekable = isEnabled;
            Notify("CanChangePosition");
        }

        /// <summary>
        /// Needs both a seekable item (set through setCurrentItemIsSeekable) and a Playing, Paused
        /// or Recording state. Buffering, Idle and error never allow seeking.
        /// </summary>
        public bool CanChangePosition
        {
            get
            {
                if (isCurrentPlayingItemSeekable)
                {
                    PlayingStateType state = playingState;
                    switch (state)
                    {
                        case PlayingStateType.Playing:
                        case PlayingStateType.Paused:
                        case PlayingStateType.Recording:
                            return true;
                        default:
                            return false;
                    }
                }
                else
                    return false;
            }
        }

        public bool IsPlaying_PlayingOrPaused
        {
            get
            {
                return isPlaying_PlayingOrPaused;
            }
            private set
            {
                if (isPlaying_PlayingOrPaused != value)
                {
                    isPlaying_PlayingOrPaused = value;
                    Notify("IsPlaying_PlayingOrPaused");
                }
            }
        }

        public bool IsPlaying_Buffering
        {
            get
            {
                return isPlaying_Buffering;
            }
            // Also notifies IsPositionSliderVisible, because that getter depends on buffering.
            private set
            {
                if (isPlaying_Buffering != value)
                {
                    isPlaying_Buffering = value;
                    Notify("IsPlaying_Buffering");
                    Notify("IsPositionSliderVisible");
                }
            }
        }


        public bool IsPlaying_Error
        {
            get
            {
                return isPlaying_Error;
            }
            private set
            {
                if (isPlaying_Error != value)
                {
                    isPlaying_Error = value;
                    Notify("IsPlaying_Error");
                    
                    // Only the change to true marks the current playing item; clearing the error
                    // leaves that mark in place.
                    if(value)
                    {

                        GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.PlaybackErrorOccured = true;

                    }
                    
                }
            }
        }

        public bool IsRecording
        {
            get
            {
                return isRecording;
            }
            set
            {
                SetAndNotify(ref isRecording, value, "IsRecording");
            }
        }

        /// <returns>null  is old value</returns>
        public  double? tryGetNewSliderPosition()
        {
            double curSP = SeekPosition;
            // Positions below the stored last slider position count as stale. With
            // lastSeekSliderPosition 42, a SeekPosition of 30 gives null and 45 gives 45. After
            // the first accepted value the marker returns to -1, so later nonnegative positions
            // are returned until a new marker is stored.
            if (curSP < lastSeekSliderPosition)
                return null;
            
            lastSeekSliderPosition = -1;

            return curSP;
        }





        public bool HasBufferedPosition
        {
            get
            {
                return hasBufferedPosition;
            }
            set
            {
                if (hasBufferedPosition != value)
                {
                    hasBufferedPosition = value;
                    Notify("HasBufferedPosition");
                }
            }
        }


        public double BufferedPosition
        {
            get
            {
                return bufferedPosition;
            }
            set
            {
                if (bufferedPosition != value)
                {
                    bufferedPosition = value;
                    // Any value above 100 marks the buffered position as unknown. For example, 150
                    // sets HasBufferedPosition false, which lets ItemPlayerBase.canSeekTo accept
                    // any seek; values from 0 to 100 mark it as known.
                    HasBufferedPosition = (value <= 100);
                    Notify("BufferedPosition");
                }
            }
        }


        /// <summary>
        /// Negative seconds are clamped to 0. Notifications fire only on a change, for both texts
        /// that show the current time.
        /// </summary>
        public void setCurrentTime(int seconds)
        {
            if (seconds < 0)
                seconds = 0;

            if (seconds != currentTime)
            {
                currentTime = seconds;

                Notify("DisplayTime");
                Notify("DisplayCurrentTime");
            }
        }

        public void setTotalTime(int seconds)
        {
            if (seconds < 0)
                seconds = 0;

            if (seconds != totalTime)
            {
                totalTime = seconds;

                Notify("DisplayTime");
                Notify("DisplayTotalTime");
            }
        }

        public int getTotalTime()
        {
            return totalTime;
        }

        /// <summary>
        /// Shows minutes:seconds with two-digit seconds, so 125 seconds shows "2:05". Minutes are
        /// not split into hours, so 3725 shows "62:05". Empty outside Playing and Paused and for TV
        /// items.
        /// </summary>
        public String DisplayCurrentTime
        {
            get
            {
                if (GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is TelevisionGenericItem)
                    return String.Empty;

                if (PlayingStateType.Playing == playingState || PlayingStateType.Paused == playingState)
                {
                    return String.Format("{0}:{1:d2}", (currentTime / 60), (currentTime % 60));
                }
                else
                    return String.Empty;
            }
        }

        public String DisplayTotalTime
        {
            get
            {
                if (GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is TelevisionGenericItem)
                    return String.Empty;

                if (PlayingStateType.Playing == playingState || PlayingStateType.Paused == playingState)
                {
                    // The total is shown only while it is positive and still ahead of the current
                    // time; a total of 0, or one already passed, yields an empty string.
                    if (totalTime > 0 && (totalTime > currentTime))
                    {
                        return String.Format("{0}:{1:d2}", (totalTime / 60), (totalTime % 60));
                    }
                    else if (currentTime > 0)
                     return String.Empty;
                
                }

                return String.Empty;
            }
        }

        public String DisplayTime
        {
            get
            {
                if (GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is TelevisionGenericItem)
                    return String.Empty;

                if (PlayingStateType.Playing == playingState || PlayingStateType.Paused == playingState)
                {
                    // With total 245 and current 125 the text is "2:05 / 4:05". When the total is
                    // unknown or already passed, only the current time is shown, and nothing is
                    // shown at 0 seconds.
                    if (totalTime > 0 && (totalTime > currentTime))
                    {
                        return String.Format("{0}:{1:d2} / {2}:{3:d2}", currentTime / 60,
                         currentTime % 60, totalTime / 60, totalTime % 60);
                    }
                    else if (currentTime > 0)
                        return String.Format("{0}:{1:d2}", (currentTime / 60), (currentTime % 60));
                
                }

                return String.Empty;
            }
        }

    }
}
