namespace ManagedInterfaces
{
    /// <summary>
    /// The kernel's capture core, as far as the dashboard uses it.
    /// </summary>
    public interface ICaptureCoreManaged
    {
        IOpenedSourcesMonitor GetConvertedOpenedSourcesMonitor();
    }
}
