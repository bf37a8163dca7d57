/*
 * Whether only the best streams or all streams are taken.
 */
namespace ManagedInterfaces
{
    public enum eMultiStreams
    {
        best_streams,
        all_streams
    }
}
