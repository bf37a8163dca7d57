using System.Collections.Generic;
using System.Linq;
using IxroVex.TormeraServerAPI;
using jData.broadcast.podcast;
using jData.broadcast.tv;
using Podcast;
using TVPrograms;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// The podcast and TV tabs' lists and pages: their business logic holds WPF types, so its requests are made
    /// here and the answers turned into the rows and left pane entries it makes of them.
    /// </summary>
    [Collection("Server")]
    public class BroadcastPagesTests
    {
        private readonly ServerFixture fixture;

        public BroadcastPagesTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void APodcastsPageListsItsEpisodesAndTheListShowsSubscribedPodcasts()
        {
            var page = Assert.IsType<jData.broadcast.podcast.EpisodeListView>(PodcastAPI.podcastEpisodeList("p-science", new PodcastAPI_ParametersData()).Request());
            var science = new jData.broadcast.podcast.Podcast { podcastUID = "p-science", author = "Lab Team" };
            Assert.Equal(new[] { "Comets", "Black holes" }, page.data.Select(e => new EpisodeDetailItem(e, science, PodcastItemLocation.PodcastTab).Title));

            Assert.True(BroadcastAPI.setFavoriteStatus(TormeraServerBaseAPI.ResourceType.Podcast, new[] { 202 }, true, true));
            try
            {
                var found = Assert.IsType<jData.broadcast.podcast.BrowseListView>(PodcastAPI.search("Cooking", new PodcastAPI_ParametersData()).Request());
                // the search box shows the answer's query (BroadcastViewDataModel.updateCommonViewData)
                Assert.Equal("Cooking", found.query);
                // a row as PodcastBusinessLogic.createItem makes it
                var row = new PodcastItem(found.data[0], false, "p-cooking", PodcastItemLocation.PodcastTab);
                row.updateFromServer(((PodcastListItem)found.data[0]).podcast, ((PodcastListItem)found.data[0]).latestEpisode, found.data[0]);
                Assert.True(row.IsSubscribed);
                // the refresh after a favourite or subscription (PodcastBusinessLogic.refreshCurrentView) names no query: the search stays
                var refreshed = Assert.IsType<jData.broadcast.podcast.BrowseListView>(PodcastAPI.refresh(new PodcastAPI_ParametersData()).Request());
                Assert.Equal(("Cooking", found.data.Count), (refreshed.query, refreshed.data.Count));
            }
            finally
            {
                BroadcastAPI.setFavoriteStatus(TormeraServerBaseAPI.ResourceType.Podcast, new[] { 202 }, false, false);
            }
        }

        // The TV data model holds the tiles panel, a WPF type: runs where WPF loads.
        [WpfFact]
        public void TheSearchBoxShowsTheQueryOfEachAnsweredSearch()
        {
            var model = new TVProgramsDataModel();
            foreach (string query in new[] { "news", "sport" })
                model.updateCommonViewData(new jData.broadcast.tv.BrowseListView { query = query });
            Assert.Equal("sport", model.SearchText);
        }

        private static IEnumerable<string> Names(object view)
        {
            return Assert.IsType<jData.broadcast.tv.BrowseListView>(view).data.Cast<ProgramListItem>().Select(p => p.program.programName);
        }

        [Fact]
        public void TVListsFollowTheCountryAndTheLeftPane()
        {
            var home = TVProgramsAPI.navigateHome(new TVProgramsAPI_ParametersData { tvCountry = "UK" }).Request();
            var uk = Names(home);
            Assert.Contains("Match Day", uk);
            Assert.DoesNotContain("Evening Show", uk);
            // asked with the pane off (no left-side mode), the answer opens it: updateLeftSide turns two columns on for a known mode with entries
            var pane = (jData.broadcast.tv.BrowseListView)home;
            Assert.Equal(LeftViewFilterType.Channels, TVProgramsAPI_ParametersData.convertFilterStringToType(pane.leftSideMode));
            Assert.NotEmpty(pane.leftSideItems);

            // the left pane as TVProgramsBusinessLogic.updateLeftSide shows it; a chosen entry goes back as its id (TVProgramsLeftViewItem.ValueForServer)
            var gui = new TVProgramsAPI_ParametersData { tvCountry = "DE", useLeftFilterData = true, leftFilterType = LeftViewFilterType.Genres };
            var genres = Assert.IsType<jData.broadcast.tv.BrowseListView>(TVProgramsAPI.navigateHome(gui).Request());
            Assert.Equal(LeftViewFilterType.Genres, TVProgramsAPI_ParametersData.convertFilterStringToType(genres.leftSideMode));
            Assert.Equal(new[] { ("Talk", 1), ("Documentary", 1) }, genres.leftSideItems.Select(i => (Assert.IsType<Genre>(i).text, ((Genre)i).count)));
            gui.leftSelection.AddRange(genres.leftSideItems.Select(i => i.itemID.ToString()));
            Assert.Equal(new[] { "Wild Nature", "Evening Show" }, Names(TVProgramsAPI.navigateHome(gui).Request()));
        }

        [Fact]
        public void AnAddedTVStationIsListedAsLiveAndPlaysFromItsAddress()
        {
            TVProgramsAPI.add(new Dictionary<string, object> { { "name", "Harbour TV" }, { "url", "http://127.0.0.1:9/harbour-tv" } }).Request();

            var list = Assert.IsType<jData.broadcast.tv.BrowseListView>(TVProgramsAPI.search("Harbour", new TVProgramsAPI_ParametersData { query = "Harbour", tvCountry = "DE" }).Request());
            var station = Assert.IsType<ProgramListItem>(Assert.Single(list.data));
            Assert.Equal("Harbour", list.query);
            // TVProgramsBusinessLogic.createTVItem shows a programme with its latest episode
            Assert.True(TVProgramItem.isLive(station));
            Assert.Equal("http://127.0.0.1:9/harbour-tv", BroadcastEpisodeAPI.getTVPlayInfo(station.latestEpisode.programEpisodeUID).playableUrl);
        }
    }
}
