/*
 * Syncs playlist descriptions through a SyncCollection bound to playlists, all in one group under
 * the empty key. Ids are random Guids stored on the playlist with SetUUID. Deletion is marked on
 * the playlist object itself through IsDeleted and SetDeleted.
 */
using System;
using System.Reflection;
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    internal class PlaylistsCollection : SyncCollection<PlaylistDescription>
    {
        public PlaylistsCollection(ITormeraLogin tormeraLogin,
                                       String path,
                                       String uuid,
                                       TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback,
                                       CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.playlists, new PlaylistsMetadata(), tormeraLogin, path, uuid, authenticationFailedCallback, certificationFailedCallback)
        {
        }
    }

    internal class PlaylistsMetadata : PayloadMetadata<PlaylistDescription>
    {
        protected override string _GenerateId(PlaylistDescription playlist)
        {
            // A new random id on every call; the playlist keeps it only after _SetSyncId stores
            // it.
            return Guid.NewGuid().ToString();
        }

        protected override bool _IsDeleted(PlaylistDescription playlist)
        {
            return playlist.IsDeleted();
        }

        protected override void _SetDeleted(PlaylistDescription playlist)
        {
            playlist.SetDeleted();
        }

        protected override String _GroupByProperty(PlaylistDescription playlist)
        {
            // Every playlist shares the empty group, which is why PlaylistsSynchronizer lists them
            // with ItemsFromList(String.Empty).
            return String.Empty;
        }

        protected override PropertyInfo _GroupByPropertyInfo(PlaylistDescription playlist)
        {
            return null;
        }

        protected override void _SetSyncId(PlaylistDescription playlist, string id)
        {
            playlist.SetUUID(id);
        }
    }
}
