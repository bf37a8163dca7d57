using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using BelsaTra.ArtistBrowser;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;
using SearchMusic;
using Wishlist;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// The engine's search plugins face with the plugins a test lists; it runs no search.
    /// </summary>
    class SearchPluginsDouble : ISearchPluginsManaged
    {
        public List<SearchPluginDescription> Plugins = new List<SearchPluginDescription>();
        public bool IsInitialized { get { return true; } }
        public List<SearchPluginDescription> GetSearchPlugins() { return Plugins; }
        public int StartBackgroundSearch(string searchString, List<string> plugins, int maximumSearchDuration, int maximumNumberOfResultPagesToVisit) { return 0; }
        public void CancelBackgroundSearch(int searchHandle) { }
        public void ReleaseBackgroundSearch(int searchHandle) { }
        public void FetchBackgroundSearchResults(int searchHandle, List<SearchResultToSend> results, Dictionary<string, List<string>> expectedResolvingInformation) { }
        public string GetBackgroundSearchPluginStatus(int searchHandle, string plugin) { return "finished"; }
    }

    [Collection("Server")]
    public class SearchTests
    {
        private readonly ServerFixture fixture;

        public SearchTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void PluginStoreSendsTheSelectedPluginsAndFiltersInactiveLocalPlayersAndAudio()
        {
            var engine = new SearchPluginsDouble();
            engine.Plugins.Add(new SearchPluginDescription { InfoString = "Tube/2", IsSelectedForSearch = true, IsShowingResults = true });
            engine.Plugins.Add(new SearchPluginDescription { InfoString = "Tunes/1", IsSelectedForSearch = true, IsShowingResults = false, IsAudio = true });
            engine.Plugins.Add(new SearchPluginDescription { InfoString = "Player/3", IsSelectedForSearch = true, IsShowingResults = true, HasLocalPlayerFunctionality = true });
            engine.Plugins.Add(new SearchPluginDescription { InfoString = "Fake/1", IsSelectedForSearch = true, IsShowingResults = true, IsFake = true });
            var store = new EngineSearchPluginsStore(engine);
            try
            {
                store.updateSearchPluginsCollection();

                Assert.Equal(new[] { "Tube/2", "Tunes/1" }, store.PluginsToSearch);
                Assert.Equal(new[] { "Tube/2" }, store.GetPluginToFilter(true));
                Assert.Contains(fixture.Server.Log, l => l.Contains("session/setcapability") && l.Contains("Tube/2") && l.Contains("Tunes/1") && !l.Contains("Player/3"));
                Assert.Same(store.FindSearchPlugin("Tube"), store.FindSearchPlugin("Tube/2"));

                // an updated version replaces the old key; a plugin gone from the engine leaves the store
                engine.Plugins[0].InfoString = "Tube/3";
                engine.Plugins.RemoveAt(1);
                Assert.False(store.updateSearchPluginsCollection());
                Assert.Equal(new[] { "Tube/3" }, store.PluginsToSearch);
                Assert.Null(store.FindSearchPlugin("Tube/2"));
            }
            finally
            {
                store.CleanUpPluginsStore();
            }
        }

        [Fact]
        public void ServerDoSearchEventRunsTheEnginesPluginAndReportsItsResultsThenStatus()
        {
            TormeraEventsFacade.InitInstance(false);
            var handler = (MessageNotificationsHandler)typeof(TormeraEventsFacade).GetField("messageNotificationsHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TormeraEventsFacade.Instance);
            handler.TormeraSessionId = "search-session";
            var engine = new EngineStandIn.StandInSearchPlugins();
            string plugin = engine.GetSearchPlugins().Single().InfoString;
            ServerControlledSearchManager.Instance.Initialize(() => new EngineBackgroundSearcher(engine));
            try
            {
                handler.MessagesListener("server", "{\"session\":\"search-session\",\"events\":[{\"$type\":\"jData.events.Search.DoSearch\",\"functionality\":\"tracksearch\","
                    + "\"searchId\":\"q1\",\"searchString\":\"Miles - So What\",\"plugins\":[\"" + plugin + "\"],\"maximumSearchDuration\":5,\"maximumNumberOfResultPagesToVisit\":1}]}");

                Func<string, bool> sent = text => { lock (fixture.Server) return fixture.Server.Log.ToList().Any(l => l.Contains(text)); };
                for (int i = 0; i < 100 && !sent("\"finished\""); i++) Thread.Sleep(50);

                var log = fixture.Server.Log.ToList();
                int started = log.FindIndex(l => l.Contains("tracksearch/searchstatus") && l.Contains("started"));
                int results = log.FindIndex(l => l.Contains("tracksearch/foundresults") && l.Contains("q1") && l.Contains(plugin)
                    && l.Contains("\"artistName\":\"Miles\"") && l.Contains("\"titleName\":\"So What\""));
                int finished = log.FindIndex(l => l.Contains("tracksearch/searchstatus") && l.Contains("finished"));
                Assert.True(started >= 0 && started < results && results < finished, string.Join("\n", log));
            }
            finally
            {
                ServerControlledSearchManager.Instance.Shutdown();
            }
        }

        [Fact]
        public void ArtistLookupByNameSetsTheErrorStateForUnknownArtists()
        {
            var error = new NewArtistBrowser.ArtistErrorState();

            var found = MOP.MoArtistDataProvider.Instance.getArtistDataByFilterName("Miles", 5, error);
            Assert.NotEmpty(found.data);
            Assert.Equal(NewArtistBrowser.VisualArtistBrowserErrorType.None, error.ArtistError);

            Assert.Empty(MOP.MoArtistDataProvider.Instance.getArtistDataByFilterName("Nobody Known", 5, error).data);
            Assert.Equal(NewArtistBrowser.VisualArtistBrowserErrorType.SearchFilterUnknownArtist, error.ArtistError);
            Assert.Equal("Nobody Known", error.ArtistErrorAditionalInfo);
        }

        // The search business logic holds WPF types: runs where WPF loads.
        [WpfFact]
        public void StarterSearchesTheArtistOrTrackFoundByItsName()
        {
            var bl = new WishesAndSearchBusinessLogic(new SearchPluginsDouble(), new RadioFake<ISearchResultsManaged>().Object);
            var starter = new Search.SearchMusicGUISearchStarter(bl);

            starter.startSearchForArtistOrTrack("Miles Quartet", null);
            Assert.Equal("a-miles", ((ArtistProposal)bl.DataModel.CurrentSearchProposal).ArtistUid);
            // another artist is another proposal, not taken for the one already searched
            starter.startSearchForArtistOrTrack("Rolling Pebbles", null);
            Assert.Equal("a-stones", ((ArtistProposal)bl.DataModel.CurrentSearchProposal).ArtistUid);

            starter.startSearchForArtistOrTrack("Rolling Pebbles", "Road Song");
            var track = (ArtistTrackProposal)bl.DataModel.CurrentSearchProposal;
            Assert.Equal(new[] { "a-stones", "t-road" }, new[] { track.ArtistUid, track.TrackUid });
        }

        [Fact]
        public void ChartMonthComesFromADatedTitleOnly()
        {
            Assert.Equal(new DateTime(2015, 3, 15), CompilationGuiItem.ExtractYearMonthFromTitle("Top 40 2015-03"));
            Assert.Equal(new DateTime(2014, 12, 15), CompilationGuiItem.ExtractYearMonthFromTitle("Charts 2014_12"));
            Assert.Null(CompilationGuiItem.ExtractYearMonthFromTitle("Charts 2014-13"));
            Assert.Null(CompilationGuiItem.ExtractYearMonthFromTitle("Evergreens"));
        }
    }
}
