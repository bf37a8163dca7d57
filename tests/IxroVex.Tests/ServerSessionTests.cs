/*
 * Drives session lifecycle, login, telemetry and wishlist calls against the shared ServerFixture,
 * checking both the client's own state (current session, current account, stored user name) and
 * the server's request log. Tests that change the session or account end by opening a new
 * anonymous session, often in a finally block, so the next test finds one open whatever the order.
 * The wishlist test subscribes BlockingCollections to the events facade and reads the events in
 * the order they arrive through Next.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using IxroVex.TormeraEvents;
using IxroVex.TormeraSync.Engine;
using jData.events.List;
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

        /// <summary>
        /// The name comes from the fixture's config and the password is fixed; passing true makes
        /// IsAnonymous hold for this account, as the login test checks.
        /// </summary>
        private static TormeraLoginAccount Anonymous()
        {
            return new TormeraLoginAccount(CommonConfig.Instance.AnonymousLoginUsername, "x", true);
        }

        [Fact]
        public void SessionIsOpenedUpdatedAndClosedAndItsEventsChannelCarriesThePong()
        {
            // Replaces the fixture's session with a new anonymous one whose id forms the paths
            // checked below.
            Assert.True(TormeraSession.Instance.createSessionForNewAccount(Anonymous(), false));
            // The id is captured now because closing the sessions clears the current session.
            string sid = TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID;

            // the stand-in answers the ping with a SessionPong over XMPP; the session reports it back
            TormeraSession.Instance.PingSession();
            // The report is expected only after the pong has come back over the events channel, so
            // the check waits for it.
            Assert.True(fixture.Received("/" + sid + "/session/reportpingstats?pingtime="));
            TormeraSession.Instance.Update();
            TormeraSession.Instance.CloseTormeraSessions();

            // Closing leaves no current session; one is reopened at the end for the tests that
            // follow.
            Assert.Null(TormeraServerBaseAPI.GetCurrentSession());
            // The update body is expected to carry a "skin" field.
            Assert.True(fixture.Received("/" + sid + "/session/update", "\"skin\""));
            Assert.True(fixture.Received("/" + sid + "/session/delete"));
            Assert.True(TormeraSession.Instance.createSessionForNewAccount(Anonymous(), false));
        }

        [Fact]
        public void AnExpiredSessionIsReplacedThroughRediscovery()
        {
            // The server answers "expired" with 401.
            TormeraServerBaseAPI.SetCurrentSession(new SessionData(fixture.Server.BaseUrl, "expired", "standin-1"));

            var failed = RadioAPI.BrowseRadio(HttpUtility.ParseQueryString(string.Empty));
            failed.Request();

            // The failed call keeps the 401 in its Error and, during that same call, a new session
            // has been opened through discovery.
            Assert.Equal(HttpStatusCode.Unauthorized, failed.Error.HttpStatusCode);
            Assert.NotEqual("expired", TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID);
            // With the new session in place, the same browse succeeds.
            Assert.IsType<jData.broadcast.radio.BrowseListView>(RadioAPI.BrowseRadio(HttpUtility.ParseQueryString(string.Empty)).Request());
        }

        [Fact]
        public void RegistrationAnswersAreMappedAndANamedSessionOpensOnceRegistered()
        {
            var captcha = UserAPI.getNewCaptchaChallenge();
            // A wrong solution maps to CaptchaSolutionNotValid; the challenge without its first
            // character is accepted as the solution.
            Assert.Equal(UserAPI.RegisterResponseType.CaptchaSolutionNotValid, UserAPI.registerNewUser("ann", "ann@example.org", "pw", captcha.captcha_challenge, "wrong"));
            Assert.Equal(UserAPI.RegisterResponseType.Success, UserAPI.registerNewUser("ann", "ann@example.org", "pw", captcha.captcha_challenge, captcha.captcha_challenge.Substring(1)));

            // A wrong password fails and leaves no current session at all, not the previous one.
            Assert.False(TormeraSession.Instance.createSessionForNewAccount(new TormeraLoginAccount("ann", "bad", false), false));
            Assert.Null(TormeraServerBaseAPI.GetCurrentSession());
            Assert.True(TormeraSession.Instance.createSessionForNewAccount(new TormeraLoginAccount("ann", "pw", false), false));
            // The named session is posted to /3.0/session/new with the name and password in the
            // body.
            Assert.True(fixture.Received("/3.0/session/new", "\"username\":\"ann\"", "\"password\":\"pw\""));
            Assert.True(TormeraSession.Instance.createSessionForNewAccount(Anonymous(), false));
        }

        [Fact]
        public void LoginStartsAnonymousFallsBackToItWhenANamedLoginFailsAndSignOutReturnsToIt()
        {
            var captcha = UserAPI.getNewCaptchaChallenge();
            UserAPI.registerNewUser("bob", "bob@example.org", "pw", captcha.captcha_challenge, captcha.captcha_challenge.Substring(1));
            // With no stored user name, firstLogin begins with the anonymous account.
            CommonConfig.Instance.LoginUsername = string.Empty;
            var login = new TormeraLogin(new StandInConfig());
            ITormeraLoginAccount changedTo = null;
            // Records the account each change reports; it stays null as long as no change has
            // happened.
            login.TormeraAccountChanged += (account, keepData) => changedTo = account;
            try
            {
                login.firstLogin();
                Assert.True(login.getCurrentAccount().IsAnonymous);
                Assert.NotNull(TormeraServerBaseAPI.GetCurrentSession());

                // A failed named login keeps the anonymous account and raises no account change.
                Assert.False(login.logIn("bob", "bad", LoginErrorMessageType.NoError));
                Assert.True(login.getCurrentAccount().IsAnonymous);
                Assert.Null(changedTo);

                Assert.True(login.logIn("bob", "pw", LoginErrorMessageType.NoError));
                Assert.Equal("bob", login.getCurrentAccount().Username);
                Assert.Same(login.getCurrentAccount(), changedTo);
                // A successful login stores the name in the config; signing out stores "" again.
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

            // An empty name and any name containing a colon, slash or backslash are refused.
            Assert.False(login.isValidUsername(string.Empty));
            Assert.False(login.isValidUsername("a:b"));
            Assert.False(login.isValidUsername("a/b"));
            Assert.False(login.isValidUsername("a\\b"));
            Assert.True(login.isValidUsername("bob"));
        }

        [Fact]
        public void TelemetryEventsGoToTheDataEventsSessionThatStartSessionOpened()
        {
            // Sent before any events session exists; the last check expects it never to reach the
            // server.
            UserDataEvents.RadioStationPlay("before", true);
            // Started off the test's thread: the events worker never ends, and xunit would wait for it.
            System.Threading.Tasks.Task.Run(() => UserDataEvents.StartSession(fixture.Server.BaseUrl, "1.0", "12-34", 1, 2, "xx")).Wait();
            // The machine id "12-34" is expected as "1234" and the product number as the string
            // "2".
            Assert.True(fixture.Received("/ude/1.0/new_session/session/start", "\"machine_id\":\"1234\"", "\"product\":\"2\""));
            // The session id arrives after the start request, so this waits up to about 10 s for
            // it.
            for (int i = 0; i < 100 && UserDataEvents.SessionId == null; i++)
                System.Threading.Thread.Sleep(100);

            UserDataEvents.RadioStationPlay("s-1", true);
            Assert.True(fixture.Received("/ude/1.0/" + UserDataEvents.SessionId + "/radio/s-1/play/start"));
            UserDataEvents.StopSession();

            Assert.True(fixture.Received("/ude/1.0/" + UserDataEvents.SessionId + "/session/end"));
            // Taking the log's lock keeps it from changing while it is searched.
            lock (fixture.Server.Log)
                Assert.DoesNotContain(fixture.Server.Log, line => line.Contains("/radio/before/"));
        }

        /// <summary>Waits up to 10 s for the next event.</summary>
        private static T Next<T>(BlockingCollection<jData.events.TormeraAPIEventBase> events) where T : jData.events.List.ListAPIEventBase
        {
            // Blocks for up to 10000 ms; a timeout fails the test, and IsType demands exactly T,
            // not a subclass.
            jData.events.TormeraAPIEventBase ev;
            Assert.True(events.TryTake(out ev, 10000));
            return Assert.IsType<T>(ev);
        }

        [Fact]
        public void WishlistRoundTripWithTheEventsOfEachChangeAtTheListsRevision()
        {
            // A fresh anonymous session, since earlier tests may have closed or replaced the
            // current one.
            Assert.True(TormeraSession.Instance.createSessionForNewAccount(Anonymous(), false));
            var listEvents = new BlockingCollection<jData.events.TormeraAPIEventBase>();
            var wishEvents = new BlockingCollection<jData.events.TormeraAPIEventBase>();
            // The delegates are kept in variables so the same instances can be removed in the
            // finally block.
            MessageEventDelegate onList = listEvents.Add, onWish = wishEvents.Add;
            TormeraEvents.TormeraEventsFacade.Instance.AddMessageListener("wishlist", "wishlists", onList);
            TormeraEvents.TormeraEventsFacade.Instance.AddMessageListener("wishlist", "wishes", onWish);
            try
            {
                // The revision read before the list is created is the one its insert event must
                // carry.
                int revision = WishlistAPI.getWishlistsAsync().Result.revision;
                string uid = WishlistAPI.createWishlist("Road trip", false);
                var inserted = Next<InsertItems>(listEvents);
                Assert.Equal((revision, uid), (inserted.revision, Assert.IsType<jData.wishlist.Wishlist>(Assert.Single(inserted.data)).wishlistUID));
                int shown = WishlistAPI.getWishes(false, uid, null, false, WishesSortMethod.ByOrder, null).revision;
                Assert.True(WishlistAPI.addWishes(uid, new List<string> { "t-road", "a-miles" }));
                var added = Next<InsertItems>(wishEvents);
                // Adding two wishes gives one insert event with both items, at the revision the
                // wishes view had; the list itself is then replaced with numWishes at 2.
                Assert.Equal((shown, 2), (added.revision, added.data.Count));
                Assert.Equal(2, Assert.IsType<jData.wishlist.Wishlist>(Assert.Single(Next<ReplaceItems>(listEvents).data)).numWishes);
                WishlistAPI.renameWishlist(uid, "Long road");
                Assert.Equal("Long road", Assert.IsType<jData.wishlist.Wishlist>(Assert.Single(Next<ReplaceItems>(listEvents).data)).name);

                // Sorted alphabetically, the artist "Miles Quartet" comes before the track "Road
                // Song".
                var wishes = WishlistAPI.getWishes(false, uid, null, false, WishesSortMethod.Alphabetically, null);
                var lists = WishlistAPI.getWishlistsAsync().Result;

                Assert.Equal("Miles Quartet", Assert.IsType<jData.wishlist.Artist>(wishes.data[0]).artist);
                Assert.Equal("Road Song", Assert.IsType<jData.wishlist.Track>(wishes.data[1]).title);
                Assert.Contains(lists.data, w => w.wishlistUID == uid && w.name == "Long road" && w.numWishes == 2);
                WishlistAPI.removeWishes(uid, new List<string> { "t-road" });
                // Removing the track gives one delete event with a single numeric item id.
                Assert.Equal(603, Assert.Single(Next<DeleteItems>(wishEvents).itemIds));
                // After the removal, the export holds only the remaining wish's uid.
                Assert.Equal("a-miles", WishlistAPI.exportWishlist(uid, null).XmlContent);
                WishlistAPI.deleteWishlist(uid);
                Assert.DoesNotContain(WishlistAPI.getWishlistsAsync().Result.data, w => w.wishlistUID == uid);
                // Deleting a list first sends a replace, then a delete whose item id is the one
                // from the original insert event.
                Next<ReplaceItems>(listEvents);
                Assert.Equal(inserted.data[0].itemID, Assert.Single(Next<DeleteItems>(listEvents).itemIds));

                // a wish is its item's uid exactly: "zz" names no item (though "Jazz Classics" holds it)
                string imported = WishlistAPI.importWishlist("Imported", "zz\nc-jazz", true, WishlistAPI.WishlistType.a1Wishes);
                Assert.Equal("c-jazz", Assert.IsType<jData.wishlist.Compilation>(Assert.Single(WishlistAPI.getWishes(false, imported, null, false, WishesSortMethod.ByOrder, null).data)).compilationUID);
                WishlistAPI.deleteWishlist(imported);
            }
            finally
            {
                // Removed even on failure, so later tests get no events through these collections.
                TormeraEvents.TormeraEventsFacade.Instance.RemoveMessageListener("wishlist", "wishlists", onList);
                TormeraEvents.TormeraEventsFacade.Instance.RemoveMessageListener("wishlist", "wishes", onWish);
            }
        }
    }
}
