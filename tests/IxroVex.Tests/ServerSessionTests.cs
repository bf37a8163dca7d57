using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using IxroVex.TormeraSync.Engine;
using ManagedConfig;
using ManagedInterfaces;
using EngineStandIn;
using Xunit;

namespace IxroVex.Tests
{
    [Collection("Server")]
    public class ServerSessionTests
    {
        private readonly ServerFixture fixture;

        public ServerSessionTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private static TormeraLoginAccount Anonymous()
        {
            return new TormeraLoginAccount(CommonConfig.Instance.AnonymousLoginUsername, "x", true);
        }

        [Fact]
        public void SessionIsOpenedUpdatedAndClosedAndItsEventsChannelCarriesThePong()
        {
            Assert.True(TormeraSession.Instance.createSessionForNewAccount(Anonymous(), false));
            string sid = TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID;

            // the stand-in answers the ping with a SessionPong over XMPP; the session reports it back
            TormeraSession.Instance.PingSession();
            Assert.True(fixture.Received("/" + sid + "/session/reportpingstats?pingtime="));
            TormeraSession.Instance.Update();
            TormeraSession.Instance.CloseTormeraSessions();

            Assert.Null(TormeraServerBaseAPI.GetCurrentSession());
            Assert.True(fixture.Received("/" + sid + "/session/update", "\"skin\""));
            Assert.True(fixture.Received("/" + sid + "/session/delete"));
            Assert.True(TormeraSession.Instance.createSessionForNewAccount(Anonymous(), false));
        }

        [Fact]
        public void AnExpiredSessionIsReplacedThroughRediscovery()
        {
            TormeraServerBaseAPI.SetCurrentSession(new SessionData(fixture.Server.BaseUrl, "expired", "standin-1"));

            var failed = RadioAPI.BrowseRadio(HttpUtility.ParseQueryString(string.Empty));
            failed.Request();

            Assert.Equal(HttpStatusCode.Unauthorized, failed.Error.HttpStatusCode);
            Assert.NotEqual("expired", TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID);
            Assert.IsType<jData.broadcast.radio.BrowseListView>(RadioAPI.BrowseRadio(HttpUtility.ParseQueryString(string.Empty)).Request());
        }

        [Fact]
        public void ANamedSessionNeedsARegisteredAccountAndAValidCaptcha()
        {
            var captcha = UserAPI.getNewCaptchaChallenge();
            Assert.Equal(UserAPI.RegisterResponseType.CaptchaSolutionNotValid, UserAPI.registerNewUser("ann", "ann@example.org", "pw", captcha.captcha_challenge, "wrong"));
            Assert.Equal(UserAPI.RegisterResponseType.EmailRequired, UserAPI.registerNewUser("ann", "", "pw", captcha.captcha_challenge, "wrong"));
            Assert.Equal(UserAPI.RegisterResponseType.Success, UserAPI.registerNewUser("ann", "ann@example.org", "pw", captcha.captcha_challenge, captcha.captcha_challenge.Substring(1)));

            Assert.False(TormeraSession.Instance.createSessionForNewAccount(new TormeraLoginAccount("ann", "bad", false), false));
            Assert.Null(TormeraServerBaseAPI.GetCurrentSession());
            Assert.True(TormeraSession.Instance.createSessionForNewAccount(new TormeraLoginAccount("ann", "pw", false), false));
            Assert.True(fixture.Received("/3.0/session/new", "\"username\":\"ann\"", "\"password\":\"pw\""));
            Assert.True(TormeraSession.Instance.createSessionForNewAccount(Anonymous(), false));
        }

