namespace PostProcessing
{
    /// <summary>
    /// Filled by a job when the queue polls its progress.
    /// </summary>
    public class PPQJobProgressInfo
    {
        public string statusText;
        public int progress;
    }
}
