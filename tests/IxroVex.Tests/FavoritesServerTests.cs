using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using IxroVex.Favorites;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using jData.favorites;
using ManagedConfig;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// Favourites as the start joins them: Initialize, then the login's session change loads the lists and the
    /// stand-in's change events reload them. Lists holding items stay inactive: their artists and streams carry
    /// WPF images, which don't load under Mono.
    /// </summary>
    [Collection("Server")]
    public class FavoritesServerTests
    {
        private readonly ServerFixture fixture;
        private readonly FavoritesBusinessLogic logic = FavoritesBusinessLogic.Instance;

        public FavoritesServerTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            logic.Initialize();
            Assert.True(TormeraSession.Instance.createSessionForNewAccount(new TormeraLoginAccount(CommonConfig.Instance.AnonymousLoginUsername, "x", true), false));
            Settle();
        }

        private int Loads()
        {
            lock (fixture.Server.Log) return fixture.Server.Log.Count(l => l.StartsWith("GET") && l.Contains("/favorites/favlists"));
        }

        /// <summary>Waits until no list was loaded for 0.5 s (at most 10 s).</summary>
        private void Settle()
        {
            for (int i = 0, last = -1; i < 20 && Loads() != last; i++)
            {
                last = Loads();
                Thread.Sleep(500);
            }
        }

        private FavoriteListItem List(string uid)
        {
            Settle();
            return logic.DataModel.AllFavLists.FirstOrDefault(l => l.Uid == uid || l.Name == uid);
        }

        [Fact]
        public async Task ListsAreCreatedRenamedColouredFilledActivatedAndDeleted()
        {
            await logic.NewAsync("Jazz", 2);
            var list = List("Jazz");
            await logic.RenameAsync(list, "Blues");
            await logic.SetColorAsync(list, 4);
            await logic.AddAsync(list, "a-miles", "", "s-jazz1");
            await logic.RemoveAsync(list, "a-miles");

            list = List(list.Uid);
            Assert.Equal(("Blues", 4, 1), (list.Name, list.ColorIndex, list.Count));
            await logic.RemoveFromAllAsync(list, "s-jazz1");
            await logic.SetFavoriteAsync(list);
            Settle();
            Assert.Equal(list.Uid, logic.DataModel.ActiveList?.Uid);
            Assert.True(fixture.Received("/favorites/" + list.Uid + "/favorites?resource=FavoritesResource"));
            await logic.DeleteAsync(list);
            Assert.Null(List(list.Uid));
            Assert.Null(logic.DataModel.ActiveList);
        }

        [Fact]
        public async Task AnEventWaitsForItsRevisionAndRunsOnlyOnce()
        {
            int revision = ((FavlistResultSet)FavoritesAPI.GetFavLists().Request()).revision;
            var handler = (MessageNotificationsHandler)typeof(TormeraEventsFacade).GetField("messageNotificationsHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TormeraEventsFacade.Instance);
            handler.MessagesListener("events@127.0.0.1/server", "{\"session\":\"" + handler.TormeraSessionId + "\",\"events\":[{\"$type\":\"jData.events.List.RefreshList\","
                + "\"functionality\":\"favorites\",\"resource\":\"FavListResource\",\"revision\":" + (revision + 1) + "}]}");
            int loads = Loads();

            // the change's own event (at the loaded revision) reloads the lists at the next revision, which runs the
            // early event once; its reload at that same revision must not run it again
            await logic.NewAsync("Later", 1);
            Assert.NotNull(List("Later"));
            Assert.Equal(loads + 2, Loads());
        }
    }
}
