/*
 * Tests of the radio side against the shared test server: browsing under quality and left-pane
 * filters, search and back navigation, pinning, resolving recording-job streams, and adding a
 * station from a playlist file. Other classes check revision bookkeeping for server pushes,
 * post-processing filter settings, job-limit choices, the recorder's job and listener handling,
 * and the XML round trip of scheduled timer jobs. Several tests write config singletons
 * (PostProcessingConfig.Instance, JobLimitConfig.Instance) or the static QueryBuilder.SortType and
 * then read back what the code under test stored there.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EngineStandIn;
using IxroVex.AutoRipContext;
using IxroVex.TormeraServerAPI;
using jData.broadcast.radio;
using ManagedConfig;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// Classes in the "Server" collection do not run in parallel with each other, and the
    /// constructor receives the ServerFixture whose request log and Received checks the assertions
    /// read.
    /// </summary>
    [Collection("Server")]
    public class RadioBrowseTests
    {
        /// <summary>
        /// Gives the tests the server's request log (fixture.Server.Log) and the Received check for
        /// requests that arrived.
        /// </summary>
        private readonly ServerFixture fixture;

        public RadioBrowseTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>The browse settings of balanced quality (MP3 from 128, WMA from 96 kbit/s, no AAC), sorted by name.</summary>
        private static QueryBuilder Balanced(StandInConfig cfg, LeftSideRestrictions left)
        {
            // The mode is set on cfg before the restrictions model is built from cfg on the return
            // line.
            cfg.setRadioSettingsSimpleMode((int)RadioStationsRestrictionsDataModel.eRadioSettingsSimpleModes.eBalanced);
            // SortType is static, so alphabetical order also holds for QueryBuilders made later in
            // other tests; it shows up as "orderby=alpha&orderdirection=asc" in the browse
            // request.
            QueryBuilder.SortType = eStationsSortType.Alphabet;
            return new QueryBuilder(new RadioStationsRestrictionsDataModel(cfg), left, null);
        }

        /// <summary>
        /// Takes the responses that the navigation passes to done.Add in the order they were added,
        /// waits up to 10 seconds for each, and fails if none arrives or the response has a type
        /// other than T.
        /// </summary>
        private static T Next<T>(BlockingCollection<BroadcastAPI> done)
        {
            BroadcastAPI api;
            Assert.True(done.TryTake(out api, 10000));
            return Assert.IsType<T>(api.Response);
        }

        [Fact]
        public void BrowseIsFilteredSortedAndShapedByTheLeftPaneItsListIsTheMassRecordingListAndBackBringsItAgain()
        {
            var cfg = new StandInConfig();
            // With left-pane mode "subgenres" and value "801", the home view is limited to genre
            // 801, and the response echoes 801 as its single selected item.
            cfg.setRestrictionType("subgenres");
            var left = new LeftSideRestrictions(cfg);
            left.ChangeRestrictionValues("801", "");
            var query = Balanced(cfg, left);
            var done = new BlockingCollection<BroadcastAPI>();
            // The navigation reports every response through done.Add, which is where Next reads
            // them from.
            var nav = new RT_Navigation(query, new ServerRequestResurceRevisionHelper(true), done.Add);

            nav.navigateHome(true);
            var home = Next<BrowseListView>(done);
            // the jazz stations (left pane: genre 801) of allowed formats and bitrates, by name
            Assert.Equal(new[] { "Jazz Lounge", "Night Owl" }, home.data.Cast<StreamListItem>().Select(s => s.stream.name));
            // The count request uses the same filters as the list, so its filtered_count must
            // equal the 2 stations listed, and its total_count must equal the view's
            // allStationsCount.
            var count = Assert.IsType<StreamCount>(RadioAPI.Count(query.GetFilterParams(false, false, false, "radio")).Request());
            Assert.Equal(("subgenres", 801, count.total_count, 2, 2), (home.leftSideMode, Assert.Single(home.leftSideSelectedItems), home.allStationsCount, home.filteredStationsCount, count.filtered_count));
            // The left-pane genres are expected in the order the server sends them, which is not
            // ascending by id.
            Assert.Equal(new[] { 801, 804, 805, 802, 806, 807, 803, 808, 809, 810 }, home.leftSideItems.Select(i => Assert.IsType<jData.broadcast.Genre>(i).itemID));
            // Checks the last HomeView request in the log: the sort order and the left-pane
            // selection are sent as query parameters.
            string request = fixture.Server.Log.Last(l => l.Contains("/browse/HomeView/"));
            Assert.Contains("orderby=alpha&orderdirection=asc", request);
            Assert.Contains("leftSideMode=subgenres&leftSideItems=801", request);

            // the mass recording asks for the same list with its own quality settings
            var massRecording = Assert.IsType<BrowseListView>(RadioAPI.MassRipping(home.massrippingNavigationURL, query.GetFilterParams(true, true, false, "radio")).Request());
            Assert.Equal(new[] { "Jazz Lounge", "Night Owl" }, massRecording.data.Cast<StreamListItem>().Select(s => s.stream.name));

            // Searching "owl" leaves a single station, and the search view offers back because the
            // home view came before it.
            nav.navigateSearch("owl", false);
            var search = Next<SearchListView>(done);
            Assert.Equal("Night Owl", Assert.IsType<StreamListItem>(Assert.Single(search.data)).stream.name);
            Assert.Equal("./SearchView/?query=owl", search.massrippingNavigationURL);
            Assert.True(search.isBackEnabled);

            // Back sends only the resource: the list before comes back as it was asked for
            nav.navigateBack();
            // The back view has the same basePath, left-pane mode, selection and 2 items as home,
            // and back is disabled because home was the first view.
            var back = Next<BrowseListView>(done);
            Assert.Equal((home.basePath, "subgenres", 801, 2), (back.basePath, back.leftSideMode, Assert.Single(back.leftSideSelectedItems), back.data.Count));
            Assert.False(back.isBackEnabled);

            // a left pane made without settings keeps its changes in memory
            var unsaved = new LeftSideRestrictions();
            // Each change call returns true, and the properties then read back the new type and
            // the one-column layout.
            Assert.True(unsaved.ChangeRestrictionType(eLeftSideNavigationType.countries));
            Assert.True(unsaved.ChangeLayoutView());
            Assert.Equal((eLeftSideNavigationType.countries, eColumnLayoutView.layout_1_column), (unsaved.LeftSideRestrictionType, unsaved.LayoutView));
        }

        // The radio business logic holds WPF timers and models: runs where WPF loads.
        [WpfFact]
        public void AStationFromAPlaylistFileIsAddedAsItsTitledStream()
        {
            var engine = new StandInEngine(null, ManagedInterfaces.TormeraViewType.TormeraViewType_TormeraOne);
            // Each side gets a reference to the other: the radio logic receives engine.Radio, and
            // engine.Radio connects back to the radio logic.
            var radio = new RTBusinessLogic(engine);
            radio.ManagedRadioBussinessLogic = engine.Radio;
            engine.Radio.Connect(radio);
            // A random name in the temp folder keeps runs from colliding; the EXTINF line carries
            // the title "Lighthouse FM" and the next line the stream URL.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".m3u");
            System.IO.File.WriteAllLines(file, new[] { "#EXTM3U", "#EXTINF:-1,Lighthouse FM", "http://127.0.0.1:9/lighthouse" });

            radio.OpenPlsOrM3UFile(file);
            // The file is deleted before the assertion, which looks only at what the server
            // received.
            System.IO.File.Delete(file);

            // The POST to broadcast/radio/add must contain both the title from the EXTINF line and
            // the "lighthouse" part of the URL.
            Assert.True(fixture.Received("POST", "broadcast/radio/add", "Lighthouse FM", "lighthouse"));
        }

        [Fact]
        public void RecordingJobsGetTheirStationsFromTheServer()
        {
            // the request and reading of RTBusinessLogic.LoadStreamsForRecordingJobs (its class holds WPF types): the jobs' stream uids
            var cfg = new StandInConfig();
            // The request takes the first resource key and its first value from the query builder,
            // next to the jobs' stream uids.
            var resource = new QueryBuilder(new RadioStationsRestrictionsDataModel(cfg), new LeftSideRestrictions(cfg), null).GetResourceAndTilesParams("radio");
            var request = new Dictionary<string, object> { { "items", new List<string> { "s-rock1", "s-gone" } }, { resource.GetKey(0), resource.GetValues(0)[0] } };
            var streams = (RadioAPI.ResolveRecordingJob(request).Request() as StreamsList).streams.Select(s => new RTStreamItem(s));

            // "s-gone" was in the request but is not in the answer, so only the known stream comes
            // back, with its name.
            Assert.Equal(new[] { ("s-rock1", "Rock Arena") }, streams.Select(s => (s.StreamUID, s.StreamName)));
            // the start asks even without jobs
            request["items"] = new List<string>();
            // An empty uid list still gets a reply, with an empty stream list.
            Assert.Empty(Assert.IsType<StreamsList>(RadioAPI.ResolveRecordingJob(request).Request()).streams);
        }

        [Fact]
        public void PinningTheCurrentViewMarksThatViewPinnedUntilUnpinned()
        {
            var cfg = new StandInConfig();
            var query = new QueryBuilder(new RadioStationsRestrictionsDataModel(cfg), new LeftSideRestrictions(cfg), null);
            var jazz = Assert.IsType<BrowseListView>(BroadcastAPI.Navigate("broadcast/radio/browse/HomeView/", "./genre/g-jazz", query.GetResourceAndTilesParams("radio")).Request());
            // The jazz genre view starts out unpinned.
            Assert.Equal(0, jazz.isPinned);

            // as RTBusinessLogic.PinCurrentView: no item id
            BroadcastAPI.PinItem(null, query.GetResourceAndTilesParams("radio")).Request();
            // The pin request is a GET to the common pin path carrying resource=radio.
            Assert.True(fixture.Received("GET ", "/broadcast/common/pin/?", "resource=radio"));
            // After pinning, only the jazz view reports isPinned 1; the radio home browse still
            // reports 0.
            Assert.Equal(1, Assert.IsType<BrowseListView>(BroadcastAPI.Navigate(jazz.basePath, "./g-jazz", query.GetResourceAndTilesParams("radio")).Request()).isPinned);
            Assert.Equal(0, Assert.IsType<BrowseListView>(RadioAPI.BrowseRadio(query.GetResourceAndTilesParams("radio")).Request()).isPinned);

            // Navigating back to jazz first is needed: the BrowseRadio call just made changed the
            // current view, and unpinning with no item id acts on the current view.
            BroadcastAPI.Navigate(jazz.basePath, "./g-jazz", query.GetResourceAndTilesParams("radio")).Request();
            BroadcastAPI.UnPinItem(null, query.GetResourceAndTilesParams("radio")).Request();
            Assert.Equal(0, Assert.IsType<BrowseListView>(BroadcastAPI.Navigate(jazz.basePath, "./g-jazz", query.GetResourceAndTilesParams("radio")).Request()).isPinned);
        }
    }

    /// <summary>
    /// Uses no server: the revision helper is checked on its own.
    /// </summary>
    public class RadioServerPushTests
    {
        [Fact]
        public void OnlyNewerRevisionsOfKnownResourcesAreTakenAndRefreshAlsoTakesTheSame()
        {
            var revisions = new ServerRequestResurceRevisionHelper(true);
            // A null revision, a resource not yet registered ("podcast") and pausing an unknown
            // resource are all rejected.
            Assert.False(revisions.IsRevisionValid("radio", null));
            Assert.False(revisions.IsRevisionValid("podcast", 5));
            Assert.False(revisions.PauseResource("songHistory"));

            revisions.UpdateRevision("songHistory", 3, "broadcast/radio/");
            // Once songHistory is at revision 3, the same revision is accepted only with the third
            // argument true (the refresh case), and revision 4 is accepted without it.
            Assert.False(revisions.IsRevisionValid("songHistory", 3));
            Assert.True(revisions.IsRevisionValid("songHistory", 3, true));
            Assert.True(revisions.IsRevisionValid("songHistory", 4));
            // Pausing returns true only when the resource is not already paused, so the second
            // pause returns false.
            Assert.True(revisions.PauseResource("songHistory"));
            Assert.False(revisions.PauseResource("songHistory"));
            Assert.True(revisions.ResumeResource("songHistory"));

            revisions.ResetRevisions();
            // After the reset, revision 1 is accepted although 3 was held before: the stored
            // revision is cleared while songHistory stays known.
            Assert.True(revisions.IsRevisionValid("songHistory", 1));
        }
    }

    public class RadioPostProcessingFilterTests
    {
        [Fact]
        public void FilterOptionsMapToTheStoredMillisecondsAndInvertedFlagsAndRejectBadLengths()
        {
            var cfg = new StandInConfig();
            var options = new RadioAndWishesFilterDataModel(cfg, true);
            // A MissingAmount of 5 is stored as 5000 ms missing at the beginning and 15000 ms
            // missing at the end.
            options.MissingAmount = 5;
            // The stored flag is inverted: not filtering damaged tracks is saved as
            // SaveDamagedTracks = true.
            options.FilterDamagedTracks = false;
            options.FilterLongTracks = true;
            options.MinSongLengthInSeconds = "90";
            // The lengths are strings: the 12-minute maximum goes into cfg.MaxSongLengthMinutes,
            // and the 90-second minimum is read back as "90".
            options.MaxSongLengthInMinutes = "12";

            Assert.Equal(RadioAndWishesFilterDataModel.ValidationResult.Ok, options.SaveToConfig());
            Assert.True(PostProcessingConfig.Instance.KeepIncompleteTracks);
            Assert.Equal(5000, PostProcessingConfig.Instance.IncompleteTracksMaxBeginMissingMillisec);
            Assert.Equal(15000, PostProcessingConfig.Instance.IncompleteTracksMaxEndMissingMillisec);
            Assert.True(PostProcessingConfig.Instance.SaveDamagedTracks);
            Assert.Equal(12, cfg.MaxSongLengthMinutes);
            // A new model built from the same cfg reads back every value that was saved.
            var reloaded = new RadioAndWishesFilterDataModel(cfg, true);
            Assert.Equal(5.0, reloaded.MissingAmount);
            Assert.False(reloaded.FilterDamagedTracks);
            Assert.True(reloaded.FilterLongTracks);
            Assert.Equal("90", reloaded.MinSongLengthInSeconds);

            options.MinSongLengthInSeconds = "0";
            // A minimum of "0" fails the length-limit check.
            Assert.Equal(RadioAndWishesFilterDataModel.ValidationResult.TracksLengthLimitError, options.SaveToConfig());
            options.MinSongLengthInSeconds = "900";
            options.FilterShortTracks = true;
            // A minimum of 900 seconds is above the 12-minute maximum (720 seconds), so the save
            // is refused.
            Assert.Equal(RadioAndWishesFilterDataModel.ValidationResult.TracksLengthMinGreaterThenMax, options.SaveToConfig());
            // Neither failed save overwrote the stored minimum, which is still the 90 from the
            // successful save.
            Assert.Equal(90, PostProcessingConfig.Instance.MinSongLength);
        }
    }
}

namespace IxroVex.Tests
{
    public class RadioJobLimitTests
    {
        [Fact]
        public void JobChoicesComeFromTheStoredSettingsAndAreSavedBack()
        {
            // The stored job settings are written before the model is made, so LoadResources picks
            // them up.
            JobLimitConfig.Instance.JobType = (int)JobLimit.eJobType.trackCount;
            JobLimitConfig.Instance.JobTrackCount = 50;
            JobLimitConfig.Instance.JobData = 7;
            // The model is made with null, and LoadResources fills its choice lists from the
            // stored settings.
            var model = new JobLimitDataModel(null);
            model.LoadResources(new StandInRadioLogic(new StandInRipManager()));
            Assert.Equal(JobLimit.eJobType.trackCount, model.CurrentJobTypeItem.JobType);
            Assert.Equal(50, model.CurrentJobDataItem.ItemValue);
            // The minutes choice is hidden for a track count and shown once the job type is an end
            // time.
            Assert.False(model.IsSecondItemValueVisible);

            model.CurrentJobTypeItem = model.JobTypesDisplayList.Single(t => t.JobType == JobLimit.eJobType.endTime);
            Assert.True(model.IsSecondItemValueVisible);
            model.CurrentJobDataItem = model.JobDataDisplayList.Single(d => d.ItemValue == 22);
            model.CurrentJobDataMinuteItem = model.JobDataMinutesList.Single(d => d.ItemValue == 45);
            // After choosing hour 22, exactly one hour item is flagged as current.
            Assert.Single(model.JobDataDisplayList, d => d.IsCurrent);
            model.SaveToCfg();

            Assert.Equal((int)JobLimit.eJobType.endTime, JobLimitConfig.Instance.JobType);
            Assert.Equal(22, JobLimitConfig.Instance.JobTimeHour);
            Assert.Equal(45, JobLimitConfig.Instance.JobTimeMinutes);
            // The end-time save leaves the stored track count of 50 unchanged.
            Assert.Equal(50, JobLimitConfig.Instance.JobTrackCount);
            // a stored amount that is not offered falls back to the first choice
            Assert.Equal(1, JobLimitConfig.Instance.JobData);
        }
    }

    // The radio business logic holds WPF timers and models: these run where WPF loads.
    public class RadioRecorderTests
    {
        private static RTStreamItem Stream(string uid)
        {
            // The stream and station share one uid, so each call starts a separate 128 kbit/s ICY
            // MP3 item.
            return new RTStreamItem { StreamUID = uid, StationUID = uid, Bitrate = 128, StreamType = AutoRip.eStreamType.ST_ICY_MP3 };
        }

        /// <summary>
        /// The radio logic joined to the stand-in engine's recorder, as the start joins it.
        /// </summary>
        private static RTBusinessLogic Radio(StandInEngine engine)
        {
            // The events facade is initialised before the radio logic is built.
            IxroVex.TormeraEvents.TormeraEventsFacade.InitInstance(false);
            var radio = new RTBusinessLogic(engine);
            radio.SetRipManagerWrapper(engine.RipManager);
            radio.ManagedRadioBussinessLogic = engine.Radio;
            return radio;
        }

        [WpfFact]
        public void TrackLimitEndsTheJobAndItsRecordingsAtTheLastTrack()
        {
            var engine = new StandInEngine(null, ManagedInterfaces.TormeraViewType.TormeraViewType_TormeraOne);
            var radio = Radio(engine);
            // The job manager wrapper and the job lists are set up before the job limit is
            // started, and StartJobLimit looks up its type in those lists.
            radio.JobLimitBusinessLogic.SetJobManagerWrapper(engine.JobManager);
            var jobs = ((RTDataModel)radio.DataModel).JobLimitDataModel;
            jobs.LoadResources(engine.Radio);
            engine.Radio.Connect(radio);
            var trackCount = jobs.JobTypesDisplayList.Single(t => t.JobType == JobLimit.eJobType.trackCount);
            ((JobLimitBusinessLogicCSS)radio.JobLimitBusinessLogic).StartJobLimit(trackCount, new JobItemData("2", 2), null);

            radio.RipManager.StartItemManual(Stream("job-1"), false);
            // The first manual start already makes the job count as running.
            Assert.True(jobs.IsJobRunning);
            radio.RipManager.StartItemManual(Stream("job-2"), false);

            // Polls up to 100 times at 50 ms (about 5 seconds) until the engine has no running
            // items; the assertions that follow fail if the loop times out.
            for (int i = 0; i < 100 && engine.RipManager.Running.Count > 0; i++) System.Threading.Thread.Sleep(50);
            Assert.False(jobs.IsJobRunning);
            Assert.Empty(engine.RipManager.Running);
        }

        [WpfFact]
        public void PlaybackOfARecordingStopsAloneAndAHuntedStreamStaysWhileAListenerRemains()
        {
            var engine = new StandInEngine(null, ManagedInterfaces.TormeraViewType.TormeraViewType_TormeraOne);
            var radio = Radio(engine);
            engine.Radio.Connect(radio);

            var recorded = Stream("rec");
            radio.RipManager.StartItemManual(recorded, false);
            radio.RipManager.StartPlay(recorded);
            Assert.True(engine.RipManager.Running["rec"].Playing);
            radio.RipManager.StopPlay();
            // StopPlay ends only playback: the item keeps recording.
            Assert.Equal((false, true), (engine.RipManager.Running["rec"].Playing, engine.RipManager.Running["rec"].IsRecording));

            // the hunted stream fills the wish-hunting limit itself, and still takes its second listener
            radio.RipManager.Set_WishHunting_Limits(1, 1000);
            var hunted = new jData.broadcaststream.radio.ExtendedStreambase { streamUID = "hunt", bitrate = 128, mirrors = new List<string>() };
            radio.RipManager.StartListenEventHandler(hunted);
            // The second listen on the same uid adds a listener, so the first stop leaves the
            // stream running and only the second stop removes it.
            radio.RipManager.StartListenEventHandler(hunted);
            radio.RipManager.StopListenEventHandler("hunt");
            Assert.True(engine.RipManager.Running.ContainsKey("hunt"));
            radio.RipManager.StopListenEventHandler("hunt");
            Assert.False(engine.RipManager.Running.ContainsKey("hunt"));
        }
    }

    public class RadioScheduledRecordingTests
    {
        [Fact]
        public void JobKeepsItsScheduleThroughTheTimerFile()
        {
            var job = new RecordingTimerJob("t-1");
            job.UserStartDate = new System.DateTime(2030, 5, 6);
            job.UserStartTime = new System.TimeSpan(20, 15, 0);
            job.UserEndTime = new System.TimeSpan(21, 45, 0);
            var doc = new System.Xml.XmlDocument();
            var list = doc.CreateElement("jobs");
            doc.AppendChild(list);
            // ToXml appends the job as a child of the "jobs" element, which FromXml then reads
            // back as list.FirstChild.
            job.ToXml(ref doc, ref list);

            var loaded = new RecordingTimerJob(null);
            loaded.FromXml(list.FirstChild, "1");

            Assert.Equal("t-1", loaded.TaskUID);
            // The start combines the date with the start time, and the duration is 21:45 minus
            // 20:15, which is 90 minutes.
            Assert.Equal(new System.DateTime(2030, 5, 6, 20, 15, 0), loaded.StartDateTime);
            Assert.Equal(System.TimeSpan.FromMinutes(90), loaded.Duration);
            // what the job list and its editor show
            Assert.Equal("20:15", loaded.UserStartTime_DateTime.ToString("HH:mm"));
            Assert.Equal("21:45", loaded.UserEndTime_DateTime.ToString("HH:mm"));
            // Duration_DateTime carries the 90 minutes as a time of day of 1:30.
            Assert.Equal(new System.TimeSpan(1, 30, 0), loaded.Duration_DateTime.TimeOfDay);
        }

        [Fact]
        public void StartSecondsRoundUpIntoTheNextHour()
        {
            var job = new RecordingTimerJob("t-2");
            job.UserStartDate = new System.DateTime(2030, 5, 6);
            job.UserStartTime_DateTime = new System.DateTime(2030, 5, 6, 10, 59, 30);
            job.UserEndTime = new System.TimeSpan(12, 0, 0);

            // The start of 10:59:30 rounds up to 11:00:00, and the duration to the 12:00 end is
            // measured from that rounded start, giving one hour.
            Assert.Equal(new System.DateTime(2030, 5, 6, 11, 0, 0), job.StartDateTime);
            Assert.Equal(System.TimeSpan.FromHours(1), job.Duration);
        }
    }
}
