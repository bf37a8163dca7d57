/*
 * Wraps an adaptive-streaming joiner as a post-processing queue job for one capture item. startJob
 * begins the join and marks the job Started. Each getJobProgress poll either reports the joiner's
 * percent progress or, once the joiner says the join is ready, settles the state to Succeeded or
 * Failed from the join result. writeJobResultTo then copies the joined file's path into the item
 * data.
 */
using System;
using PostProcessing;
using BelsaTra.Utils;

namespace IxroVex
{
    public class AdaptiveStreamJoining_PPQJob : PPQJob
    {
        /// <summary>
        /// Format string for the progress status text, with the progress integer passed as argument
        /// {0}; left at the default empty string, statusText stays empty.
        /// </summary>
        public static string DisplayFormat = string.Empty;

        PostProcessing.JobStateType jobState = PostProcessing.JobStateType.FreshlyCreated;
        ManagedInterfaces.IAdaptiveStreamingJoiner joiner = null;
        CaptureCore.CaptureCoreTormeraItemBase captureCoreItem = null;
        public AdaptiveStreamJoining_PPQJob(ManagedInterfaces.IAdaptiveStreamingJoiner joiner, CaptureCore.CaptureCoreTormeraItemBase item)
        {
            this.joiner = joiner;
            captureCoreItem = item;
        }

        public override PostProcessing.JobStateType getState()
        {
            return jobState;
        }
        public override void writeJobResultTo(SolneTor.TormeraItemData itemData)
        {
            string path = joiner.getCurrentJoinResult().FilePath;
            itemData.currentFilePath = path;
        }

        public override bool startJob()
        {
            bool result = joiner.startJoin(captureCoreItem);
       
            jobState = PostProcessing.JobStateType.Started;
            return result;
        }
        public override bool stopJob()
        {
            jobState = PostProcessing.JobStateType.FreshlyCreated;
            joiner.stopCurrentJoin();
            return true;
        }
        public override void releaseJob()
        {
        }
        public override void getJobProgress(PostProcessing.PPQJobProgressInfo info)
        {
            if (joiner.isCurrentJoinReady())
            {
                bool success = joiner.getCurrentJoinResult().IsSuccessful;
                // Once the join is ready, only the state changes; statusText and progress keep
                // their last reported values.
                jobState = success ? PostProcessing.JobStateType.Succeeded : PostProcessing.JobStateType.Failed;
            }
            else
            {
                int progress = joiner.getJoinProgress();
                info.statusText = String.Format(DisplayFormat, progress);
                info.progress = progress;
            }
        }
    }
}
