/*
 * Exercises the capture side from its data model down to its helpers: filtering of captured video
 * items, splitting the engine's site list between video and audio sessions, saving and reloading
 * the URL queue and binding its scheduled URLs to recordings, recording health states, averaged
 * statistics and the capped list of session items. Item and Record are fakes whose title and
 * running or saved flags are fixed at construction, so each test sets the state that filters and
 * sessions see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Capture;
using CaptureCore;
using EngineStandIn;
using ManagedInterfaces;
using SolneTor;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// The capture sessions and the site hints hold CaptureSessionInfo (BitmapSource logos), which does not
    /// load under Mono, so CaptureDataModel cannot be built there; its queued recording, health state and
    /// statistics are reached directly, and the [WpfFact] tests build it where WPF loads.
    /// </summary>
    public class CaptureTests
    {
        /// <summary>
        /// CapturedItem fake with no core item that is never stalled; its Tormera item is a Record
        /// carrying the flags passed in.
        /// </summary>
        private class Item : CapturedItem
        {
            private readonly string title;
            private readonly Record record;

            public Item(string title = "", bool running = false, bool saved = false)
            {
                this.title = title;
                record = new Record { Running = running, Saved = saved };
            }

            public override string Title { get { return title; } }
            public override ICaptureCoreItem CoreItem { get { return null; } }
            public override CaptureCoreTormeraItemBase TormeraItem { get { return record; } }
            public override bool IsStalled { get { return false; } }
            public override long StalledTimeStamp { get { return 0; } }
            public override void setVideoWasAlreadyRunningWhenRecordingStarted() { }
        }

        /// <summary>
        /// Reports isRunning from Running and IsInMO from Saved, with the default activity state
        /// and no failure.
        /// </summary>
        private class Record : CaptureCoreTormeraItemBase
        {
            public bool Running;
            public bool Saved;
            public override ActivityStateType ActivityState { get { return default(ActivityStateType); } }
            public override bool IsInMO { get { return Saved; } }
            public override bool IsFailed { get { return false; } }
            public override bool isRunning() { return Running; }
        }

        private static CaptureDataModel newCaptureModel(StandInEngine engine)
        {
            return new CaptureDataModel(engine.getCaptureCoreManaged(), engine.Config, engine.getLicenseManager(), engine.getFeaturesValidator());
        }

        // The capture data model holds CaptureSessionInfo (WPF logos): runs where WPF loads.
        [WpfFact]
        public void VideoFilterListsTheSaveAllItemsWhoseTitleHoldsTheTextAndWhoseStateItShows()
        {
            var capture = newCaptureModel(new StandInEngine(null, TormeraViewType.TormeraViewType_TormeraOne));
            var video = capture.VideoDataModel;
            // Starts a SaveAll session first; the three streams below are then announced to the
            // model one by one.
            Assert.True(video.StartCaptureSession(CaptureSessionInfo.getMethodSessionInfo(CaptureSessionMethod.SaveAll)));
            var running = new Item("Zebra live", running: true);
            var saved = new Item("The zebra film", saved: true);
            var other = new Item("News", saved: true);
            foreach (Item item in new[] { running, saved, other })
            {
                capture.OnStreamCreated(item);
            }

            // Matching ignores case: "ZEBRA" finds both zebra titles, with the later-created item
            // first, and leaves out News.
            video.SetFilterText("ZEBRA");
            Assert.Equal(new[] { saved, running }, video.FilteredItems);
            // Under the Saved filter only the saved zebra item is left, because the running one
            // has Saved false.
            video.setCurrentVideoFilter(EVideoFilterType.ShowSaved);
            Assert.Same(saved, Assert.Single(video.FilteredItems));
            // Clearing the text lets every title match, yet the Saved filter still keeps the
            // running item out.
            video.SetFilterText("");
            Assert.Contains(other, video.FilteredItems);
            Assert.DoesNotContain(running, video.FilteredItems);
        }

        [WpfFact]
        public void SoundSiteOfTheEnginesSiteListRecordsIntoAStreamShowingTheCapturedItem()
        {
            var capture = newCaptureModel(new StandInEngine(null, TormeraViewType.TormeraViewType_TormeraOne));
            var data = new Server_CaptureSessionsData();
            // One site per method: SaveAll with key "v", and continuous sound recording with key
            // "m".
            data.Server_Sites.Add(new Server_CaptureSiteData("Video site", "http://v.example/", CaptureSessionMethod.SaveAll, "v"));
            data.Server_Sites.Add(new Server_CaptureSiteData("Music site", "http://m.example/", CaptureSessionMethod.SoundRecordingContinuosly, "m"));
            // As the two Single checks show, the SaveAll site goes to the video side and the sound
            // site to the audio side.
            capture.OnSessionInformations(data);
            var audio = capture.AudioDataModel;
            Assert.Equal("v", Assert.Single(capture.VideoDataModel.getAllSites()).SiteSourceKey);

            Assert.True(audio.StartCaptureSession(Assert.Single(audio.getAllSites())));
            var session = (SoundRecordingAudioSession)audio.ActiveSession;
            var track = new Item("Track");
            capture.OnStreamCreated(track);
            // Once created and then started, the item becomes the current item of the session's
            // only sound stream.
            capture.OnStreamStarted(track);
            Assert.Same(track, Assert.Single(session.SoundRecording.Streams).CurrentItem);
            Assert.Contains(track, audio.FilteredItems);

            // Stopping clears the active session and empties the recording's list of streams.
            audio.StopCaptureSession();
            Assert.Null(audio.ActiveSession);
            Assert.Empty(session.SoundRecording.Streams);
        }

        [Fact]
        public void QueuedRecordingKeepsItsQueueFileAndBindsTheScheduledUrlToItsRecording()
        {
            var core = new StandInCaptureCore();
            // A fresh temp path, deleted right after loading so a failing assert never leaves the
            // file behind.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var storage = new CaptureVideoQueuedRecordingStorage();
            storage.SetFilePath(path);
            var saved = new CaptureVideoQueuedRecording(null, core.BrowserUrlMonitor, core.VideoUrlListRecorder);
            saved.QueuedItems.Add(new CaptureVideoQueuedRecording.QueuedItem("http://a.example/1") { PortalName = "A", MovieName = "One" });
            saved.QueuedItems.Add(new CaptureVideoQueuedRecording.QueuedItem("http://b.example/2"));
            // Saves two entries: one with portal and movie names, and one with just a URL.
            storage.Save(saved.QueuedItems);

            var queue = new CaptureVideoQueuedRecording(null, core.BrowserUrlMonitor, core.VideoUrlListRecorder);
            queue.Init(new StandInLicenseManager(TormeraViewType.TormeraViewType_TormeraOne));
            // A second queue, initialised with a license manager, reads the file back; URL order,
            // names and HasQueuedItems survive.
            storage.Load(queue.QueuedItems);
            File.Delete(path);
            Assert.Equal(new[] { "http://a.example/1", "http://b.example/2" }, queue.QueuedItems.Select(i => i.Url));
            Assert.Equal("One", queue.QueuedItems[0].MovieName);
            Assert.True(queue.HasQueuedItems);

            // A run in progress, joined to the engine's recorder as the run joins it: the first URL is being scheduled,
            // a URL added now goes to the recorder, the scheduled one does not.
            queue.IsStarted = true;
            var first = queue.QueuedItems[0];
            core.SetListener(queue);
            // Gives the core the queue as its listener and the queued URLs with their ids; Start
            // then takes the first URL as scheduled, so the core's list keeps only b.
            core.SetUrlList(queue.QueuedItems.Select(i => new VideoUrlRecorderItem { Id = i.Id, Url = i.Url }).ToList());
            core.Start(null);
            // With IsStarted true, a newly queued URL is also appended to the core's list.
            queue.QueuedItems.Add(new CaptureVideoQueuedRecording.QueuedItem("http://c.example/3"));
            Assert.Equal(new[] { "http://b.example/2", "http://c.example/3" }, core.UrlList.Select(i => i.Url));

            var recording = new Item();
            // The first new recording binds to the scheduled item, which leaves the queue and
            // counts as track 1; the second recording is not added to RecordingItems.
            queue.OnNewRecordingItem(recording);
            queue.OnNewRecordingItem(new Item());
            Assert.Same(recording, Assert.Single(queue.RecordingItems));
            Assert.Same(recording, first.RecordingItem);
            Assert.DoesNotContain(first, queue.QueuedItems);
            Assert.Equal(1, queue.CurrentTrackNumber);
        }

        [Fact]
        public void QueueFileWithoutVersionOrUrlsLoadsNothingFromIt()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The root has no version attribute: the Item without a Url is skipped and the one
            // with a Url is kept.
            File.WriteAllText(path, "<QueuedItems><Item><PortalName>A</PortalName></Item><Item><Url>http://a.example/</Url></Item></QueuedItems>");
            var storage = new CaptureVideoQueuedRecordingStorage();
            storage.SetFilePath(path);
            var items = new CaptureVideoQueuedRecording.QueuedItemCollection(null);
            storage.Load(items);
            Assert.Equal("http://a.example/", Assert.Single(items).Url);

            // With a kind="x" attribute on the root, Load adds nothing.
            File.WriteAllText(path, "<QueuedItems kind=\"x\"><Item><Url>http://a.example/</Url></Item></QueuedItems>");
            // Cleared so the item from the first load cannot affect the empty check.
            items.Clear();
            storage.Load(items);
            File.Delete(path);
            Assert.Empty(items);
        }

        [Fact]
        public void RecordingHealthWarnsOnLowBuffersAndLatchesAnError()
        {
            var feedback = new VideoRecordingFeedback();
            // 20 percent free video buffers is enough for a Warning.
            feedback.VideoBuffer_FreeBuffersPercent = 20;
            feedback.UpdateState();
            Assert.Equal(VideoRecordingFeedbackState.Warning, feedback.State);

            // Eleven seconds of dropped video raises the state to Error.
            feedback.VideoBuffer_DroppedVideoDurationSec = 11;
            feedback.UpdateState();
            Assert.Equal(VideoRecordingFeedbackState.Error, feedback.State);

            // With free buffers back at 100 percent the state becomes ErrorInPast rather than
            // clearing, so a past error stays visible.
            feedback.VideoBuffer_FreeBuffersPercent = 100;
            feedback.UpdateState();
            Assert.Equal(VideoRecordingFeedbackState.ErrorInPast, feedback.State);
        }

        [Fact]
        public void RecordingHealthRatesLowFrameRates()
        {
            var feedback = new VideoRecordingFeedback();
            // An average capture rate of 12 frames per second rates FramesWarning.
            feedback.LastNSecAverageCapturedVideoFrameRate = 12;
            feedback.UpdateState();
            Assert.Equal(VideoRecordingFeedbackState.FramesWarning, feedback.State);

            // At 9 frames per second it is an Error, and one update in that state counts one
            // second in IntervalWithErrorsSec.
            feedback.LastNSecAverageCapturedVideoFrameRate = 9;
            feedback.UpdateState();
            Assert.Equal(VideoRecordingFeedbackState.Error, feedback.State);
            Assert.Equal(1, feedback.IntervalWithErrorsSec);
        }

        [Fact]
        public void StatisticsSummaryAveragesEverySample()
        {
            var stats = new RegularStats();
            stats.Update_Item("1280x720");
            stats.Update_SystemLoad(10, new SystemLoadParameters { cpuUsagePercent = 20, diskUsagePercent = { ["C"] = 10 } }, 30);
            stats.Update_SystemLoad(30, new SystemLoadParameters { cpuUsagePercent = 40, diskUsagePercent = { ["C"] = 30 } }, 50);
            // Before Summarize, ToString shows the latest sample's values.
            Assert.Contains("cpuUsage: 40%, diskUsage(C): 30%", stats.ToString());

            // Summarize turns the output into averages over every sample and keeps the video size
            // set by Update_Item.
            stats.Summarize();
            string summary = stats.ToString();
            Assert.Contains("VideoSize: 1280x720", summary);
            // Averages of the two samples: buffers (10+30)/2 = 20, CPU (20+40)/2 = 30, disk C
            // (10+30)/2 = 20, and system load from the third argument (30+50)/2 = 40, each printed
            // to three decimals.
            Assert.Contains("usedVideoBuffers: 20.000%, cpuUsage: 30.000%, diskUsage(C): 20.000%, ==> systemLoad: 40.000%", summary);
        }

        // The capture data model holds WPF types (session logos, dispatcher timers): runs where WPF loads.
        [WpfFact]
        public void EnginesSitesAreListedAndASaveAllSessionListsTheStreamItCapturesAndSavesItWhenItStops()
        {
            var capture = newCaptureModel(new StandInEngine(null, TormeraViewType.TormeraViewType_TormeraOne));
            ICaptureVideoDataModel video = capture.VideoDataModel;
            // The site is found again from the key DomainRecognizer derives from its URL, and the
            // SaveAll session lists at least one browser.
            SiteSessionInfo site = video.getAllSites().First(s => s.Method == CaptureSessionMethod.SaveAll);
            Assert.Same(site, video.FindSite(capture.DomainRecognizer.GetSiteHintSourceKey(site.SiteUrl)));
            Assert.NotEmpty(video.SaveAllVideoSession.GetAllBrowsers());

            // Starting captures exactly one item, already running, and makes the SaveAll session
            // the active one.
            Assert.True(video.StartCaptureSession(site));
            CapturedItem item = Assert.Single(video.SaveAllVideoSession.CapturedItems);
            Assert.Same(video.SaveAllVideoSession, video.ActiveSession);
            Assert.True(item.TormeraItem.isRunning());

            // The filter is picked before the stop, while the only item is still running.
            video.setCurrentVideoFilter(EVideoFilterType.ShowSaved);
            video.StopCaptureSession();
            Assert.Null(video.ActiveSession);
            Assert.False(item.TormeraItem.isRunning());
            // ended with its session, it is saved: the picked Saved filter (and the URL queue's count) takes it
            Assert.Same(item, Assert.Single(video.FilteredItems));
        }

        [Fact]
        public void SessionItemsKeepTheNewestFiveOnce()
        {
            // Worked case: items 0 to 5 are added, then item 3 again. The five-item cap drops item
            // 0, the oldest, and the repeat neither duplicates 3 nor moves it, which leaves 5, 4,
            // 3, 2, 1, newest first.
            var items = new CaptureSessionItemCollection();
            var all = Enumerable.Range(0, 6).Select(i => new Item()).ToList();
            all.ForEach(items.AddItem);
            items.AddItem(all[3]);
            Assert.Equal(Enumerable.Range(1, 5).Reverse().Select(i => all[i]), items);
        }
    }
}