        [Fact]
        public void LoginStartsAnonymousFallsBackToItWhenANamedLoginFailsAndSignOutReturnsToIt()
        {
            var captcha = UserAPI.getNewCaptchaChallenge();
            UserAPI.registerNewUser("bob", "bob@example.org", "pw", captcha.captcha_challenge, captcha.captcha_challenge.Substring(1));
            CommonConfig.Instance.LoginUsername = string.Empty;
            var login = new TormeraLogin(new StandInConfig());
            ITormeraLoginAccount changedTo = null;
            login.TormeraAccountChanged += (account, keepData) => changedTo = account;
            try
            {
                login.firstLogin();
                Assert.True(login.getCurrentAccount().IsAnonymous);
                Assert.NotNull(TormeraServerBaseAPI.GetCurrentSession());

                Assert.False(login.logIn("bob", "bad", LoginErrorMessageType.NoError));
                Assert.True(login.getCurrentAccount().IsAnonymous);
                Assert.Null(changedTo);

                Assert.True(login.logIn("bob", "pw", LoginErrorMessageType.NoError));
                Assert.Equal("bob", login.getCurrentAccount().Username);
                Assert.Same(login.getCurrentAccount(), changedTo);
                Assert.Equal("bob", CommonConfig.Instance.LoginUsername);

                login.signOut(System.IntPtr.Zero);
                Assert.True(login.getCurrentAccount().IsAnonymous);
                Assert.Same(login.getCurrentAccount(), changedTo);
                Assert.Equal("", CommonConfig.Instance.LoginUsername);
            }
            finally
            {
                CommonConfig.Instance.LoginUsername = string.Empty;
                TormeraSession.Instance.createSessionForNewAccount(Anonymous(), false);
            }
        }

        // The login dialog logs in only with a name that the login takes as a user name.
        [Fact]
        public void TheLoginTakesNoEmptyUserNameNorOneWithAColonOrSlash()
        {
            CommonConfig.Instance.LoginUsername = string.Empty;
            var login = new TormeraLogin(new StandInConfig());

            Assert.False(login.isValidUsername(string.Empty));
            Assert.False(login.isValidUsername("a:b"));
            Assert.False(login.isValidUsername("a/b"));
            Assert.False(login.isValidUsername("a\\b"));
            Assert.True(login.isValidUsername("bob"));
        }

        [Fact]
        public void TelemetryEventsGoToTheDataEventsSessionThatStartSessionOpened()
        {
            UserDataEvents.RadioStationPlay("before", true);
            // Started off the test's thread: the events worker never ends, and xunit would wait for it.
            System.Threading.Tasks.Task.Run(() => UserDataEvents.StartSession(fixture.Server.BaseUrl, "1.0", "12-34", 1, 2, "xx")).Wait();
            Assert.True(fixture.Received("/ude/1.0/new_session/session/start", "\"machine_id\":\"1234\"", "\"product\":\"2\""));
            for (int i = 0; i < 100 && UserDataEvents.SessionId == null; i++)
                System.Threading.Thread.Sleep(100);

            UserDataEvents.RadioStationPlay("s-1", true);
            Assert.True(fixture.Received("/ude/1.0/" + UserDataEvents.SessionId + "/radio/s-1/play/start"));
            UserDataEvents.StopSession();

            Assert.True(fixture.Received("/ude/1.0/" + UserDataEvents.SessionId + "/session/end"));
            lock (fixture.Server.Log)
                Assert.DoesNotContain(fixture.Server.Log, line => line.Contains("/radio/before/"));
        }

        [Fact]
        public void WishlistRoundTrip()
        {
            string uid = WishlistAPI.createWishlist("Road trip", false);
            Assert.True(WishlistAPI.addWishes(uid, new List<string> { "t-road", "a-miles" }));
            WishlistAPI.renameWishlist(uid, "Long road");

            var wishes = WishlistAPI.getWishes(false, uid, null, false, WishesSortMethod.Alphabetically, null);
            var lists = WishlistAPI.getWishlistsAsync().Result;

            Assert.Equal("Miles Quartet", Assert.IsType<jData.wishlist.Artist>(wishes.data[0]).artist);
            Assert.Equal("Road Song", Assert.IsType<jData.wishlist.Track>(wishes.data[1]).title);
            Assert.Contains(lists.data, w => w.wishlistUID == uid && w.name == "Long road" && w.numWishes == 2);
            WishlistAPI.removeWishes(uid, new List<string> { "t-road" });
            Assert.Equal("a-miles", WishlistAPI.exportWishlist(uid, null).XmlContent);
            WishlistAPI.deleteWishlist(uid);
            Assert.DoesNotContain(WishlistAPI.getWishlistsAsync().Result.data, w => w.wishlistUID == uid);
        }

        [Fact]
        public void StorageAcceptsSingleRecordsAndDeletesTheWholeCollection()
        {
            var communicator = new TormeraCloudComunicator(new TormeraLoginAccount("listener", "secret", false), eCollection.namingrules);

            Assert.Equal(new List<string> { "n1" }, communicator.UpdateWBO(new WeaveBasicObject("n1", "{\"Xml\":\"<a/>\"}")).Success);
            Assert.True(communicator.DeleteDataFromCollection());
            Assert.Empty(communicator.GetWBOList(0));
        }
    }
}
