namespace PostProcessing
{
    /// <summary>
    /// A job the managed side puts into the post-processing queue next to an item
    /// (IPostProcessing.AddTormeraItem). Only the state is required; a job that does no work of its
    /// own, such as the placeholder for a running radio recording, keeps the defaults: it cannot be
    /// started, stopping it succeeds, and it reports no progress and no result.
    /// </summary>
    public abstract class PPQJob
    {
        public abstract JobStateType getState();

        public virtual bool startJob()
        {
            return false;
        }

        public virtual bool stopJob()
        {
            return true;
        }

        public virtual void releaseJob()
        {
        }

        public virtual void getJobProgress(PPQJobProgressInfo info)
        {
        }

        public virtual void writeJobResultTo(SolneTor.TormeraItemData itemData)
        {
        }

        /// <summary>
        /// True hides the queue screen's actions (stop, cancel, ...) for the item.
        /// </summary>
        public virtual bool NoActionsAllowedInPpqGui()
        {
            return false;
        }
    }
}
