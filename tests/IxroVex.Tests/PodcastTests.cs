/*
 * Tests podcast and TV components that start through IxroVexList, and PodcastRecordedEpisodes,
 * which reads a file of tab-separated podcast and episode UIDs, counts the episodes of each
 * podcast and writes them back. The download tests join AllSubscribedPodcasts to a licensed
 * StandInPostProcessing queue and finish downloads by hand: a finished download marks its episode
 * as recorded, reports the podcast's new count and saves the file. Both singletons keep their
 * state between tests, so each test loads its own file and takes out the queue and its
 * subscriptions in finally.
 */
using System.Collections.Generic;
using System.IO;
using EngineStandIn;
using jData.broadcast.podcast;
using ManagedInterfaces;
using Podcast;
using Xunit;

namespace IxroVex.Tests
{
    public class PodcastTests
    {
        // The podcast and TV business logic hold WPF list/panel fields: runs where WPF loads.
        [WpfFact]
        public void PodcastAndTVComponentsStartThroughTheComponentList()
        {
            var list = new IxroVexList();
            var podcasts = new PodcastTormeraComponent();
            var tv = new TVPrograms.TVProgramsTormeraComponent();
            list.AddComponent(podcasts);
            list.AddComponent(tv);

            // A single call starts both components with a TormeraOne engine; afterwards each of
            // them must hold its business logic.
            Assert.True(list.initializeBusinessLogic(new EngineStandIn.StandInEngine(null, TormeraViewType.TormeraViewType_TormeraOne), false));
            Assert.NotNull(podcasts.getBusinessLogic());
            Assert.NotNull(tv.getBusinessLogic());
        }

