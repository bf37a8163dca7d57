using Capture;
using CaptureCore;
using Xunit;

namespace IxroVex.Tests
{
    public class CaptureTests
    {
        [Fact]
        public void RecordingHealthWarnsOnLowBuffersAndLatchesAnError()
        {
            var feedback = new VideoRecordingFeedback();
            feedback.VideoBuffer_FreeBuffersPercent = 20;
            feedback.UpdateState();
            Assert.Equal(VideoRecordingFeedbackState.Warning, feedback.State);

            feedback.VideoBuffer_DroppedVideoDurationSec = 11;
            feedback.UpdateState();
            Assert.Equal(VideoRecordingFeedbackState.Error, feedback.State);

            feedback.VideoBuffer_FreeBuffersPercent = 100;
            feedback.UpdateState();
            Assert.Equal(VideoRecordingFeedbackState.ErrorInPast, feedback.State);
        }

        [Fact]
        public void RecordingHealthRatesLowFrameRates()
        {
            var feedback = new VideoRecordingFeedback();
            feedback.LastNSecAverageCapturedVideoFrameRate = 12;
            feedback.UpdateState();
            Assert.Equal(VideoRecordingFeedbackState.FramesWarning, feedback.State);

            feedback.LastNSecAverageCapturedVideoFrameRate = 9;
            feedback.UpdateState();
            Assert.Equal(VideoRecordingFeedbackState.Error, feedback.State);
            Assert.Equal(1, feedback.IntervalWithErrorsSec);
        }
    }
}
