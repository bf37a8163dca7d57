/*
 * Drives the TormeraSync singleton against the shared test server. Each test initialises it with a
 * login that reports the anonymous account, a fresh temp folder and a client id, then switches to
 * a named account and checks what was posted under that user's path. The playlist test edits one
 * playlist through PlaylistsSynchronizer and expects the notifier to hear of the account change
 * and later of a refresh. The other test adds a recently used station and syncs it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IxroVex.TormeraSessions;
using IxroVex.TormeraSync;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    [Collection("Server")]
    public class SyncTests
    {
        private readonly ServerFixture fixture;

        public SyncTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Reports the anonymous username from CommonConfig as the current account; firstLogin does
        /// nothing.
        /// </summary>
        private class Login : ManagedInterfaces.ITormeraLogin
        {
            public void firstLogin()
            {
            }

            public ManagedInterfaces.ITormeraLoginAccount getCurrentAccount()
            {
                return new TormeraLoginAccount(ManagedConfig.CommonConfig.Instance.AnonymousLoginUsername, "x", true);
            }
        }

        /// <summary>
        /// The counters are raised with Interlocked because the refresh may come from another
        /// thread, which the polling loop in the playlist test waits for.
        /// </summary>
        private class Notifier : ManagedInterfaces.IPlaylistSynchronizerNotifier
        {
            public int Refreshes;
            public int AccountChanges;

            public void playlistSynchronizerRefresh() { Interlocked.Increment(ref Refreshes); }
            public void playlistSynchronizerAccountChanged() { Interlocked.Increment(ref AccountChanges); }
        }

        [Fact]
        public void PlaylistsAreMadeRenamedReorderedAndDeletedThroughTheSynchronizerWhichTellsTheTabOfChanges()
        {
            var sync = TormeraSync.TormeraSync.Instance();
            // Each run gets its own random folder, passed to Initialize with a trailing separator.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            sync.Initialize(new Login(), dir, "uuid-2");
            var notifier = new Notifier();
            var playlists = new PlaylistsSynchronizer();
            playlists.Initialize(notifier);

            var first = new PlaylistEntry();
            var second = new PlaylistEntry();
            var third = new PlaylistEntry();
            string uuid = playlists.AddNew("Road", new List<PlaylistEntry> { first, second, third });
            playlists.Rename(uuid, "Trip");
            // the tab moves a track by removing it and inserting an entry of the list at its new place
            playlists.RemoveTracks(new[] { third });
            // The new entry carries only the playlist id; inserting it at index 0 after third was
            // removed gives moved, first, second.
            var moved = new PlaylistEntry { PlaylistId = uuid };
            playlists.InsertTracks(new[] { moved }, 0);

            Assert.Equal("Trip", playlists.Refresh().Single(p => p.GetUUID() == uuid).Name);
            Assert.Equal(new[] { moved, first, second }, playlists.GetTrackList(uuid));
            // After the switch to the named account, the notifier must have seen one account
            // change and the server a POST of the renamed playlist under that user's path.
            sync.onAccountChanged(new TormeraLoginAccount("lister", "pw", false), true);
            Assert.Equal(1, notifier.AccountChanges);
            Assert.True(fixture.Received("POST /api/1.1/lister/storage/playlists/", "Trip"));
            // Polls up to 100 times at 100 ms, about ten seconds, for the refresh before the
            // assertion below fails.
            for (int i = 0; i < 100 && notifier.Refreshes == 0; i++)
            {
                Thread.Sleep(100);
            }
            Assert.NotEqual(0, notifier.Refreshes);

            playlists.Delete(uuid);
            // After Delete the playlist is missing from Refresh and its track list comes back
            // empty.
            Assert.DoesNotContain(playlists.Refresh(), p => p.GetUUID() == uuid);
            Assert.Empty(playlists.GetTrackList(uuid));
        }

        [Fact]
        public void AnAccountChangeSyncsTheCollectionsUnderTheNewAccount()
        {
            var sync = TormeraSync.TormeraSync.Instance();
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            sync.Initialize(new Login(), dir, "uuid-1");

            sync.onAccountChanged(new TormeraLoginAccount("syncer", "pw", false), false);
            sync.LRUStations.Add(new LRUStation { StreamId = 5, StationId = 6 });
            sync.LRUStations.Synchronize();

            // The station is expected in the posted body as StreamId-StationId, so ids 5 and 6
            // appear as 5-6.
            Assert.True(fixture.Received("POST /api/1.1/syncer/storage/lrustations/", "5-6"));
        }
    }
}
