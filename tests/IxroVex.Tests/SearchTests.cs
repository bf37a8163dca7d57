/*
 * Tests the search side: the plugin store built from the engine's plugin list, the relay of a
 * track search through the user's plugin client with its events and server calls in order, the GUI
 * starter resolving names to proposals, chart months read from titles, and video suggestions cut
 * to a count. SearchPluginsDouble gives a fixed, editable plugin list and runs no search. The
 * tests in the "Server" collection check what was sent through the fixture's request log, and each
 * test that registers session, listener or store state undoes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// Public and returned as-is by GetSearchPlugins, so a test's edits to this list show up in
        /// the store's next update.
        /// </summary>
        public List<SearchPluginDescription> Plugins = new List<SearchPluginDescription>();
        public bool IsInitialized { get { return true; } }
        public List<SearchPluginDescription> GetSearchPlugins() { return Plugins; }
        /// <summary>
        /// Searches return handle 0, and every plugin status reads "finished".
        /// </summary>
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
            // All four plugins are selected for search; they differ only in showing results,
            // audio, local player and fake flags.
            engine.Plugins.Add(new SearchPluginDescription { InfoString = "Fake/1", IsSelectedForSearch = true, IsShowingResults = true, IsFake = true });
            var store = new EngineSearchPluginsStore(engine);
            try
            {
                store.updateSearchPluginsCollection();

                // Only the local-player and fake plugins are left out of the search list.
                Assert.Equal(new[] { "Tube/2", "Tunes/1" }, store.PluginsToSearch);
                // With true, the filter list holds only Tube/2, the one plugin that is selected
                // and shows results; the audio plugin Tunes/1 is left out.
                Assert.Equal(new[] { "Tube/2" }, store.GetPluginToFilter(true));
                // The capability request sent to the server lists the searched plugins and not the
                // local player.
                Assert.Contains(fixture.Server.Log, l => l.Contains("session/setcapability") && l.Contains("Tube/2") && l.Contains("Tunes/1") && !l.Contains("Player/3"));
                // A lookup by name without a version finds the same entry as the versioned key.
                Assert.Same(store.FindSearchPlugin("Tube"), store.FindSearchPlugin("Tube/2"));

                // an updated version replaces the old key; a plugin gone from the engine leaves the store
                engine.Plugins[0].InfoString = "Tube/3";
                engine.Plugins.RemoveAt(1);
                // With the version bumped to 3 and Tunes removed, this update returns false.
                Assert.False(store.updateSearchPluginsCollection());
                Assert.Equal(new[] { "Tube/3" }, store.PluginsToSearch);
                Assert.Null(store.FindSearchPlugin("Tube/2"));
            }
            finally
            {
                // Runs even when an assertion fails, so the store's state does not carry into
                // other tests.
                store.CleanUpPluginsStore();
            }
        }

        [Fact]
        public void ATrackSearchIsRelayedToTheUsersPluginClientWhichReportsResultsThenStatusAndTheResultsReachTheSearch()
        {
            // A session for the anonymous account must exist before the search API is called.
            Assert.True(IxroVex.TormeraSessions.TormeraSession.Instance.createSessionForNewAccount(new IxroVex.TormeraSessions.TormeraLoginAccount(ManagedConfig.CommonConfig.Instance.AnonymousLoginUsername, "x", true), false));
            var engine = new EngineStandIn.StandInSearchPlugins();
            string plugin = engine.GetSearchPlugins().Single().InfoString;
            // The manager's factory wraps StandInSearchPlugins, whose single plugin is the one
            // announced below.
            ServerControlledSearchManager.Instance.Initialize(() => new EngineBackgroundSearcher(engine));
            var events = new System.Collections.Concurrent.BlockingCollection<jData.events.TormeraAPIEventBase>();
            MessageEventDelegate listener = events.Add;
            // Registered under the same resource name, "search-relay", as the search request, so
            // the relayed search's events reach this collection.
            TormeraEventsFacade.Instance.AddMessageListener("media", "search-relay", listener);
            SessionAPI.setTrackSearchCapabilities(true, new List<string> { plugin });
            try
            {
                var found = Assert.IsType<jData.media.TrackSearchResults>(SearchResultsAPI.searchByArtist("a-trane", null, new SearchRequestData { resource = "search-relay" }).Request());
                // The immediate reply already holds "Giant Stride" with the state still "ongoing";
                // the plugin's own result arrives later as an event.
                Assert.Equal(("Giant Stride", "ongoing"), (Assert.IsType<jData.media.TrackSearchResult>(Assert.Single(found.searchresults)).title, found.accumulationInformation.searchState));

                jData.events.TormeraAPIEventBase ev;
                Assert.True(events.TryTake(out ev, 10000));
                var inserted = Assert.IsType<jData.events.List.InsertItems>(ev);
                // The inserted items carry the same revision as the first reply, and the plugin is
                // named as the source of "Trane Trio".
                Assert.Equal(found.revision, inserted.revision);
                Assert.Equal((plugin, "Trane Trio"), inserted.data.OfType<jData.media.TrackSearchResult>().Select(r => (r.source, r.title)).Single());
                Assert.True(events.TryTake(out ev, 10000));
                // The second event reports the accumulation state "finished".
                Assert.Equal("finished", ((jData.media.TrackSearchResultsAccumulationInformationEntityItem)Assert.IsType<jData.events.Entity.EntityAPIEventBase>(ev).data).searchState);

                var log = fixture.Server.Log.ToList();
                int started = log.FindIndex(l => l.Contains("tracksearch/searchstatus") && l.Contains("started"));
                int results = log.FindIndex(l => l.Contains("tracksearch/foundresults") && l.Contains(plugin));
                int finished = log.FindIndex(l => l.Contains("tracksearch/searchstatus") && l.Contains("finished"));
                // Server calls must be ordered: status started, then the plugin's found results,
                // then status finished; the log is printed if the order fails.
                Assert.True(started >= 0 && started < results && results < finished, string.Join("\n", log));
            }
            finally
            {
                // Undoes the capability, the listener and the search manager so later tests start
                // without them.
                SessionAPI.setTrackSearchCapabilities(false, new List<string>());
                TormeraEventsFacade.Instance.RemoveMessageListener("media", "search-relay", listener);
                ServerControlledSearchManager.Instance.Shutdown();
            }
        }

        // The search business logic holds WPF types: runs where WPF loads.
        [WpfFact]
        public void StarterSearchesTheArtistOrTrackFoundByItsName()
        {
            var bl = new WishesAndSearchBusinessLogic(new SearchPluginsDouble(), new InterfaceFake<ISearchResultsManaged>().Object);
            var starter = new Search.SearchMusicGUISearchStarter(bl);

            starter.startSearchForArtistOrTrack("Miles Quartet", null);
            // "Miles Quartet" is resolved by name to the artist uid "a-miles".
            Assert.Equal("a-miles", ((ArtistProposal)bl.DataModel.CurrentSearchProposal).ArtistUid);
            // another artist is another proposal, not taken for the one already searched
            starter.startSearchForArtistOrTrack("Rolling Pebbles", null);
            Assert.Equal("a-stones", ((ArtistProposal)bl.DataModel.CurrentSearchProposal).ArtistUid);

            // With a track title, the proposal becomes an artist-and-track pair carrying both
            // uids.
            starter.startSearchForArtistOrTrack("Rolling Pebbles", "Road Song");
            var track = (ArtistTrackProposal)bl.DataModel.CurrentSearchProposal;
            Assert.Equal(new[] { "a-stones", "t-road" }, new[] { track.ArtistUid, track.TrackUid });
        }

        [Fact]
        public void ChartMonthComesFromADatedTitleOnly()
        {
            // Both "-" and "_" separate year and month, and the result is day 15 of that month.
            Assert.Equal(new DateTime(2015, 3, 15), CompilationGuiItem.ExtractYearMonthFromTitle("Top 40 2015-03"));
            Assert.Equal(new DateTime(2014, 12, 15), CompilationGuiItem.ExtractYearMonthFromTitle("Charts 2014_12"));
            // Month 13 and a title without a date both give null.
            Assert.Null(CompilationGuiItem.ExtractYearMonthFromTitle("Charts 2014-13"));
            Assert.Null(CompilationGuiItem.ExtractYearMonthFromTitle("Evergreens"));
        }

        [Fact]
        public void VideoSuggestionsAreCutToTheAskedCount()
        {
            const string reply = "window.yt.www.suggest.handleResponse([\"brit\",[[\"britney\",0],[\"british\",0],[\"brit awards\",0]],{}])";
            var parser = new IxroVex.SearchProposal.YouTubeParseResponse();
            // The reply holds three suggestions: a count of 2 keeps the first two, and 0 returns
            // all three.
            Assert.Equal(new[] { "britney", "british" }, parser.Parse(reply, 2));
            Assert.Equal(3, parser.Parse(reply, 0).Count);
        }
    }
}
