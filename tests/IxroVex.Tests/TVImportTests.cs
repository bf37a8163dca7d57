using System.IO;
using System.Threading.Tasks;
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;
using TVPrograms;
using Xunit;

namespace IxroVex.Tests
{
    [Collection("Server")]
    public class TVImportTests
    {
        private readonly ServerFixture fixture;

        public TVImportTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        // The TV business logic's data model holds WPF panel fields: runs where WPF loads.
        [WpfFact]
        public async Task UserStationsFileIsImportedWithoutValidationAndEachStationIsAddedOnTheServer()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<UserTVCollection><Items Name=\"Alpha TV\" Url=\"http://127.0.0.1:9/alpha\" /><Items Name=\"Beta TV\" Url=\"http://127.0.0.1:9/beta\" /></UserTVCollection>");
            var logic = new TVProgramsBusinessLogic(new EngineStandIn.StandInEngine(null, TormeraViewType.TormeraViewType_TormeraOne));

            await logic.ImportAsync(file, false);

            Assert.Equal(UserTVImporterDataModel.ImportState.Finished, logic.UserTVImporterDataModel.State);
            Assert.Equal(2, logic.UserTVImporterDataModel.StationsAdded);
            Assert.True(fixture.Received("POST", "broadcast/tv/add", "Beta TV"));
            File.Delete(file);
        }

        // The player reports to the global player model, which holds WPF brushes: runs where WPF loads.
        [WpfFact]
        public void TVPlayerJoinedAsAtTheStartPlaysAStationUrlInTheEnginesBrowserPlayer()
        {
            var engine = new EngineStandIn.StandInEngine(null, TormeraViewType.TormeraViewType_TormeraOne);
            var capture = new Capture.CaptureDataModel(engine.getCaptureCoreManaged(), engine.Config, engine.getLicenseManager(), engine.getFeaturesValidator());
            var player = TVProgramsPlayer.Instance;
            player.setCaptureVideoDataModel(capture.VideoDataModel);
            player.browserPlayer = engine.TVBrowserPlayer;

            player.playExternalUrl("http://127.0.0.1:9/live", "Live TV");

            Assert.Equal("http://127.0.0.1:9/live", engine.TVBrowserPlayer.PlayingUrl);
            Assert.False(player.isRecording());
            Assert.True(player.canStartRecording());
        }

        [Fact]
        public void ANewImportFileResetsTheProgressOfThePreviousImport()
        {
            var model = new UserTVImporterDataModel();
            var first = new UserTVCollection();
            first.Items.Add(new UserTVCollection.UserTVItem { Name = "A", Url = "http://127.0.0.1:9/a" });
            model.UserTVCollection = first;
            model.CurrentItem = first.Items[0];
            model.StationsAdded = 1;
            model.State = UserTVImporterDataModel.ImportState.Finished;

            model.UserTVCollection = first;
            Assert.Equal(1, model.CurrentItemNumber);
            Assert.True(model.IsFinished);

            model.UserTVCollection = new UserTVCollection();
            Assert.Equal(0, model.CurrentItemNumber);
            Assert.Equal(0, model.StationsAdded);
            Assert.Equal(UserTVImporterDataModel.ImportState.NotStarted, model.State);
        }

        [Fact]
        public void TVBrowseSendsTheLeftFilterOrderCountryAndDurationAndAProgramGivesItsEpisodes()
        {
            var p = new TVProgramsAPI_ParametersData { useLeftFilterData = true, leftFilterType = LeftViewFilterType.Genres, itemsOrderType = ItemsOrderType.date, tvCountry = "DE", minDuration = 30 };
            p.leftSelection.AddRange(new[] { "Talk", "News" });

            var home = TVProgramsAPI.navigateHome(p);
            home.Request(null, null);
            Assert.Equal(2, Assert.IsType<jData.broadcast.tv.BrowseListView>(home.Response).data.Count);
            Assert.True(fixture.Received("broadcast/tv/browse/HomeView/?resource=tvtab&leftSideMode=genreName&leftSideItems=Talk,News&orderBy=DATE&minDuration=30&tvCountry=DE"));

            var episodes = TVProgramsAPI.programEpisodeList("t-evening", p);
            episodes.Request(null, null);
            var episode = Assert.IsType<jData.broadcast.tv.EpisodeListItem>(Assert.Single(Assert.IsType<jData.broadcast.tv.EpisodeListView>(episodes.Response).data));
            Assert.Equal("e-tv-1", episode.episode.programEpisodeUID);
            Assert.True(fixture.Received("resource=tvtabsublist&programUID=t-evening"));
        }
    }
}
