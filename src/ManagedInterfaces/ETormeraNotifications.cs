namespace ManagedInterfaces
{
    public enum ETormeraNotifications
    {
        STARTUP
    }
}
