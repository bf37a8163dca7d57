/*
 * Why a recording timer stopped; none is zero, the value an unset field holds.
 */
namespace ManagedInterfaces
{
    public enum eRecordingTimerStopCode
    {
        none,
        finished,
        cancelled,
        unknown,
        time_expired,
        connect_error,
        critical_op,
        bandwidth_limit,
        server_running
    }
}
