/*
 * Song detection rate settings, numbered from unrestricted at zero up to good at two.
 */
namespace ManagedInterfaces
{
    public enum eSongDetectionRate
    {
        unrestricted,
        medium,
        good
    }
}
