/*
 * Declares two callbacks. One reports an active view change with a restart flag. The other reports
 * a changed license along with an action, a view, a product name and a key.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public interface IRSManagedLicenseManagerListener
    {
        void onActiveViewChanged(ManagedInterfaces.TormeraViewType newView, bool bAllowRestart);
        void OnLicenseWasChanged(ManagedInterfaces.EnumActionAfterLicenseOk action, ManagedInterfaces.TormeraViewType newView, string productName, string productKey);
    }

    //-----------------------------------------------------------------------//
}
