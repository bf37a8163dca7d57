/*
 * Exercises the TV programs logic with an engine from EngineStandIn: importing a user station XML
 * file with and without checking each URL, and playing an external URL in the engine's browser
 * player. Imported stations are expected as POSTs to broadcast/tv/add on the shared server. The
 * checked import uses a local HTTP server from UtilsTests, so one station answers and the other
 * points at a port with no listener.
 */
using System;
using System.Collections.Generic;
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
            // With checking off, both entries are expected to count as added, whatever their URLs
            // would answer.
            File.WriteAllText(file, "<UserTVCollection><Items Name=\"Alpha TV\" Url=\"http://127.0.0.1:9/alpha\" /><Items Name=\"Beta TV\" Url=\"http://127.0.0.1:9/beta\" /></UserTVCollection>");
            var logic = new TVProgramsBusinessLogic(new EngineStandIn.StandInEngine(null, TormeraViewType.TormeraViewType_TormeraOne));

            // The second argument selects checking: false here, true in the next test.
            await logic.ImportAsync(file, false);

            Assert.Equal(UserTVImporterDataModel.ImportState.Finished, logic.UserTVImporterDataModel.State);
            Assert.Equal(2, logic.UserTVImporterDataModel.StationsAdded);
            Assert.True(fixture.Received("POST", "broadcast/tv/add", "Beta TV"));
            File.Delete(file);
        }

        // The TV player holds WPF brushes: runs where WPF loads.
        [WpfFact]
        public async Task CheckedImportAddsTheStationThatAnswersAndFailsTheDeadOne()
        {
            string live;
            using (UtilsTests.Serve(new Dictionary<string, Tuple<int, string>> { { "/live", Tuple.Create(200, "stream") } }, new List<string>(), out live))
            {
                string file = Path.GetTempFileName();
                // The live URL is the local server's base plus the route path; the dead one uses a
                // port from FreePort whose listener was already stopped, so its request cannot
                // connect.
                File.WriteAllText(file, "<UserTVCollection><Items Name=\"Live TV\" Url=\"" + live + "live\" /><Items Name=\"Dead TV\" Url=\"http://127.0.0.1:"
                                        + UtilsTests.FreePort() + "/dead\" /></UserTVCollection>");
                var engine = new EngineStandIn.StandInEngine(null, TormeraViewType.TormeraViewType_TormeraOne);
                // The TVProgramsPlayer singleton is pointed at this engine's browser player before
                // the checked import runs.
                TVProgramsPlayer.Instance.browserPlayer = engine.TVBrowserPlayer;
                var logic = new TVProgramsBusinessLogic(engine);

                await logic.ImportAsync(file, true);
                File.Delete(file);

                // The tuple compares both counts at once: one station added for the live URL, one
                // failed for the dead one.
                Assert.Equal((1, 1), (logic.UserTVImporterDataModel.StationsAdded, logic.UserTVImporterDataModel.StationsFailed));
                Assert.True(fixture.Received("POST", "broadcast/tv/add", "Live TV"));
            }
        }

        // The player reports to the global player model, which holds WPF brushes: runs where WPF loads.
        [WpfFact]
        public void TVPlayerJoinedAsAtTheStartPlaysAStationUrlInTheEnginesBrowserPlayer()
        {
            var engine = new EngineStandIn.StandInEngine(null, TormeraViewType.TormeraViewType_TormeraOne);
            // A capture data model built from the same engine supplies the video data model handed
            // to the player before playExternalUrl.
            var capture = new Capture.CaptureDataModel(engine.getCaptureCoreManaged(), engine.Config, engine.getLicenseManager(), engine.getFeaturesValidator());
            var player = TVProgramsPlayer.Instance;
            player.setCaptureVideoDataModel(capture.VideoDataModel);
            player.browserPlayer = engine.TVBrowserPlayer;

            player.playExternalUrl("http://127.0.0.1:9/live", "Live TV");

            // The URL reaches the engine's browser player unchanged; playing alone does not start
            // a recording but leaves one possible.
            Assert.Equal("http://127.0.0.1:9/live", engine.TVBrowserPlayer.PlayingUrl);
            Assert.False(player.isRecording());
            Assert.True(player.canStartRecording());
        }
    }
}
