using System.Collections.Generic;
using System.Globalization;
using Capture;
using ManagedInterfaces;
using BelsaTra.Utils;
using BelsaTra.BaseServicesNet;

namespace CaptureCore
{
	public class RegularStats
	{
        private string videoSize = string.Empty;
        private VideoCaptureStatusStats videoCaptureStatusStats = new VideoCaptureStatusStats();
        private VideoRecordingFeedbackStats videoRecordingFeedbackStats = new VideoRecordingFeedbackStats();
        private SystemLoadStats systemLoadStats = new SystemLoadStats();

        private bool useAvg = false;

        #region Updates
        public void Update_Item(string videoSize)
        {
            this.videoSize = videoSize;
        }

        public void Update_VideoCaptureStatus(VideoCaptureStatus status)
        {
            videoCaptureStatusStats.Update(status);
        }

        public void Update_VideoRecordingFeedback(IVideoRecordingFeedback feedback, bool stateChanged, bool performancewarnTriggered)
        {
            videoRecordingFeedbackStats.Update(feedback, stateChanged, performancewarnTriggered);
        }

        public void Update_SystemLoad(int usedBuffersPercent, SystemLoadParameters systemLoadParams, int systemLoad)
        {
            systemLoadStats.Update(usedBuffersPercent, systemLoadParams, systemLoad);
        }
        #endregion


        public void Summarize()
        {
            useAvg = true;
            videoCaptureStatusStats.Summarize();
            videoRecordingFeedbackStats.Summarize();
            systemLoadStats.Summarize();
        }

        public override string ToString()
        {
            string sVideoSize = !string.IsNullOrEmpty(videoSize) ? $"VideoSize: {videoSize}" : "";
            return $"{{ {sVideoSize}, {videoCaptureStatusStats.ToString()}, {videoRecordingFeedbackStats.ToString()}, {systemLoadStats.ToString()} }}";
        }




        private class VideoCaptureStatusStats
        {
            private VideoCaptureStatus status = null;
            private bool useAvg = false;

            #region Updates
            public void Update(VideoCaptureStatus status)
            {
                this.status = status;
            }
            #endregion

            public void Summarize()
            {
                useAvg = true;
            }

            public override string ToString()
            {
                if (status == null)
                    return string.Empty;
                return $"VideoCaptureStatus: {{ droppedVideoFrames_byEncoder: {status.droppedVideoFrames_byEncoder.ToString()}, " +
                    $"insertedVideoFrames_byEncoder: {status.insertedVideoFrames_byEncoder.ToString()}, " +
                    $"videoBufferOverflowCount: {status.videoBufferOverflowCount.ToString()}, " +
                    $"droppedVideoFrames_byVideoBufferOverflow: {status.droppedVideoFrames_byVideoBufferOverflow.ToString()}, " +
                    $"droppedAudioDuration_byVideoBufferOverflow: {status.droppedAudioDurationSec_byVideoBufferOverflow.ToString("0.000", CultureInfo.InvariantCulture)}s, " +
                    $"audioBufferOverflowCount: {status.audioBufferOverflowCount.ToString()}, " +
                    $"droppedAudioDuration_byAudioBufferOverflow: {status.droppedAudioDurationSec_byAudioBufferOverflow.ToString("0.000", CultureInfo.InvariantCulture)}s }}";
            }
        }

        private class VideoRecordingFeedbackStats
        {
            private IVideoRecordingFeedback feedback = null;
            private bool stateChanged = false;
            private bool performancewarnTriggered = false;

            private AverageDoubleValue encoder_CurrentDroppedAndInsertedVideoFrameRate_avg = new AverageDoubleValue(0);
            private AverageDoubleValue overallCapturedVideoFrameRate_avg = new AverageDoubleValue(0);
            private AverageDoubleValue currentCapturedVideoFrameRate_avg = new AverageDoubleValue(0);
            private AverageDoubleValue lastNSecAverageCapturedVideoFrameRate_avg = new AverageDoubleValue(-1);

            private bool useAvg = false;

            #region Updates
            public void Update(IVideoRecordingFeedback feedback, bool stateChanged, bool performancewarnTriggered)
            {
                this.feedback = feedback;
                this.stateChanged = stateChanged;
                this.performancewarnTriggered = performancewarnTriggered;
                encoder_CurrentDroppedAndInsertedVideoFrameRate_avg.Update(feedback.Encoder_CurrentDroppedAndInsertedVideoFrameRate);
                overallCapturedVideoFrameRate_avg.Update(feedback.OverallCapturedVideoFrameRate);
                currentCapturedVideoFrameRate_avg.Update(feedback.CurrentCapturedVideoFrameRate);
                if (feedback.LastNSecAverageCapturedVideoFrameRate > -0.999)
                    lastNSecAverageCapturedVideoFrameRate_avg.Update(feedback.LastNSecAverageCapturedVideoFrameRate);
            }
            #endregion

            public void Summarize()
            {
                useAvg = true;
            }

