/*
 * Names of the synced collections, including playlists and their playlistentries.
 */
namespace ManagedInterfaces
{
    public enum eCollection
    {
        lrupodcasts,
        lrustations,
        namingrules,
        pinnedpodcasts,
        pinnedradio,
        playlistentries,
        playlists
    }
}
