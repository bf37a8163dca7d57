/*
 * Tracks live video recording health metrics (free buffer share, dropped video seconds, captured
 * frame rates) and turns them into one VideoRecordingFeedbackState. Callers set the metric
 * properties, then call UpdateState. UpdateState rates the buffer and the frame rate separately,
 * keeps a sticky memory of past errors for each, and merges the two ratings by priority into
 * State. Properties with explicit setters raise change notifications through the BindableObject
 * base. State also records when it last really changed, so CanChangeState can hold a non-OK state
 * for a fixed interval. Copy, ToStats and Trace move or report a snapshot of the same values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

using ManagedInterfaces;
using BelsaTra.Utils;

namespace CaptureCore
{
    public class VideoRecordingFeedback : BindableObject, IVideoRecordingFeedback
    {
        /// <summary>
        /// Shared by all instances: the next UpdateState on any instance consumes it once, clears
        /// it and forces an Error state with buffer issues, whatever the metrics say.
        /// </summary>
        static public bool FAKE_ERROR_STATE = false;

        /// <summary>
        /// Rating of the current metrics alone, before past errors are taken into account.
        /// </summary>
        private enum InstantState { Normal, Warning, Error };

        /// <summary>
        /// Set only by the State setter, so it marks the last actual state change rather than the
        /// last UpdateState call.
        /// </summary>
        private DateTime lastStateChangeTime;
        private VideoRecordingFeedbackState state = VideoRecordingFeedbackState.OK;
        private int videoBuffer_FreeBuffersPercent = 100;
        private int videoBuffer_DroppedVideoDurationSec = 0;
        private double currentCapturedVideoFrameRate = 25;
        /// <summary>
        /// -1 stands for no value; GetFramesInstantState treats anything at or below -0.99 as
        /// Normal.
        /// </summary>
        private double lastNSecAverageCapturedVideoFrameRate = -1;
        private int intervalWithFramesErrorsSec = 0;
        /// <summary>
        /// Minimum time, 10 seconds, that a non-OK state is held before CanChangeState allows a
        /// change.
        /// </summary>
        private TimeSpan NOTIFICATION_INTERVAL = new TimeSpan(0, 0, 10);

        /// <summary>
        /// Sticky flags: once an Error is seen they stay true, so later calm readings report
        /// ErrorInPast instead of OK; only Copy can set them back to false.
        /// </summary>
        private bool hasPastBufferErrors = false;
        private bool hasPastFramesErrors = false;

        /// <summary>
        /// Starts optimistic: OK state, all buffers free, 25 fps captured and no issues.
        /// </summary>
        public VideoRecordingFeedback()
        {
            VideoBuffer_HasIssues = false;
            VideoBuffer_IssueCount = 0;
            Encoder_HasIssues = false;
            OverallCapturedVideoFrameRate = 25;
            Encoder_OverallDroppedAndInsertedVideoFrameSec = 0;
            Encoder_CurrentDroppedAndInsertedVideoFrameRate = 0;
        }

        public VideoRecordingFeedbackState State
        {
            get
            {
                return state;
            }
            // Only a real change notifies and restarts the hold timer, so UpdateState assigning
            // the same state again leaves CanChangeState's timing untouched.
            private set
            {
                if (state != value)
                {
                    state = value;
                    Notify(nameof(State));
                    lastStateChangeTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Plain auto-properties like this one raise no change notification; only the properties
        /// with explicit setters do.
        /// </summary>
        public bool VideoBuffer_HasIssues { get; set; }
        public int VideoBuffer_FreeBuffersPercent
        {
            get
            {
                return videoBuffer_FreeBuffersPercent;
            }
            set
            {
                if (videoBuffer_FreeBuffersPercent != value)
                {
                    videoBuffer_FreeBuffersPercent = value;
                    Notify(nameof(VideoBuffer_FreeBuffersPercent));
                }
            }
        }
        public int VideoBuffer_DroppedVideoDurationSec {
            get
            {
                return videoBuffer_DroppedVideoDurationSec;
            }
            // Raises the notification for IntervalWithErrorsSec, the sum that includes this value,
            // not for this property's own name.
            set
            {
                if (videoBuffer_DroppedVideoDurationSec != value)
                {
                    videoBuffer_DroppedVideoDurationSec = value;
                    Notify(nameof(IntervalWithErrorsSec));
                }
            }
        }
        public int VideoBuffer_IssueCount { get; set; }

        public bool Encoder_HasIssues { get; set; }
        public double Encoder_OverallDroppedAndInsertedVideoFrameSec { get; set; }
        public int Encoder_CurrentDroppedAndInsertedVideoFrameRate { get; set; }  // in fps
        public double OverallCapturedVideoFrameRate { get; set; }  // in fps
        public double CurrentCapturedVideoFrameRate
        {
            get
            {
                return currentCapturedVideoFrameRate;
            }
            set
            {
                if (currentCapturedVideoFrameRate != value)
                {
                    currentCapturedVideoFrameRate = value;
                    Notify(nameof(CurrentCapturedVideoFrameRate));
                }
            }
        }
        public double LastNSecAverageCapturedVideoFrameRate
        {
            get
            {
                return lastNSecAverageCapturedVideoFrameRate;
            }
            set
            {
                if (lastNSecAverageCapturedVideoFrameRate != value)
                {
                    lastNSecAverageCapturedVideoFrameRate = value;
                    Notify(nameof(LastNSecAverageCapturedVideoFrameRate));
                }
            }
        }
        public int IntervalWithFramesErrorsSec
        {
            get
            {
                return intervalWithFramesErrorsSec;
            }
            // As with the dropped-duration setter, the notification names IntervalWithErrorsSec.
            // GetFramesState increments this property through the setter, so each increment
            // notifies.
            set
            {
                if (intervalWithFramesErrorsSec != value)
                {
                    intervalWithFramesErrorsSec = value;
                    Notify(nameof(IntervalWithErrorsSec));
                }
            }
        }

        /// <summary>
        /// Derived, not stored: for example, 4 dropped buffer seconds plus 3 low-frame-rate seconds
        /// gives 7.
        /// </summary>
        public int IntervalWithErrorsSec
        {
            get
            {
                return this.VideoBuffer_DroppedVideoDurationSec + IntervalWithFramesErrorsSec; 
            }
        }

        /// <summary>
        /// Both part ratings are taken before merging because each call also updates its sticky
        /// past-error flag, and GetFramesState may bump IntervalWithFramesErrorsSec. HasIssues is
        /// true for any part state other than OK, including ErrorInPast. CanChangeState is not
        /// consulted here.
        /// </summary>
        public void UpdateState()
        {
            var videoBufferState = GetVideoBufferState();
            var framesState = GetFramesState();
            State = GetState(videoBufferState, framesState);

            VideoBuffer_HasIssues = (videoBufferState != VideoRecordingFeedbackState.OK);
            Encoder_HasIssues = (framesState != VideoRecordingFeedbackState.OK);

            // The forced error overrides a result already assigned to State, so State may notify
            // twice in one call.
            if (FAKE_ERROR_STATE)
            {
                FAKE_ERROR_STATE = false;
                State = VideoRecordingFeedbackState.Error;
                VideoBuffer_HasIssues = true;
                Encoder_HasIssues = false;
            }
        }

        /// <summary>
        /// Returns true while the state is OK; otherwise only once more than NOTIFICATION_INTERVAL
        /// has passed since the last real change. TimeSpan.Compare yields -1 only when the interval
        /// is shorter than the elapsed time: 12 s elapsed gives true, while exactly 10 s or 8 s
        /// gives false.
        /// </summary>
        public bool CanChangeState()
        {
            if (state == VideoRecordingFeedbackState.OK)
                return true;
            return -1 == TimeSpan.Compare(NOTIFICATION_INTERVAL, DateTime.Now - lastStateChangeTime);
        }

        /// <summary>
        /// Below 30% free buffers is Warning, and it becomes Error if more than 10 s of video was
        /// also dropped. For example, 25% free with 12 s dropped is Error, 25% with 10 s is
        /// Warning, and 30% is Normal regardless of drops.
        /// </summary>
        private InstantState GetVideoBufferInstantState()
        {
            InstantState videoBufferInstantState = InstantState.Normal;
            if (VideoBuffer_FreeBuffersPercent < 30)
            {
                if (VideoBuffer_DroppedVideoDurationSec > 10)
                {
                    videoBufferInstantState = InstantState.Error;
                }
                else
                {
                    videoBufferInstantState = InstantState.Warning;
                }
            }
            else
            {
                videoBufferInstantState = InstantState.Normal;
            }
            return videoBufferInstantState;
        }

        /// <summary>
        /// An Error now sets the sticky flag. After that, any non-Error reading, even a Warning,
        /// reports ErrorInPast, so Warning appears only before the first error.
        /// </summary>
        private VideoRecordingFeedbackState GetVideoBufferState()
        {
            VideoRecordingFeedbackState videoBufferState = VideoRecordingFeedbackState.OK;
            var instantState = GetVideoBufferInstantState();
            if (instantState == InstantState.Error)
            {
                videoBufferState = VideoRecordingFeedbackState.Error;
                hasPastBufferErrors = true;
            }
            else if (hasPastBufferErrors)
            {
                videoBufferState = VideoRecordingFeedbackState.ErrorInPast;
            }
            else if (instantState == InstantState.Warning)
            {
                videoBufferState = VideoRecordingFeedbackState.Warning;
            }
            else
            { 
                videoBufferState = VideoRecordingFeedbackState.OK;
            }
            return videoBufferState;
        }

        /// <summary>
        /// Rates the last-N-seconds average: under 10 fps is Error, 10 up to under 15 is Warning,
        /// and 15 or more is Normal, so 12 gives Warning. Values at or below -0.99, such as the
        /// initial -1, fall through to Normal.
        /// </summary>
        private InstantState GetFramesInstantState()
        {
            InstantState framesInstantState = InstantState.Normal;
            if (LastNSecAverageCapturedVideoFrameRate > -0.99 && LastNSecAverageCapturedVideoFrameRate < 10)
            {
                framesInstantState = InstantState.Error;
            }
            else if (LastNSecAverageCapturedVideoFrameRate > -0.99 && LastNSecAverageCapturedVideoFrameRate < 15)
            {
                framesInstantState = InstantState.Warning;
            }
            else
            {
                framesInstantState = InstantState.Normal;
            }
            return framesInstantState;
        }

        /// <summary>
        /// Uses the same sticky pattern as the buffer, but a warning here maps to FramesWarning.
        /// Each call that rates an Error adds one to IntervalWithFramesErrorsSec, so that count
        /// follows the number of Error evaluations.
        /// </summary>
        private VideoRecordingFeedbackState GetFramesState()
        {
            VideoRecordingFeedbackState framesState = VideoRecordingFeedbackState.OK;
            var instantState = GetFramesInstantState();
            if (instantState == InstantState.Error)
            {
                framesState = VideoRecordingFeedbackState.Error;
                hasPastFramesErrors = true;
                IntervalWithFramesErrorsSec += 1;
            }
            else if (hasPastFramesErrors)
            {
                framesState = VideoRecordingFeedbackState.ErrorInPast;
            }
            else if (instantState == InstantState.Warning)
            {
                framesState = VideoRecordingFeedbackState.FramesWarning;
            }
            else
            {
                framesState = VideoRecordingFeedbackState.OK;
            }
            return framesState;
        }

        /// <summary>
        /// Priority merge: Error from either part wins, then ErrorInPast from either part, then a
        /// buffer Warning, then FramesWarning, else OK. For example, buffer Warning with frames
        /// FramesWarning gives Warning.
        /// </summary>
        private static VideoRecordingFeedbackState GetState(VideoRecordingFeedbackState videoBufferState, VideoRecordingFeedbackState framesState)
        {
            if (videoBufferState == VideoRecordingFeedbackState.Error || framesState == VideoRecordingFeedbackState.Error)
                return VideoRecordingFeedbackState.Error;
            if (videoBufferState == VideoRecordingFeedbackState.ErrorInPast || framesState == VideoRecordingFeedbackState.ErrorInPast)
                return VideoRecordingFeedbackState.ErrorInPast;
            if (videoBufferState == VideoRecordingFeedbackState.Warning)
                return VideoRecordingFeedbackState.Warning;
            if (framesState == VideoRecordingFeedbackState.FramesWarning)
                return VideoRecordingFeedbackState.FramesWarning;
            return VideoRecordingFeedbackState.OK;
        }

        /// <summary>
        /// Copies only from another VideoRecordingFeedback; null or any other implementation is
        /// silently ignored. State is assigned after the metrics and sticky flags, so its
        /// notification fires once they are in place. It restarts the hold timer only if the state
        /// differs, and lastStateChangeTime itself is not copied.
        /// </summary>
        public void Copy(IVideoRecordingFeedback another)
        {
            VideoRecordingFeedback anotherVideoRecordingFeedback = another as VideoRecordingFeedback;
            if (anotherVideoRecordingFeedback == null)
                return;

            VideoBuffer_FreeBuffersPercent = anotherVideoRecordingFeedback.VideoBuffer_FreeBuffersPercent;
            VideoBuffer_DroppedVideoDurationSec = anotherVideoRecordingFeedback.VideoBuffer_DroppedVideoDurationSec;
            VideoBuffer_IssueCount = anotherVideoRecordingFeedback.VideoBuffer_IssueCount;
            Encoder_OverallDroppedAndInsertedVideoFrameSec = anotherVideoRecordingFeedback.Encoder_OverallDroppedAndInsertedVideoFrameSec;
            Encoder_CurrentDroppedAndInsertedVideoFrameRate = anotherVideoRecordingFeedback.Encoder_CurrentDroppedAndInsertedVideoFrameRate;
            OverallCapturedVideoFrameRate = anotherVideoRecordingFeedback.OverallCapturedVideoFrameRate;
            CurrentCapturedVideoFrameRate = anotherVideoRecordingFeedback.CurrentCapturedVideoFrameRate;
            LastNSecAverageCapturedVideoFrameRate = anotherVideoRecordingFeedback.LastNSecAverageCapturedVideoFrameRate;
            IntervalWithFramesErrorsSec = anotherVideoRecordingFeedback.IntervalWithFramesErrorsSec;
            hasPastBufferErrors = anotherVideoRecordingFeedback.hasPastBufferErrors;
            hasPastFramesErrors = anotherVideoRecordingFeedback.hasPastFramesErrors;

            State = anotherVideoRecordingFeedback.State;
            VideoBuffer_HasIssues = anotherVideoRecordingFeedback.VideoBuffer_HasIssues;
            Encoder_HasIssues = anotherVideoRecordingFeedback.Encoder_HasIssues;
        }

        /// <summary>
        /// A null dictionary is a no-op. Dictionary.Add throws on an existing key, so the
        /// dictionary must not already hold these keys, for example from an earlier call. The int
        /// drop rate still gets the three-decimal format, so 3 becomes 3.000.
        /// </summary>
        public void ToStats(Dictionary<string, string> stats)
        {
            if (stats == null)
                return;
            stats.Add("videoRecordingFeedback.State", State.ToString());
            stats.Add("videoRecordingFeedback.VideoBuffer_HasIssues", VideoBuffer_HasIssues.ToString());
            stats.Add("videoRecordingFeedback.VideoBuffer_IssueCount", VideoBuffer_IssueCount.ToString());
            stats.Add("videoRecordingFeedback.VideoBuffer_FreeBuffersPercent", VideoBuffer_FreeBuffersPercent.ToString());
            stats.Add("videoRecordingFeedback.VideoBuffer_DroppedVideoDurationSec", VideoBuffer_DroppedVideoDurationSec.ToString());
            stats.Add("videoRecordingFeedback.Encoder_HasIssues", Encoder_HasIssues.ToString());
            stats.Add("videoRecordingFeedback.Encoder_OverallDroppedAndInsertedVideoFrameSec", Encoder_OverallDroppedAndInsertedVideoFrameSec.ToString("0.000", CultureInfo.InvariantCulture));
            stats.Add("videoRecordingFeedback.Encoder_CurrentDroppedAndInsertedVideoFrameRate", Encoder_CurrentDroppedAndInsertedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture));
            stats.Add("videoRecordingFeedback.OverallCapturedVideoFrameRate", OverallCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture));
            stats.Add("videoRecordingFeedback.CurrentCapturedVideoFrameRate", CurrentCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture));
            stats.Add("videoRecordingFeedback.LastNSecAverageCapturedVideoFrameRate", LastNSecAverageCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture));
            stats.Add("videoRecordingFeedback.IntervalWithFramesErrorsSec", IntervalWithFramesErrorsSec.ToString());
            stats.Add("videoRecordingFeedback.IntervalWithErrorsSec", IntervalWithErrorsSec.ToString());
        }

        /// <summary>
        /// Writes the same snapshot as one DEBUG log line through the shared Logger.
        /// </summary>
        public void Trace(string prefix)
        {
            Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.DEBUG, $"VideoRecordingFeedback:{prefix} VideoBuffer: HasIssues={VideoBuffer_HasIssues}, FreeBuffersPercent={VideoBuffer_FreeBuffersPercent}%, DroppedVideoDurationSec={VideoBuffer_DroppedVideoDurationSec}, IssueCount={VideoBuffer_IssueCount}; Encoder: HasIssues={Encoder_HasIssues}, OverallDroppedAndInsertedVideoFrameSec={Encoder_OverallDroppedAndInsertedVideoFrameSec.ToString("0.000", CultureInfo.InvariantCulture)}, CurrentDroppedAndInsertedVideoFrameRate={Encoder_CurrentDroppedAndInsertedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture)}%; AVG: OverallCapturedVideoFrameRate={OverallCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture)}, CurrentCapturedVideoFrameRate={CurrentCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture)}, LastNSecAverageCapturedVideoFrameRate={LastNSecAverageCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture)}, LowCapturedVideoFrameRateIntervalSec={IntervalWithFramesErrorsSec}, IntervalWithErrorsSec={IntervalWithErrorsSec}; ==> state={State}");
        }

    }
}
