/*
 * Kinds of critical operation; at present video session start is the only one.
 */
namespace ManagedInterfaces
{
    public enum CriticalOperationType
    {
        CO_VideoSessionStart
    }
}
