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
    }
}
