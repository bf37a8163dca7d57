using System.Windows;
using ManagedInterfaces;

namespace Dialog_API
{
    /// <summary>
    /// A window that shows a server-defined web dialog.
    /// </summary>
    public interface IGenericDialogAPIWnd
    {
        void SetLicenseManager(ILicenseManager licenseManager);

        Window GetTheWindow();

        void SetCaption(string caption);

        void SetCloseButtonText(string text);

        void SetChildVisibilities(Visibility header, Visibility footer);

        void SetWebBrowserURL(string url);

        void SetDialogTiming(DialogTimingStay timing);
    }
}
