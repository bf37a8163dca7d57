/*
 * Base for screen-video recording sessions. It exposes a recording state machine, a user auto-stop
 * timer and the captured item as bindable properties. Subclasses report recorded seconds and any
 * license cap. HasRecordingReachedMaxDuration polls both and refreshes the countdown behind
 * AutoStopFormattedTime. editAutoStopTimer, activateAutoStopTimer and cancelAutoStopTimer move the
 * timer between Off, Editing and On. Each real change of State notifies every IsState_ flag and
 * then calls onStateChanged.
 */
using System;
using SolneTor;
using ManagedInterfaces;

namespace Capture
{
    public abstract class IRecordScreenVideoSession : VideoSession
    {
        /// <summary>
        /// Only On makes HasRecordingReachedMaxDuration enforce the user deadline.
        /// </summary>
        private enum TimerVisualState
        {
            Off,
            Editing,
            On
        }

        public bool IsManualRecordingSession { get; private set; }

        /// <summary>
        /// Manual sessions run in tutorial mode because the constructor sets WaitForSound only for
        /// auto-detect sessions.
        /// </summary>
        public bool IsTutorialMode => !WaitForSound;

        public bool WaitForSound { get; set; }

        /// <summary>
        /// This is an absolute deadline in recorded seconds, not a span: activateAutoStopTimer adds
        /// the chosen span to the duration already recorded.
        /// </summary>
        private int _recordingMaxDurationSecByUser = 0;
        /// <summary>
        /// Returns true once recorded seconds exceed the license cap (-1 means no cap) or, while
        /// the timer is On, the user deadline. Both tests are strict, so reaching a limit exactly
        /// still returns false. Otherwise, with the timer On, it refreshes the countdown: a
        /// deadline of 420 at 400 recorded seconds leaves 20.
        /// </summary>
        public virtual bool HasRecordingReachedMaxDuration()
        {
            int duration = this.getCaptureRecordedDuration();
            int maxDuration = this.getMaxRecordingDurationByLicense();

            if (-1 != maxDuration)
            {
                if (duration > maxDuration)
                {
                    return true;
                }
            }

            if (IsAutoStopTimer_On)
            {
                if (duration > _recordingMaxDurationSecByUser)
                {
                    return true;
                }

                AutoStopTimeRemainedInSeconds = _recordingMaxDurationSecByUser - duration;
            }

            return false;
        }

        /// <summary>
        /// Pads the minutes and seconds of the countdown to two digits each, so 125 seconds gives
        /// "02:05"; minutes above 99 print in full.
        /// </summary>
        public string AutoStopFormattedTime
        {
            get { return string.Format("{0:00}:{1:00}", autoStopTimeRemainedInSeconds / 60, autoStopTimeRemainedInSeconds % 60); }
        }

        private int autoStopTimeRemainedInSeconds = 0;
        public int AutoStopTimeRemainedInSeconds
        {
            get
            {
                return autoStopTimeRemainedInSeconds;
            }
            set
            {
                // Also notifies AutoStopFormattedTime, which is derived from this value.
                SetAndNotify(ref autoStopTimeRemainedInSeconds, value, "AutoStopTimeRemainedInSeconds", "AutoStopFormattedTime");
            }
        }

        private int autoStopRecordingInMinutes = 60;
        public int AutoStopRecordingInMinutes
        {
            get
            {
                return autoStopRecordingInMinutes;
            }
            set
            {
                SetAndNotify(ref autoStopRecordingInMinutes, value, "AutoStopRecordingInMinutes");
            }
        }

        private TimerVisualState internalTimerState = TimerVisualState.Off;
        private TimerVisualState InternalTimerState
        {
            get
            {
                return internalTimerState;
            }
            set
            {
                // The IsAutoStopTimer_ flags are computed from this field, so they are re-notified
                // only when SetAndNotify reports a change.
                if (SetAndNotify(ref internalTimerState, value, "InternalTimerState"))
                {
                    Notify("IsAutoStopTimer_Off");
                    Notify("IsAutoStopTimer_Editing");
                    Notify("IsAutoStopTimer_On");
                }
            }
        }

        public virtual bool IsAutoStopTimer_Off
        {
            get
            {
                return internalTimerState == TimerVisualState.Off;
            }
        }

        public virtual bool IsAutoStopTimer_Editing
        {
            get
            {
                return internalTimerState == TimerVisualState.Editing;
            }
        }

        public virtual bool IsAutoStopTimer_On
        {
            get
            {
                return internalTimerState == TimerVisualState.On;
            }
        }

        public void editAutoStopTimer()
        {
            InternalTimerState = TimerVisualState.Editing;
        }

        /// <summary>
        /// Zero or negative minutes are ignored and leave the timer phase unchanged. The countdown
        /// is set first because the deadline is computed from it: 5 minutes activated at 120
        /// recorded seconds gives 300 remaining and a deadline of 420.
        /// </summary>
        public void activateAutoStopTimer()
        {
            if (AutoStopRecordingInMinutes > 0)
            {
                AutoStopTimeRemainedInSeconds = AutoStopRecordingInMinutes * 60;
                _recordingMaxDurationSecByUser = getCaptureRecordedDuration() + AutoStopTimeRemainedInSeconds;

                InternalTimerState = TimerVisualState.On;
            }
        }

