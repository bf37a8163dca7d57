namespace ManagedInterfaces
{
    /// <summary>
    /// An activity registered with the kernel, shown while it runs.
    /// </summary>
    public interface ITormeraAction
    {
        void setActionStatus(bool status);
        void unregisterAction();
    }
}
