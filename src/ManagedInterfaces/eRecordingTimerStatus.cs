/*
 * Recording timer states, listed from scheduled through running to stopped or failed.
 */
namespace ManagedInterfaces
{
    public enum eRecordingTimerStatus
    {
        scheduled,
        starting,
        running,
        stopping,
        stopped,
        failed
    }
}
