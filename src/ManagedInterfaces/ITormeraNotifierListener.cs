namespace ManagedInterfaces
{
    /// <summary>
    /// Told by the kernel when the notifier (the tray helper process) starts, stops, or has its
    /// auto start changed.
    /// </summary>
    public interface ITormeraNotifierListener
    {
        void onTormeraNotifierStarted();
        void onTormeraNotifierStopped();
        void onTormeraNotifierAutoStartChanged();
    }
}
