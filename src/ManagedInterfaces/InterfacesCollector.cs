namespace ManagedInterfaces
{
    /// <summary>
    /// Gathers the interfaces the components offer to the kernel. The components hand it on
    /// unchanged.
    /// </summary>
    public class InterfacesCollector
    {
    }
}
