/*
 * Shares one StandInServer and one open session across every test in the "Server" collection,
 * pointing CommonConfig so that discovery, HTTP calls and the events channel all reach that
 * server. ServerFixture starts the server, redirects the numbered discovery host to it,
 * initialises discovery and the events facade, then opens a session and installs it as current
 * before any test runs. Tests call the client APIs and check both the typed answers and the
 * server's request log. Received polls that log so a check still passes when a request reaches the
 * server after the call has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using IxroVex.TormeraSync.Engine;
using ManagedConfig;
using ManagedInterfaces;
using ServerStandIn;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// One server stand-in and one session for all server tests (the client keeps its session and
    /// discovery static). Discovery goes to an unresolvable domain whose first numbered host is mapped
    /// onto the stand-in; the events channel goes to the stand-in's XMPP port.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Started first in the constructor and disposed with the fixture; Received locks its Log
        /// while scanning it.
        /// </summary>
        public readonly StandInServer Server;

        /// <summary>
        /// Gives discovery a fixed named account: the third argument is false here and for every
        /// named login, while the session tests' anonymous account passes true.
        /// </summary>
        private class Account : ITormeraLoginAccountProvider
        {
            public ITormeraLoginAccount getCurrentAccount()
            {
                return new TormeraLoginAccount("listener", "secret", false);
            }
        }

        /// <summary>
        /// Registered as the WebRequest creator for the numbered host's prefix, so every request to
        /// that host is rebuilt against Target.
        /// </summary>
        private class Redirect : IWebRequestCreate
        {
            public string Target;
            public WebRequest Create(Uri uri)
            {
                // The path's leading slash is trimmed, so Target must end in a slash: with Target
                // T, a request for /a/b?c=1 on the redirected host becomes T + "a/b?c=1". BaseUrl
                // meets this, since the tests append paths such as "media/..." to it directly.
                return WebRequest.CreateHttp(Target + uri.PathAndQuery.TrimStart('/'));
            }
        }

        public ServerFixture()
        {
            Server = StandInServer.Start();
            // The country code "xx" and the domain "standin.invalid" together give the host
            // "xx1.standin.invalid" whose prefix is redirected below.
            CommonConfig.Instance.CountryCodeFromServer = "xx";
            CommonConfig.Instance.TormeraDiscoveryServers = "standin.invalid";
            CommonConfig.Instance.ViewServerInsteadOfDiscovery = "";
            // HTTP encryption is off here and XMPP encryption is off below, so both channels talk
            // plain text to the local server.
            CommonConfig.Instance.TormeraServerEnableEncryption = false;
            // The events channel uses the server's XMPP port on loopback, so pongs and list events
            // come from the same server.
            CommonConfig.Instance.TormeraEventsNetworkHost = "127.0.0.1:" + Server.XmppPort;
            CommonConfig.Instance.XmppEncriptionEnabled = false;
            // Registered before DiscoveryAPI.Initialize, so any discovery request to this prefix
            // already reaches the server.
            WebRequest.RegisterPrefix("http://xx1.standin.invalid/", new Redirect { Target = Server.BaseUrl });
            DiscoveryAPI.Initialize(new Account());
            TormeraEvents.TormeraEventsFacade.InitInstance(false);
            // The session tests build their anonymous account from this name.
            CommonConfig.Instance.AnonymousLoginUsername = "0f8fad5b-d9cb-469f-a165-70867728950e";
            // createSession receives this by ref and may overwrite it; the fixture never checks
            // the result.
            var response = SessionAPI.InitSessionResponseType.UnknownError;
            // The session is opened directly at BaseUrl rather than through discovery.
            var session = SessionAPI.createSession(Server.BaseUrl, new SessionRequestData { username = "u-1", user_uuid = "u-1", machine_uuid = "m-1" }, ref response);
            // Installed as the current session; later tests replace it or clear it and reopen one.
            TormeraServerBaseAPI.SetCurrentSession(new SessionData(Server.BaseUrl, session.session_id, session.server_version));
            TormeraServerBaseAPI.SetInitialDiscoveryCompletedEvent();
        }

        /// <summary>Waits up to 10 s for a request whose log line contains all the parts.</summary>
        public bool Received(params string[] parts)
        {
            // Up to 100 checks, 100 ms apart, about 10 s in total before it gives up and returns
            // false.
            for (int i = 0; i < 100; i++)
            {
                // Holds the same lock object that the session tests take before reading the log.
                lock (Server.Log)
                {
                    // A line matches only if it contains every part, in any order; with no parts
                    // at all, any non-empty log matches.
                    if (Server.Log.Any(line => parts.All(line.Contains))) return true;
                }
                System.Threading.Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// The fixture's config, current session and WebRequest prefix are process-wide, so every class
    /// in this collection runs one test at a time against the one fixture.
    /// </summary>
    [CollectionDefinition("Server", DisableParallelization = true)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    [Collection("Server")]
    public class ServerApiTests
    {
        private readonly ServerFixture fixture;

        public ServerApiTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void DiscoveryFallsBackToNumberedHostsWhenTheDnsLookupFails()
        {
            var servers = DiscoveryAPI.DiscoverServers();

            // Discovery should return exactly one server, BaseUrl as normalised by
            // Uri.AbsoluteUri, even though the configured discovery domain cannot resolve.
            Assert.Equal(new[] { new Uri(fixture.Server.BaseUrl).AbsoluteUri }, servers);
        }

        [Fact]
        public void SessionRequestsCarryTheirFunctionalityAndRadioBrowseGivesTheTypedView()
        {
            // ParseQueryString on an empty string gives an empty, writable collection to which the
            // search term can be added.
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("query", "jazz");

            // The `as` cast yields null on a different view type, which then fails at view.data
            // instead of at an assertion.
            var view = RadioAPI.BrowseRadio(query).Request() as jData.broadcast.radio.BrowseListView;

            var station = Assert.IsType<jData.broadcast.radio.StreamListItem>(Assert.Single(view.data));
            Assert.Equal("Jazz Lounge", station.stream.name);
            // The log is read directly without waiting, since the browse request has already
            // completed; it must show the HomeView path and functionality=broadcast together.
            Assert.Contains(fixture.Server.Log, line => line.Contains("/broadcast/radio/browse/HomeView/") && line.Contains("functionality=broadcast"));
            // The ping for the fixture's session must answer OK.
            Assert.Equal(SessionAPI.PingResponseType.OK, SessionAPI.pingCurrentSession("2024-01-01 00:00:00.000Z"));
        }

        // The radio list's row holds its station's logo image (WPF): runs where WPF loads.
        [WpfFact]
        public void AStationRowShowsTheTrackItPlayedLast()
        {
            var home = Assert.IsType<jData.broadcast.radio.BrowseListView>(RadioAPI.BrowseRadio(HttpUtility.ParseQueryString(string.Empty)).Request());
            // Single throws unless exactly one row in the home view has streamUID "s-jazz1".
            var row = new AutoRipContext.RTListServerItem(home.data.Cast<jData.broadcast.radio.StreamListItem>().Single(s => s.stream.streamUID == "s-jazz1"));
            Assert.Equal(("Trane Trio", "Giant Stride"), (row.ArtistName, row.TitleName));
        }

        [Fact]
        public void SyncRoundTripThroughTheStorage()
        {
            var account = new TormeraLoginAccount("listener", "secret", false);
            // A communicator for the playlists collection, using the same named account as
            // discovery.
            var communicator = new TormeraCloudComunicator(account, eCollection.playlists);

            // Uploads one object with id "p1" and sortindex 1; the result lists the ids that
            // succeeded.
            var upload = communicator.UpdateWBO(new List<WeaveBasicObject> { new WeaveBasicObject("p1", "{\"Name\":\"Mix\"}") { sortindex = 1 } });
            var items = communicator.GetWBOList(0);

            Assert.False(upload.Error);
            Assert.Equal(new List<string> { "p1" }, upload.Success);
            // Only a real number passes here, so the upload must report a modification time.
            Assert.False(double.IsNaN(upload.Modified));
            Assert.Equal("{\"Name\":\"Mix\"}", Assert.Single(items).payload);

            // The delete must report true and leave an empty list, so later runs start from an
            // empty collection.
            Assert.True(communicator.DeleteDataFromCollection());
            Assert.Empty(communicator.GetWBOList(0));
        }
    

        [Fact]
        public void TrackSearchPostsTheRequestUnderItsPathAndCancelNamesTheRun()
        {
            // setTarget runs before updateDataForListViewRequest, and the body is expected to
            // carry "target":"video" and "limit":1.
            var request = new SearchRequestData { resource = "search-1" };
            request.filter.text = "Greenish";
            request.setTarget(MediaTypes.Video);
            request.updateDataForListViewRequest();

            var results = Assert.IsType<jData.media.TrackSearchResults>(SearchResultsAPI.searchByArtist("a-miles", null, request).Request());
            Assert.Equal("Blue in Greenish", Assert.IsType<jData.media.TrackSearchResult>(Assert.Single(results.searchresults)).title);
            // The trailing comma in "\"limit\":1," makes the check match a limit of exactly 1, not
            // 10 or 15.
            Assert.True(fixture.Received("media/kind/music/a-miles/album_all/tracksearchresults", "\"target\":\"video\"", "\"limit\":1,", "\"text\":\"Greenish\""));

            // The recentness given as the string "0.5" must reach the body as the number 0.5.
            Assert.IsType<jData.media.TrackSearchResults>(SearchResultsAPI.searchByGenre(null, request, new TimePeriodOrRecentness(false, "0.5")).Request());
            Assert.True(fixture.Received("media/kind/music/genre_all/tracksearchresults", "\"recentness\":0.5"));

            // The cancel names the run by its resource and by the revision returned with the
            // results above.
            SearchResultsAPI.cancelSearch("search-1", results.revision);
            Assert.True(fixture.Received("media/kind/music/cancelsearch", "\"resource\":\"search-1\"", "\"revision\":" + results.revision));
        }

        [Fact]
        public void TVSearchSendsFiltersAndOrderAndEpisodeListAndPlayInfoComeBackTyped()
        {
            // Each setting shows up as a query parameter: the Genres filter gives
            // leftSideMode=genreName, the date order gives orderBy=DATE, and the two selections
            // are joined by a comma.
            var gui = new TVProgramsAPI_ParametersData { query = "Wild Nature", useLeftFilterData = true, leftFilterType = TVPrograms.LeftViewFilterType.Genres, itemsOrderType = TVPrograms.ItemsOrderType.date, tvCountry = "DE" };
            gui.leftSelection.AddRange(new[] { "Documentary", "Talk" });

            var found = Assert.IsType<jData.broadcast.tv.BrowseListView>(TVProgramsAPI.search("Wild Nature", gui).Request());
            Assert.Equal("Wild Nature", Assert.IsType<jData.broadcast.tv.ProgramListItem>(Assert.Single(found.data)).program.programName);
            Assert.True(fixture.Received("broadcast/tv/browse/HomeView/SearchView/?", "resource=tvtab", "leftSideMode=genreName", "leftSideItems=Documentary,Talk", "orderBy=DATE", "tvCountry=DE"));

            // the rows TVProgramsBusinessLogic.updateEpisodeListView shows
            var episodes = Assert.IsType<jData.broadcast.tv.EpisodeListView>(TVProgramsAPI.programEpisodeList("t-evening", new TVProgramsAPI_ParametersData()).Request());
            // OfType keeps only the episode detail rows, in their order, and drops any other row
            // type in the view.
            Assert.Equal(new[] { "Guests", "Late Guests" }, episodes.data.OfType<jData.broadcast.tv.EpisodeDetailListItem>().Select(e => e.episode.episodeName));
            Assert.True(fixture.Received("broadcast/tv/ProgramEpisodeList/?", "resource=tvtabsublist", "programUID=t-evening"));

            var play = BroadcastEpisodeAPI.getTVPlayInfo("e-tv-1");
            // The playable URL and the viewport must come back typed, here a 1280 by 720 rectangle
            // at the origin.
            Assert.Equal(fixture.Server.BaseUrl + "media/e-tv-1.mp4", play.playableUrl);
            Assert.Equal(new System.Windows.Int32Rect(0, 0, 1280, 720), play.viewport);
        }

        [Fact]
        public void EpisodeInfoGivesPlayAndDownloadDataForPodcastsAndTV()
        {
            var playing = BroadcastEpisodeAPI.getPodcastEpisodePlayingInfo("e-sci-1");
            Assert.Equal(new[] { fixture.Server.BaseUrl + "media/e-sci-1.mp3", "Comets", "p-science" }, new[] { playing.url, playing.episodeName, playing.podcastUID });
            Assert.False(playing.isHtml);
            // An episode id the server does not know gives null rather than an exception.
            Assert.Null(BroadcastEpisodeAPI.getPodcastEpisodePlayingInfo("e-unknown"));

            // With the podcast source type, parentName and parentUrl come from the podcast and
            // isVideo follows the media file.
            var podcast = BroadcastEpisodeAPI.getBroadcastEpisodeDownloadInfo("e-sci-2", SolneTor.SourceType.enterPrisePodcastsUID);
            Assert.Equal(new[] { fixture.Server.BaseUrl + "media/e-sci-2.mp4", "Science Weekly", "http://science.example" }, new[] { podcast.url, podcast.parentName, podcast.parentUrl });
            Assert.True(podcast.isVideo);

            // TV: the download goes to downloadUrl, the playable url is the parent url
            var tv = BroadcastEpisodeAPI.getBroadcastEpisodeDownloadInfo("e-tv-1", SolneTor.SourceType.tvProgrammsUID);
            Assert.Equal(new[] { fixture.Server.BaseUrl + "download/e-tv-1.mp4", fixture.Server.BaseUrl + "media/e-tv-1.mp4", "Evening Show", fixture.Server.BaseUrl + "static/thumb/e-tv-1.jpg" }, new[] { tv.url, tv.parentUrl, tv.parentName, tv.logo });
            Assert.True(tv.isVideo);
        }

        [Fact]
        public void StreamTelemetryReportsConnectionTagsInCp1252AndCutPositions()
        {
            // The mirrors answer comes back untyped, as a dictionary whose "mirrors" entry is
            // expected to hold exactly one URL.
            var mirrors = BroadcastStreamAPI.GetMirrors("s-rock1").Request() as Dictionary<string, object>;
            Assert.Equal(fixture.Server.BaseUrl + "stream/s-rock1", Assert.Single((System.Collections.IEnumerable)mirrors["mirrors"]).ToString());
            // Shared by the tag change and the cut; its byte count and offset are expected as
            // strings in both bodies, while requestNumber is sent as a number.
            var pos = new AutoRip.Broadcast_TrackPosition { bytecount = 4096, sequenceOffset = 12, characteristicSequence = "abc", time = 0 };

            // The last argument becomes requestNumber in the body; with a time of 0, the timestamp
            // is expected to be the fixed string checked below.
            BroadcastStreamAPI.RippingConnectionSucceeded("s-rock1", "http://mirror/1", "Café", 0, "radio", 1).Request();
            BroadcastStreamAPI.ShoutcastTagChanged("s-rock1", "Ärger", pos, 2).Request();
            BroadcastStreamAPI.TrackCutBegin("s-rock1", pos, "song-1", "good", 3, 3).Request();
            BroadcastStreamAPI.RippingConnectionFailed("s-rock1", "http://mirror/1", "503").Request();
            // A mirror URL with a query, an ampersand and a plus must reach the body unchanged, as
            // the last check shows.
            BroadcastStreamAPI.RippingConnectionFailed("s-rock1", "http://mirror/2?sid=1&type=a+b", "404").Request();

            // The non-ASCII tag texts such as "Café" and "Ärger" must appear only in the encoded
            // forms given here, not as plain text.
            Assert.True(fixture.Received("POST", "broadcaststream/s-rock1/connectionsucceeded", "\"header\":\"Q2Fm6Q==\"", "\"timestamp\":\"1601-01-01 00:00:00.000Z\"", "\"requestNumber\":1"));
            Assert.True(fixture.Received("POST", "broadcaststream/s-rock1/tagschanged", "\"fullTagstring\":\"xHJnZXI=\"", "\"bytecount\":\"4096\"", "\"sequenceOffset\":\"12\""));
            Assert.True(fixture.Received("POST", "broadcaststream/s-rock1/trackcutbegin", "\"songID\":\"song-1\"", "\"characteristicSequence\":\"abc\"", "\"requestNumber\":3"));
            Assert.True(fixture.Received("POST", "broadcaststream/s-rock1/connectionfailed", "\"httpStatus\":\"503\"", "\"mirrorUrl\":\"http://mirror/1\""));
            Assert.True(fixture.Received("POST", "broadcaststream/s-rock1/connectionfailed", "\"httpStatus\":\"404\"", "\"mirrorUrl\":\"http://mirror/2?sid=1&type=a+b\""));
        }

        [Fact]
        public void SocialWidgetLinksOfKnownStreamsAndArtistsAndNoneForUnknownOnes()
        {
            // Key holds the Twitter link and Value the Facebook link, each built under BaseUrl
            // from the stream's id.
            var stream = StaticInfoAPI.GetStreamTwitterAndFacebook("s-jazz1");
            Assert.Equal(fixture.Server.BaseUrl + "static/twitter/s-jazz1", stream.Key);
            Assert.Equal(fixture.Server.BaseUrl + "static/facebook/s-jazz1", stream.Value);
            Assert.Equal(fixture.Server.BaseUrl + "static/facebook/a-miles", StaticInfoAPI.GetArtistTwitterAndFacebook("a-miles").Value);
            // The artist's links come from a staticinfo getobject request with extended=1.
            Assert.True(fixture.Received("GET", "staticinfo/getobject/a-miles?extended=1"));

            // An unknown stream gives a pair of nulls rather than an exception.
            Assert.Equal(new KeyValuePair<string, string>(null, null), StaticInfoAPI.GetStreamTwitterAndFacebook("s-gone"));
        }

        [Fact]
        public void DropOnAnItemAndOnAListAreSentUnderTheirOwnKeys()
        {
            var sources = new List<DragAndDropAPI.DragSourceItem> { new DragAndDropAPI.DragSourceItem("broadcast", TormeraServerBaseAPI.ResourceType.Radio, null, "101") };

            // A drop on an item goes under "dropTargetItem" with the item's id and position; a
            // drop on a list goes under "dropTargetList".
            var onItem = DragAndDropAPI.DropItems(sources, new DragAndDropAPI.DropTargetItem("broadcast", TormeraServerBaseAPI.ResourceType.Radio, "favlist", "102", "before"));
            onItem.Request();
            var onList = DragAndDropAPI.DropItems(sources, new DragAndDropAPI.DropTargetList("broadcast", TormeraServerBaseAPI.ResourceType.TV, "pinned"));
            onList.Request();

            // A null Error means the request succeeded.
            Assert.Null(onItem.Error);
            Assert.True(fixture.Received("POST", "draganddrop/drop/", "\"dragSourceItems\":[{", "\"itemId\":\"101\"", "\"dropTargetItem\":{", "\"itemId\":\"102\",\"position\":\"before\""));
            // ResourceType.TV is sent as the resource "tvtab", with the list name as its
            // subresource.
            Assert.True(fixture.Received("POST", "draganddrop/drop/", "\"dropTargetList\":{", "\"resource\":\"tvtab\",\"subresource\":\"pinned\""));
            Assert.Null(onList.Error);
        }

        [Fact]
        public void TopSongsOfTheCurrentChartsAreTheNewestYearsCompilations()
        {
            // the default period of the recentness menu (RecentnessOptionMenuItem)
            Assert.Equal("c-rock", Assert.Single(ArtistBrowserAPI.getCompilations(new TimePeriodOrRecentness(true, "year_now")).data).compilationUID);
        }

        [Fact]
        public void GenreMenuIconsAndAnAlbumsExtraInfoPictureLoadFromTheirCovers()
        {
            // the browse menu makes each super genre's icon of its cover (SearchMusicBusinessLogic.createProposalsBrowsingUserControl: new Uri)
            var superGenres = NewArtistBrowser.ArtistsDataProvider.getAllGenresAndSuperGenres().Where(g => g.IsSuperGenre).ToList();
            // Assert.All passes on an empty list, so this guard keeps the cover check from passing
            // without checking anything.
            Assert.NotEmpty(superGenres);
            var covers = superGenres.Select(g => new Uri(g.GenreDisplayImageUrl)).ToList();
            // extra info takes the picture of the track's album (the engine's LoadExtraInfoAndPreview), downloaded as ExtraInfoBuilder.SetPictureFromURL does
            covers.Add(new Uri(ArtistBrowserAPI.getAlbumOfTrack("Miles Quartet", "So Whatever", null).coverUrl));
            // Each cover is downloaded and its first four bytes are compared with a fixed
            // signature.
            Assert.All(covers, cover => Assert.Equal(new byte[] { 137, 80, 78, 71 }, new WebClient().DownloadData(cover).Take(4)));
        }

        [Fact]
        public void StationLogosReachTheImageCache()
        {
            // The image cache is expected to write under this profile folder.
            string home = UtilsTests.ProfileHome;
            var station = Assert.IsType<jData.broadcast.radio.StreamListItem>(Assert.IsType<jData.broadcast.radio.SingleStationEntity>(RadioAPI.SingleStation(null, "s-news1", null).Request()).data);

            // Reading LogoLocalFilePath gets the logo through the image cache, which is expected
            // to return a file under the profile home.
            string logo = new AutoRipContext.RTStreamItem(station.stream).LogoLocalFilePath;

            Assert.StartsWith(home, logo);
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(logo).Take(4));
            // a logo the server does not have is not cached
            Assert.Null(Utils.ImageCache.Instance.GetLocalPathSync(fixture.Server.BaseUrl + "static/s-none.png"));
        }

        [Fact]
        public void PartialIndexUploadSendsOnlyTheSectionsWithChanges()
        {
            // A default track is expected to appear in the body as the empty object {}.
            var track = new jData.media.LocalTrackForUpload();

            // Two inserted tracks, no changed tracks and one deleted track; the UTC time is
            // expected in the body with milliseconds and a Z suffix.
            UserMediaAPI.partialIndexUpload(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), "usermedia", "index", "sync", "r-1", "dev-1",
                new List<jData.media.LocalTrackForUpload> { track, track }, new List<jData.media.LocalTrackForUpload>(), new List<jData.media.LocalTrackForUpload> { track });

            Assert.True(fixture.Received("POST", "usermedia/device/dev-1/upload.index/partial", "\"timeInfo\":\"2024-01-02 03:04:05.000Z\"", "\"requestId\":\"r-1\"", "\"insTracks\":[{},{}]", "\"delTracks\":[{}]"));
            // The empty changes list must be left out of the body entirely; ToList takes a
            // snapshot of the log before it is searched.
            Assert.DoesNotContain(fixture.Server.Log.ToList(), l => l.Contains("upload.index/partial") && l.Contains("chgTracks"));
        }
    }
}
