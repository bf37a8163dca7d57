/*
 * Declares three parameterless notifications: filter changed, view changed and view loaded.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public interface IMusicUniverseViewPort
    {
        void FilterChanged();
        void ViewChanged();
        void ViewLoaded();
    }
}
