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
    /// One server stand-in and one session for all server tests (the client keeps its session static).
    /// The config store lives in a temp dir.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly StandInServer Server;

        public ServerFixture()
        {
            Server = StandInServer.Start();
            var response = SessionAPI.InitSessionResponseType.UnknownError;
            var session = SessionAPI.createSession(Server.BaseUrl, new SessionRequestData { user_uuid = "u-1", machine_uuid = "m-1" }, ref response);
            TormeraServerBaseAPI.SetCurrentSession(new SessionData(Server.BaseUrl, session.session_id, session.server_version));
            TormeraServerBaseAPI.SetInitialDiscoveryCompletedEvent();
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("Server")]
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

        [Fact]
        public void DiscoveryFallsBackToNumberedHostsWhenTheDnsLookupFails()
        {
            CommonConfig.Instance.CountryCodeFromServer = "xx";
            CommonConfig.Instance.TormeraDiscoveryServers = "standin.invalid";
            CommonConfig.Instance.ViewServerInsteadOfDiscovery = "";
            CommonConfig.Instance.TormeraServerEnableEncryption = false;
            // The first numbered host is reached without DNS: it is mapped onto the stand-in.
            WebRequest.RegisterPrefix("http://xx1.standin.invalid/", new Redirect { Target = fixture.Server.BaseUrl });
            DiscoveryAPI.Initialize(new Account());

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
