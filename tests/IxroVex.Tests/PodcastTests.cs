using System.Collections.Generic;
using System.IO;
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

            Assert.True(list.initializeBusinessLogic(new EngineStandIn.StandInEngine(null, TormeraViewType.TormeraViewType_TormeraOne), false));
            Assert.NotNull(podcasts.getBusinessLogic());
            Assert.NotNull(tv.getBusinessLogic());
        }

        [Fact]
        public void RecordedEpisodesFileIsReadCountedPerPodcastAndWrittenBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(dir, "RecordedEpisodes_A12.txt");
            Directory.CreateDirectory(dir);
            File.WriteAllLines(file, new[] { "p1\te1", "p1\te2", "p1\te2", "p2\te9", "broken line" });
            var counts = new Dictionary<string, int>();

            PodcastRecordedEpisodes.Instance.Load(file, (podcast, count) => counts[podcast] = count);

            Assert.Equal(new Dictionary<string, int> { { "p1", 2 }, { "p2", 1 } }, counts);
            Assert.True(PodcastRecordedEpisodes.Instance.IsRecorded("p1", "e2"));
            Assert.False(PodcastRecordedEpisodes.Instance.IsRecorded("p2", "e1"));
            File.Delete(file);
            PodcastRecordedEpisodes.Instance.Save();
            Assert.Equal(3, File.ReadAllLines(file).Length);
            Directory.Delete(dir, true);
        }
    }
}