            public override string ToString()
            {
                if (feedback == null)
                    return string.Empty;
                return $"VideoRecordingFeedback: {{ VideoBuffer: {{ HasIssues: {feedback.VideoBuffer_HasIssues}, FreeBuffers: {feedback.VideoBuffer_FreeBuffersPercent}%, DroppedVideoDuration: {feedback.VideoBuffer_DroppedVideoDurationSec}s, IssueCount: {feedback.VideoBuffer_IssueCount} }}, " +
                    $"Encoder: {{ HasIssues: {feedback.Encoder_HasIssues}, OverallDroppedAndInsertedVideoDuration: {feedback.Encoder_OverallDroppedAndInsertedVideoFrameSec}s, CurrentDroppedAndInsertedVideoFrameRate: {(!useAvg ? feedback.Encoder_CurrentDroppedAndInsertedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture) : encoder_CurrentDroppedAndInsertedVideoFrameRate_avg.Value.ToString("0.000", CultureInfo.InvariantCulture))}fps, OverallCapturedVideoFrameRate: {(!useAvg ? feedback.OverallCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture) : overallCapturedVideoFrameRate_avg.Value.ToString("0.000", CultureInfo.InvariantCulture))}fps, CurrentCapturedVideoFrameRate: {(!useAvg ? feedback.CurrentCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture) : currentCapturedVideoFrameRate_avg.Value.ToString("0.000", CultureInfo.InvariantCulture))}fps, LastNSecAverageCapturedVideoFrameRate: {(!useAvg ? feedback.LastNSecAverageCapturedVideoFrameRate.ToString("0.000", CultureInfo.InvariantCulture) : lastNSecAverageCapturedVideoFrameRate_avg.Value.ToString("0.000", CultureInfo.InvariantCulture))}fps, LowCapturedVideoFrameRateInterval: {feedback.IntervalWithFramesErrorsSec}s, IntervalWithErrors: {feedback.IntervalWithErrorsSec}s }}, " +
                    $"state={feedback.State}, stateChanged: {stateChanged}, Incident.performancewarn: {performancewarnTriggered} }}";
            }
        }

        private class SystemLoadStats
        {
            private int usedBuffersPercent = 0;
            private SystemLoadParameters systemLoadParams = null;
            private int systemLoad = 0;

            private AverageDoubleValue usedBuffersPercent_avg = new AverageDoubleValue(0);
            private AverageDoubleValue cpuUsagePercent_avg = new AverageDoubleValue(0);
            private Dictionary<string, AverageDoubleValue> diskUsagePercent_avg = new Dictionary<string, AverageDoubleValue>();
            private AverageDoubleValue systemLoad_avg = new AverageDoubleValue(0);

            private bool useAvg = false;

            #region Updates
            public void Update(int usedBuffersPercent, SystemLoadParameters systemLoadParams, int systemLoad)
            {
                this.usedBuffersPercent = usedBuffersPercent;
                this.systemLoadParams = systemLoadParams;
                this.systemLoad = systemLoad;

                usedBuffersPercent_avg.Update(usedBuffersPercent);
                cpuUsagePercent_avg.Update(systemLoadParams.cpuUsagePercent);
                foreach (var l in systemLoadParams.diskUsagePercent)
                {
                    if (!diskUsagePercent_avg.ContainsKey(l.Key))
                        diskUsagePercent_avg[l.Key] = new AverageDoubleValue(l.Value);
                    diskUsagePercent_avg[l.Key].Update(l.Value);
                }
                systemLoad_avg.Update(systemLoad);
            }
            #endregion

            public void Summarize()
            {
                useAvg = true;
            }

            public override string ToString()
            {
                if (systemLoadParams == null) return string.Empty;
                string diskUsagePercentString = string.Empty;

                if (!useAvg)
                {
                    foreach (var kvp in systemLoadParams.diskUsagePercent)
                    {
                        if (!string.IsNullOrEmpty(diskUsagePercentString)) diskUsagePercentString += ", ";
                        diskUsagePercentString += $"diskUsage({kvp.Key}): {kvp.Value}%";
                    }
                }
                else
                {
                    foreach (var kvp in diskUsagePercent_avg)
                    {
                        if (!string.IsNullOrEmpty(diskUsagePercentString)) diskUsagePercentString += ", ";
                        diskUsagePercentString += $"diskUsage({kvp.Key}): {kvp.Value.Value.ToString("0.000", CultureInfo.InvariantCulture)}%";
                    }
                }


                return $"SystemLoad: {{ usedVideoBuffers: {(!useAvg ? usedBuffersPercent.ToString() : usedBuffersPercent_avg.Value.ToString("0.000", CultureInfo.InvariantCulture))}%, cpuUsage: {(!useAvg ? systemLoadParams.cpuUsagePercent.ToString() : cpuUsagePercent_avg.Value.ToString("0.000", CultureInfo.InvariantCulture))}%, {diskUsagePercentString}, ==> systemLoad: {(!useAvg ? systemLoad.ToString() : systemLoad_avg.Value.ToString("0.000", CultureInfo.InvariantCulture))}% }}";
            }
        }
    }
}
