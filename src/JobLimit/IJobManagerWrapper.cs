namespace JobLimit
{
    /// <summary>
    /// The recording kernel's job manager: told the limit kind and its range when a job starts.
    /// </summary>
    public interface IJobManagerWrapper
    {
        void StartJob(eJobType jobType, long progressRange);
    }
}
