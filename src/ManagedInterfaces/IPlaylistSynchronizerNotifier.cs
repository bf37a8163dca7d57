/*
 * Told when the playlist synchronizer should refresh or its account changed.
 */
namespace ManagedInterfaces
{
    public interface IPlaylistSynchronizerNotifier
    {
        void playlistSynchronizerRefresh();
        void playlistSynchronizerAccountChanged();
    }
}
