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
    /// onto the stand-in; the events channel goes to the stand-in's XMPP port. The config store lives in a temp dir.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly StandInServer Server;

        private class Account : ITormeraLoginAccountProvider
        {
            public ITormeraLoginAccount getCurrentAccount()
            {
                return new TormeraLoginAccount("listener", "secret", false);
            }
        }

        private class Redirect : IWebRequestCreate
        {
            public string Target;
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(Target + uri.PathAndQuery.TrimStart('/'));
            }
        }

        public ServerFixture()
        {
            Server = StandInServer.Start();
            CommonConfig.Instance.CountryCodeFromServer = "xx";
            CommonConfig.Instance.TormeraDiscoveryServers = "standin.invalid";
            CommonConfig.Instance.ViewServerInsteadOfDiscovery = "";
            CommonConfig.Instance.TormeraServerEnableEncryption = false;
            CommonConfig.Instance.TormeraEventsNetworkHost = "127.0.0.1:" + Server.XmppPort;
            CommonConfig.Instance.XmppEncriptionEnabled = false;
            WebRequest.RegisterPrefix("http://xx1.standin.invalid/", new Redirect { Target = Server.BaseUrl });
            DiscoveryAPI.Initialize(new Account());
            TormeraEvents.TormeraEventsFacade.InitInstance(false);
            CommonConfig.Instance.AnonymousLoginUsername = "0f8fad5b-d9cb-469f-a165-70867728950e";
            var response = SessionAPI.InitSessionResponseType.UnknownError;
            var session = SessionAPI.createSession(Server.BaseUrl, new SessionRequestData { user_uuid = "u-1", machine_uuid = "m-1" }, ref response);
            TormeraServerBaseAPI.SetCurrentSession(new SessionData(Server.BaseUrl, session.session_id, session.server_version));
            TormeraServerBaseAPI.SetInitialDiscoveryCompletedEvent();
        }

        /// <summary>Waits up to 10 s for a request whose log line contains all the parts.</summary>
        public bool Received(params string[] parts)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (Server.Log)
                {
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

            Assert.Equal(new[] { new Uri(fixture.Server.BaseUrl).AbsoluteUri }, servers);
        }

        [Fact]
        public void SessionRequestsCarryTheirFunctionalityAndRadioBrowseGivesTheTypedView()
        {
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("query", "jazz");

            var view = RadioAPI.BrowseRadio(query).Request() as jData.broadcast.radio.BrowseListView;

            var station = Assert.IsType<jData.broadcast.radio.StreamListItem>(Assert.Single(view.data));
            Assert.Equal("Jazz Lounge", station.stream.name);
            Assert.Contains(fixture.Server.Log, line => line.Contains("/broadcast/radio/browse/HomeView/") && line.Contains("functionality=broadcast"));
            Assert.Equal(SessionAPI.PingResponseType.OK, SessionAPI.pingCurrentSession("2024-01-01 00:00:00.000Z"));
        }

        [Fact]
        public void UnsupportedOperationGivesTheClientsErrorShape()
        {
            var api = BroadcastAPI.Navigate("broadcast/nowhere/", null, null);
            api.Request();

            Assert.Equal(HttpStatusCode.NotFound, api.Error.HttpStatusCode);
            Assert.Equal(-1, api.Error.ErrorNumber);
            Assert.Contains("unsupported operation", api.Error.Description);
        }

        [Fact]
        public void SyncRoundTripThroughTheStorage()
        {
            var account = new TormeraLoginAccount("listener", "secret", false);
            var communicator = new TormeraCloudComunicator(account, eCollection.playlists);

            var upload = communicator.UpdateWBO(new List<WeaveBasicObject> { new WeaveBasicObject("p1", "{\"Name\":\"Mix\"}") { sortindex = 1 } });
            var items = communicator.GetWBOList(0);

            Assert.False(upload.Error);
            Assert.Equal(new List<string> { "p1" }, upload.Success);
            Assert.False(double.IsNaN(upload.Modified));
            Assert.Equal("{\"Name\":\"Mix\"}", Assert.Single(items).payload);
        }
    }
}