        [Fact]
        public void RecordedEpisodesFileIsReadCountedPerPodcastAndWrittenBack()
        {
            // A random folder, so runs never share a file.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(dir, "RecordedEpisodes_A12.txt");
            Directory.CreateDirectory(dir);
            // Two lines repeat p1/e2, and "broken line" has no tab.
            File.WriteAllLines(file, new[] { "p1\te1", "p1\te2", "p1\te2", "p2\te9", "broken line" });
            var counts = new Dictionary<string, int>();

            PodcastRecordedEpisodes.Instance.Load(file, (podcast, count) => counts[podcast] = count);

            // The repeated pair counts once and the line with no tab is skipped: p1 has e1 and e2,
            // p2 has e9.
            Assert.Equal(new Dictionary<string, int> { { "p1", 2 }, { "p2", 1 } }, counts);
            Assert.True(PodcastRecordedEpisodes.Instance.IsRecorded("p1", "e2"));
            Assert.False(PodcastRecordedEpisodes.Instance.IsRecorded("p2", "e1"));
            File.Delete(file);
            PodcastRecordedEpisodes.Instance.Save();
            // The file was deleted before Save, so its 3 lines are the pairs that are kept in
            // memory: p1/e1, p1/e2 and p2/e9.
            Assert.Equal(3, File.ReadAllLines(file).Length);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Holds only the two UIDs, which is all the recording flow reads in these tests.
        /// </summary>
        private static EpisodeListItem Episode(string podcastUID, string episodeUID)
        {
            return new EpisodeListItem { podcast = new jData.broadcast.podcast.Podcast { podcastUID = podcastUID }, episode = new PodcastEpisode { episodeUID = episodeUID } };
        }

        /// <summary>
        /// Loads the recorded-episodes file, its counts reported into counts, and joins the
        /// subscribed podcasts to a licensed queue whose downloads finish only when told.
        /// </summary>
        private static StandInPostProcessing LoadWithQueue(string file, Dictionary<string, int> counts)
        {
            // The tests pass a file in a folder that was never created, so the loaded data starts
            // out empty.
            PodcastRecordedEpisodes.Instance.Load(file, (podcast, count) => counts[podcast] = count);
            var licensed = new InterfaceFake<IFeaturesValidator>();
            // The fake answers false for isFeatureAllowed unless told otherwise; true licenses the
            // queue.
            licensed.Values["isFeatureAllowed"] = true;
            // An hour: no download ends before the test finishes it.
            var queue = new StandInPostProcessing(licensed.Object) { DownloadSeconds = 3600 };
            // A static hook: new subscribed episodes hand their downloads to this queue until it
            // is set back to null.
            AllSubscribedPodcasts.Instance.postProcessing = queue;
            return queue;
        }

        [Fact]
        public void FinishedDownloadOfASubscribedEpisodeIsRecordedCountedAndSaved()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(dir, "RecordedEpisodes_A12.txt");
            var counts = new Dictionary<string, int>();
            var queue = LoadWithQueue(file, counts);
            var first = IxroVex.PodcastItemsStates.Instance.getState("e-done-1", IxroVex.PodcastItemLocation.PodcastTab);
            // Fetched before the episodes arrive; the asserts read IsProcessing from these
            // objects, so the queue must update the same state that getState returns.
            var second = IxroVex.PodcastItemsStates.Instance.getState("e-done-2", IxroVex.PodcastItemLocation.PodcastTab);
            try
            {
                AllSubscribedPodcasts.Instance.onNewSubscribedEpisodes(new List<EpisodeListItem> { Episode("p-done", "e-done-1"), Episode("p-done", "e-done-2") }, true);
                Assert.True(first.IsProcessing && second.IsProcessing);

                // stopping the automatic downloads is no finish; continuing starts them again
                AllSubscribedPodcasts.Instance.doActionOnRecordingEpisodes(AllSubscribedPodcasts.ActionType.Stop);
                Assert.False(first.IsProcessing || second.IsProcessing);
                AllSubscribedPodcasts.Instance.doActionOnRecordingEpisodes(AllSubscribedPodcasts.ActionType.Resume);
                queue.FinishDownload(first);

                // Only the first download was finished, so only e-done-1 is recorded, counted and
                // saved; the second keeps running.
                Assert.False(first.IsProcessing);
                Assert.True(second.IsProcessing);
                Assert.True(PodcastRecordedEpisodes.Instance.IsRecorded("p-done", "e-done-1"));
                Assert.False(PodcastRecordedEpisodes.Instance.IsRecorded("p-done", "e-done-2"));
                Assert.Equal(new Dictionary<string, int> { { "p-done", 1 } }, counts);
                // The saved file holds the one recorded pair, and it is written even though the
                // test never created its folder.
                Assert.Equal(new[] { "p-done\te-done-1" }, File.ReadAllLines(file));
            }
            finally
            {
                // Unsubscribes so the singleton doesn't carry p-done into other tests.
                AllSubscribedPodcasts.Instance.unsubscribePodcasts(new List<string> { "p-done" });
                AllSubscribedPodcasts.Instance.postProcessing = null;
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EpisodeRecordedByHandIsRecordedWhenItsDownloadFinishes()
        {
            var counts = new Dictionary<string, int>();
            var queue = LoadWithQueue(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "RecordedEpisodes_A12.txt"), counts);
            EpisodeListItem listItem = Episode("p-hand", "e-hand");
            var row = new PodcastItem(listItem, true, "e-hand", IxroVex.PodcastItemLocation.PodcastTab);
            // Fills the row from its server data; the download below uses row.SolneTortate.
            row.updateFromServer(listItem.podcast, listItem.episode, listItem);
            try
            {
                // as PodcastBusinessLogic.recordItems starts a download
                AllSubscribedPodcasts.Instance.onRecordItems(new[] { row });
                // All bits set is passed as the feature value.
                queue.startDownloads(new[] { row.SolneTortate }, SolneTor.SourceType.Podcast, false, unchecked((EnumTormeraFeatures)~0));
                queue.FinishDownload(row.SolneTortate);

                Assert.True(row.WasRecordedOnce);
                Assert.Equal(new Dictionary<string, int> { { "p-hand", 1 } }, counts);
            }
            finally
            {
                AllSubscribedPodcasts.Instance.postProcessing = null;
            }
        }
    }
}
