namespace ManagedInterfaces
{
    public enum ETormeraNotifications
    {
        STARTUP,
        /// <summary>
        /// Stop all running activities (stop-all command, lost device, exit).
        /// </summary>
        STOP_ALL,
        /// <summary>
        /// Stop all running activities before the system suspends.
        /// </summary>
        WEAK_STOP_ALL
    }
}
