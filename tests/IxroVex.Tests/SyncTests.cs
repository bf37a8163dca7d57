using System.IO;
using IxroVex.TormeraSessions;
using IxroVex.TormeraSync;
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

        [Fact]
        public void InitializeCreatesTheSevenCollectionsAndAnAccountChangeSyncsThemUnderTheNewAccount()
        {
            var sync = TormeraSync.TormeraSync.Instance();
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            sync.Initialize(new Login(), dir, "uuid-1");

            sync.onAccountChanged(new TormeraLoginAccount("syncer", "pw", false), false);
            sync.LRUStations.Add(new LRUStation { StreamId = 5, StationId = 6 });
            sync.LRUStations.Synchronize();

            Assert.NotNull(sync.Playlists);
            Assert.NotNull(sync.PlaylistEntries);
            Assert.NotNull(sync.LRUPodcasts);
            Assert.NotNull(sync.NamingRules);
            Assert.NotNull(sync.PinnedRadioCategories);
            Assert.NotNull(sync.PinnedPodcastCategories);
            Assert.True(fixture.Received("POST /api/1.1/syncer/storage/lrustations/", "5-6"));
        }
    }
}
