using System;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    /// <summary>
    /// Creates the per-account sync collections and switches them when the account changes.
    /// Initialize must run before the collections are used.
    /// </summary>
    public class TormeraSync
    {
        public delegate void AuthenticationFailedDelegate();

        private static readonly object instanceLock = new object();
        private static TormeraSync instance = null;

        public static TormeraSync Instance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                    instance = new TormeraSync();
                return instance;
            }
        }

        private TormeraSync()
        {
        }

        public SyncCollection<PlaylistDescription> Playlists { get; private set; }
        public SyncCollection<PlaylistEntry> PlaylistEntries { get; private set; }

        /// <summary>
        /// Creates the collections for the login's current account. localDataPath must end with a
        /// directory separator; uuid is sent with every upload as the event resource.
        /// </summary>
        public void Initialize(ITormeraLogin tormeraLogin, string localDataPath, string uuid)
        {
            Playlists = new PlaylistsCollection(tormeraLogin, localDataPath, uuid, onAuthenticationFailed, onCertificationValidationFailed);
            PlaylistEntries = new PlaylistEntryCollection(tormeraLogin, localDataPath, uuid, onAuthenticationFailed, onCertificationValidationFailed);
        }

        /// <summary>
        /// Moves every collection to the new account; keepSyncData uploads the local items into it.
        /// </summary>
        public void onAccountChanged(ITormeraLoginAccount account, bool keepSyncData)
        {
            if (Playlists == null || PlaylistEntries == null)
                return;

            Playlists.OnLoginStateChange(account, keepSyncData);
            PlaylistEntries.OnLoginStateChange(account, keepSyncData);

            Playlists.OnLoginDone();
            PlaylistEntries.OnLoginDone();
        }

        private void onAuthenticationFailed()
        {
            Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "TormeraSync: authentication at the storage server failed");
        }

        private void onCertificationValidationFailed()
        {
            Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "TormeraSync: certificate validation of the storage server failed");
        }
    }
}
