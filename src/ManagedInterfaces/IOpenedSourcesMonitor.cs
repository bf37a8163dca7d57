namespace ManagedInterfaces
{
    /// <summary>
    /// The kernel's monitor of the sources (sites, players) that are currently open. It is only
    /// passed on to the capture side.
    /// </summary>
    public interface IOpenedSourcesMonitor
    {
    }
}