        public void cancelAutoStopTimer()
        {
            InternalTimerState = TimerVisualState.Off;
        }

        private RecordScreenVideoSessionState state = RecordScreenVideoSessionState.Init;
        public RecordScreenVideoSessionState State
        {
            get
            {
                return state;
            }
            set
            {
                // onStateChanged runs after all IsState_ notifications and only on an actual
                // change, so assigning the current state again does not call it.
                if (SetAndNotify(ref state, value, "State"))
                {
                    Notify("IsState_Init");
                    Notify("IsState_AutoSetup");
                    Notify("IsState_ManualSetup");
                    Notify("IsState_Detecting");
                    Notify("IsState_Recording");
                    Notify("IsState_Finalizing");
                    Notify("IsState_Cleanup");

                    onStateChanged();
                }
            }
        }

        public virtual double MaxStickerWindowHeight => 96d;

        public virtual bool IsState_Init
        {
            get { return state == RecordScreenVideoSessionState.Init; }
        }

        public virtual bool IsState_AutoSetup
        {
            get { return state == RecordScreenVideoSessionState.AutoSetup; }
        }

        public virtual bool IsState_ManualSetup
        {
            get { return state == RecordScreenVideoSessionState.ManualSetup; }
        }

        public virtual bool IsState_Detecting
        {
            get { return state == RecordScreenVideoSessionState.Detecting; }
        }

        public virtual bool IsState_Recording
        {
            get { return state == RecordScreenVideoSessionState.Recording; }
        }

        public virtual bool IsState_Finalizing
        {
            get { return state == RecordScreenVideoSessionState.Finalizing; }
        }

        public virtual bool IsState_Cleanup
        {
            get { return state == RecordScreenVideoSessionState.Cleanup; }
        }

        public IRecordScreenVideoSticker Sticker { get; protected set; }

        private CapturedItem capturedItem = null;
        public CapturedItem Item
        {
            get
            {
                return capturedItem;
            }
            protected set
            {
                SetAndNotify(ref capturedItem, value, "Item");
            }
        }

        /// <summary>
        /// Restores the construction defaults: Init state, no item, timer Off at 60 minutes, and no
        /// countdown or deadline. State is set first, so onStateChanged still sees the previous
        /// Item.
        /// </summary>
        protected void resetRecordScreenVideoSession()
        {
            State = RecordScreenVideoSessionState.Init;
            Item = null;
            InternalTimerState = TimerVisualState.Off;
            AutoStopRecordingInMinutes = 60;
            AutoStopTimeRemainedInSeconds = 0;
            _recordingMaxDurationSecByUser = 0;
        }

        /// <summary>
        /// autoDetectVideo selects the RecordScreenAuto or RecordScreenManual method and also sets
        /// WaitForSound.
        /// </summary>
        public IRecordScreenVideoSession(ICaptureDataModel dataModel, bool autoDetectVideo) : base(dataModel, autoDetectVideo ? CaptureSessionMethod.RecordScreenAuto : CaptureSessionMethod.RecordScreenManual, CaptureFeature.VideoRecording)
        {
            this.Sticker = null;
            this.IsManualRecordingSession = !autoDetectVideo;
            this.WaitForSound = autoDetectVideo;
        }

        public abstract void SetVideoDetectionMinTop(int value);
        public abstract void SetVideoDetectionMinLeft(int value);
        public abstract bool DetectVideo();
        public abstract bool HasDetectedPlayback();

        /// <summary>
        /// Recorded seconds so far, compared with the license cap, whose value is -1 when there is
        /// no cap. It also serves as the base when the timer is activated.
        /// </summary>
        protected abstract int getCaptureRecordedDuration();
        protected abstract int getMaxRecordingDurationByLicense();

        public abstract bool HasRecordingStalled();
        public abstract bool IsRecording();

        protected abstract void onStateChanged();

        #region VideoDetectionEvents

        event Action eventVideoDetectionStarted;
        event Action eventVideoDetectionEnded;

        /// <summary>
        /// To detach handlers, pass the same delegate instances to removeVideoDetectionEvents.
        /// </summary>
        public void addVideoDetectionEvents(Action videoDetectionStarted, Action videoDetectionEnded)
        {
            eventVideoDetectionStarted += videoDetectionStarted;
            eventVideoDetectionEnded += videoDetectionEnded;
        }

        public void removeVideoDetectionEvents(Action videoDetectionStarted, Action videoDetectionEnded)
        {
            eventVideoDetectionStarted -= videoDetectionStarted;
            eventVideoDetectionEnded -= videoDetectionEnded;
        }

        /// <summary>
        /// Does nothing when no handler is attached. Otherwise the invocation is posted through
        /// UIDispatcher.BeginInvoke. VideoDetectionEnded follows the same pattern.
        /// </summary>
        public void VideoDetectionStarted()
        {
            if (eventVideoDetectionStarted != null)
            {
                BelsaTra.Utils.UIDispatcher.BeginInvoke(() => { eventVideoDetectionStarted.Invoke(); });
            }
        }

        public void VideoDetectionEnded()
        {
            if (eventVideoDetectionEnded != null)
            {
                BelsaTra.Utils.UIDispatcher.BeginInvoke(() => { eventVideoDetectionEnded.Invoke(); });
            }
        }
        #endregion
    }
}
