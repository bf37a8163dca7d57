/*
 * Choice of whether sync listeners are notified: enabled, disabled or forced.
 */
namespace ManagedInterfaces
{
    public enum NotifySyncListener
    {
        EnableNotification,
        DisableNotification,
        ForceNotification
    }
}
