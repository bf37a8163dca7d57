namespace IxroVex
{
    /// <summary>
    /// Passed to every component while the kernel collects the interfaces the components offer.
    /// </summary>
    public class InterfacesCollector
    {
    }
}
