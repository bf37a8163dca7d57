/*
 * Syncs playlist entries through a SyncCollection bound to playlistentries, grouped by the id of
 * the playlist each entry belongs to. Each call to _GenerateId returns a new random Guid, so an
 * entry keeps a stable id only through the value _SetSyncId stores with SetUUID. Deleted state is
 * read from and written to the entry itself.
 */
using System;
using System.Reflection;
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    internal class PlaylistEntryCollection : SyncCollection<PlaylistEntry>
    {
        public PlaylistEntryCollection(ITormeraLogin tormeraLogin,
                                       String path,
                                       String uuid,
                                       TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback,
                                       CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.playlistentries, new PlaylistEntryMetadata(), tormeraLogin, path, uuid, authenticationFailedCallback, certificationFailedCallback)
        {
        }
    }

    internal class PlaylistEntryMetadata : PayloadMetadata<PlaylistEntry>
    {
        protected override string _GenerateId(PlaylistEntry playlistEntry)
        {
            // A fresh Guid on every call: two calls for the same entry give different ids.
            return Guid.NewGuid().ToString();
        }

        protected override bool _IsDeleted(PlaylistEntry playlistEntry)
        {
            return playlistEntry.IsDeleted();
        }

        protected override void _SetDeleted(PlaylistEntry playlistEntry)
        {
            playlistEntry.SetDeleted();
        }

        protected override String _GroupByProperty(PlaylistEntry playlistEntry)
        {
            // The group key is the playlist uuid that PlaylistsSynchronizer.AddNew writes into
            // PlaylistId and that GetTrackList passes to ItemsFromList.
            return playlistEntry.PlaylistId;
        }

        protected override PropertyInfo _GroupByPropertyInfo(PlaylistEntry playlistEntry)
        {
            return null;
        }

        protected override void _SetSyncId(PlaylistEntry playlistEntry, string id)
        {
            playlistEntry.SetUUID(id);
        }
    }
}
