/*
 * Tray icon that can only be shown or hidden through this interface.
 */
namespace ManagedInterfaces
{
    public interface ITormeraTrayIcon
    {
        void Show();
        void Hide();
    }
}
