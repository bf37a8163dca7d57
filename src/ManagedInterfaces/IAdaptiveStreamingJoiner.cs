namespace ManagedInterfaces
{
    /// <summary>
    /// Joins the downloaded parts of an adaptive stream into one file, one item at a time.
    /// </summary>
    public interface IAdaptiveStreamingJoiner
    {
        bool startJoin(CaptureCore.CaptureCoreTormeraItemBase item);
        void stopCurrentJoin();
        bool isCurrentJoinReady();

        /// <summary>
        /// Percent done of the current join.
        /// </summary>
        int getJoinProgress();
        AdaptiveStreamingJoinResult getCurrentJoinResult();
    }
}
