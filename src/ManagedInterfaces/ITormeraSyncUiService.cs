/*
 * Sync UI service with no members beyond the playlist synchronizer notifier it extends.
 */
namespace ManagedInterfaces
{
    public interface ITormeraSyncUiService : IPlaylistSynchronizerNotifier
    {
    }
}
