/*
 * Owns one process-wide set of sync collections that follow the signed-in account. Instance
 * creates the single object lazily under a lock. Initialize builds the collections and registers
 * each one's login handlers in two lists. onAccountChanged then runs all state-change handlers
 * first and all done handlers after them. Authentication and certificate failures reported by any
 * collection are written to the log.
 */
using System;
using System.Collections.Generic;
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
            // The lock keeps two threads calling at the same time from each creating their own
            // instance.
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

        /// <summary>
        /// These three are kept as properties for callers. They stay null until Initialize has run.
        /// </summary>
        public SyncCollection<PlaylistDescription> Playlists { get; private set; }
        public SyncCollection<PlaylistEntry> PlaylistEntries { get; private set; }
        public SyncCollection<LRUStation> LRUStations { get; private set; }

        private readonly List<Action<ITormeraLoginAccount, bool>> loginStateChanges = new List<Action<ITormeraLoginAccount, bool>>();
        private readonly List<Action> loginDones = new List<Action>();

        /// <summary>
        /// Creates the 7 per-account collections. localDataPath must end with a directory separator
        /// (the local cache files are {localDataPath}{username}_{collection}.txt); uuid is sent with
        /// every upload as the event resource.
        /// </summary>
        public void Initialize(ITormeraLogin tormeraLogin, string localDataPath, string uuid)
        {
            // Every collection gets the same login, path, uuid and the two failure callbacks, so
            // failures from all of them end up in the same log lines.
            Playlists = new PlaylistsCollection(tormeraLogin, localDataPath, uuid, onAuthenticationFailed, onCertificationValidationFailed);
            PlaylistEntries = new PlaylistEntryCollection(tormeraLogin, localDataPath, uuid, onAuthenticationFailed, onCertificationValidationFailed);
            LRUStations = new LRUStationCollection(tormeraLogin, localDataPath, uuid, onAuthenticationFailed, onCertificationValidationFailed);
            // The lists are cleared before the new collections are registered. A second Initialize
            // therefore leaves the handlers of the replaced collections out of later account
            // changes.
            loginStateChanges.Clear();
            loginDones.Clear();
            track(Playlists);
            track(PlaylistEntries);
            track(LRUStations);
            // These four collections are built only to be registered. Their login handlers keep
            // them reachable, although no property exposes them.
            track(new LRUPodcastCollection(tormeraLogin, localDataPath, uuid, onAuthenticationFailed, onCertificationValidationFailed));
            track(new NamingRulesCollection(tormeraLogin, localDataPath, uuid, onAuthenticationFailed, onCertificationValidationFailed));
            track(new PinnedRadioCategoryCollection(tormeraLogin, localDataPath, uuid, onAuthenticationFailed, onCertificationValidationFailed));
            track(new PinnedPodcastCategoryCollection(tormeraLogin, localDataPath, uuid, onAuthenticationFailed, onCertificationValidationFailed));
        }

        private void track<T>(SyncCollection<T> collection) where T : new()
        {
            // The two handlers go into parallel lists, so onAccountChanged can run every state
            // change before any done call.
            loginStateChanges.Add(collection.OnLoginStateChange);
            loginDones.Add(collection.OnLoginDone);
        }

        /// <summary>
        /// Moves every collection to the new account; keepSyncData uploads the local items into it.
        /// </summary>
        public void onAccountChanged(ITormeraLoginAccount account, bool keepSyncData)
        {
            // All collections switch to the new account before any of them gets OnLoginDone.
            // Before Initialize both lists are empty and this does nothing.
            loginStateChanges.ForEach(change => change(account, keepSyncData));
            loginDones.ForEach(done => done());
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
