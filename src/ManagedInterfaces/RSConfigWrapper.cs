namespace ManagedInterfaces
{
    /// <summary>
    /// The kernel's config store. The kernel sets Instance when it starts.
    /// </summary>
    public abstract class RSConfigWrapper
    {
        public static RSConfigWrapper Instance { get; protected set; }

        public abstract IAutoRipConfig getAutoRipConfig();
        public abstract ICommonConfig getCommonConfig();
        public abstract IPodcastConfig getPodcastConfig();

        /// <summary>
        /// Stops the thread that reports config changes made outside this program.
        /// </summary>
        public abstract void stopRSConfigNotificationsThread();
    }
}
