namespace JobLimit
{
    /// <summary>
    /// The job limit logic as the kernel sees it (RTBusinessLogic.JobLimitBusinessLogic,
    /// implemented by JobLimitBusinessLogicCSS): it reports progress and asks whether the job is
    /// running or finished.
    /// </summary>
    public interface IJobLimitBussinessLogic
    {
        eJobType GetRunningJobType();
        void StopJobLimit();
        void IncrementData(long bits);
        void IncrementSeconds(long sec);
        void IncrementTrackCount(long t);
        bool IsJobFinished();
        bool IsJobRunning();
        void SetJobManagerWrapper(IJobManagerWrapper w);
    }
}
