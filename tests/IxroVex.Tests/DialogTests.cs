/*
 * Tests the dialog layer's server-facing parts: a client report built from session data and global
 * Tormera settings and posted to the local test server, the reason flags and partner id of that
 * report, the dashboard web panel's visibility rules, and the one-shot storage of a pending action
 * in the registry. Tests that set the music-recorder view or messaging test mode switch them back
 * off in finally blocks.
 */
using System.Collections.Generic;
using System.Linq;
using Dialog_API;
using EngineStandIn;
using ManagedConfig;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// DialogAPI's session data holds the DialogManager (a WPF Window field), so InitializeDialogAPI does not
    /// run under Mono; the client report is reached through its own parts: CClientInfo and the messaging call.
    /// </summary>
    [Collection("Server")]
    public class DialogTests
    {
        /// <summary>
        /// The shared local server: BaseUrl receives the calls and Log holds each request line.
        /// </summary>
        private readonly ServerFixture fixture;

        public DialogTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TheClientReportGoesToTheMessagingServerOfTheSession()
        {
            // A Music-view license manager, plus the screen resolution and hash that the report
            // carries.
            var data = new DialogAPIData { _LicenseManager = new StandInLicenseManager(TormeraViewType.Music), screenResolution = "1920x1080", tormeraHash = "h-1" };
            TormeraInfo.Instance.IsTormeraMusicRecorderView = true;
            TormeraInfo.Instance.MusicRecorder_EllemexRegistration = EllemexRegistration.InTrial;
            // Messaging test-tool mode sends the client-info call to the fixture's server.
            CommonConfig.Instance.IsInMessagingTestToolMode = true;
            CommonConfig.Instance.MessagingTestTool_Server = fixture.Server.BaseUrl;
            try
            {
                var info = new CClientInfo(ciReason.shutdownOfTormera | ciReason.tormeraRestarting, data);
                // An in-trial music recorder reports the buy-now partner id.
                Assert.Equal(CClientInfo.EllemexFakePartnerId_InTrial_BuyNow, info.partnerid);

                ServerCommunicationHelper.doAPICall(ServerCommunicationHelper.CallType_ClientInfo, fastJSON.JSON.Instance.ToJSON(info, false));

                // The last logged request for the client-info path; its line shows the session id
                // in the URL and the JSON body fields.
                string sent = fixture.Server.Log.Last(line => line.Contains("/dialog/clientinfo"));
                Assert.StartsWith("POST /1.1/" + IxroVex.TormeraServerAPI.TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID + "/dialog/clientinfo ", sent);
                Assert.Contains("\"partnerid\":11178", sent);
                Assert.Contains("\"view\":" + (int)TormeraViewType.Music, sent);
                Assert.Contains("\"displayres\":\"1920x1080\"", sent);
            }
            finally
            {
                TormeraInfo.Instance.IsTormeraMusicRecorderView = false;
                CommonConfig.Instance.IsInMessagingTestToolMode = false;
            }
        }

        [Fact]
        public void ReasonFlagsKeepTheMainReasonAndTrialEndSendsNoPartner()
        {
            var data = new DialogAPIData { _LicenseManager = new StandInLicenseManager(TormeraViewType.Music) };
            TormeraInfo.Instance.IsTormeraMusicRecorderView = true;
            TormeraInfo.Instance.MusicRecorder_EllemexRegistration = EllemexRegistration.TrialEnded;
            try
            {
                // Two reasons are combined. With the trial ended the partner id is 0, the low five
                // bits of reason keep both flags, and the containsAbo bit stays clear.
                var info = new CClientInfo(ciReason.shutdownOfTormera | ciReason.osShuttingDown, data);
                Assert.Equal(0, info.partnerid);
                Assert.Equal((int)(ciReason.shutdownOfTormera | ciReason.osShuttingDown), info.reason & 0x1f);
                Assert.Equal(0, info.reason & (int)ciReason.containsAbo);
            }
            finally
            {
                TormeraInfo.Instance.IsTormeraMusicRecorderView = false;
            }
        }

        [Fact]
        public void WebPanelShowsOnlyWithCompleteEnabledVisibleServerData()
        {
            var panel = new DashboardProposalsWebCtrlDataModel();
            var block = new UpdateBlockWebCtrl { DialogDescription = new CDialogDescription { General = new DialogDescriptionGeneral { content = "http://127.0.0.1/panel" } } };
            // General content alone, with no in-app page, leaves the panel hidden.
            panel.Data = block;
            Assert.False(panel.IsVisible);

            // An in-app page with height 40 and two actions, where only the second has a next
            // action id.
            block.DialogDescription.InAppPage = new DialogDescriptionInAppPage { height = 40, Actions = new List<DialogAction> { new DialogAction(), new DialogAction { Next_ActionID = new ActionIDObject { uid = "a1" } } } };
            panel.Data = block;
            Assert.True(panel.IsVisible);
            Assert.Equal(40, panel.Height);
            // Looking up "a1" returns that action's next-action object.
            Assert.Equal("a1", panel.getActionIDObject("a1").uid);

            // Disabling hides the panel and collapses its height to 0.
            panel.IsEnabled = false;
            Assert.False(panel.IsVisible);
            Assert.Equal(0, panel.Height);
        }
    }

    /// <summary>
    /// Round-trips pending actions through the registry and parses dialog action URLs; it needs no
    /// server.
    /// </summary>
    public class DialogActionTests
    {
        [Fact]
        public void PendingNavigationActionIsRestoredOnceWithItsTabAndTarget()
        {
            // A stored action is read back once: the area "Podcast" maps to the Podcasts tab, the
            // URL is kept, and a second read gives null.
            Assert.True(ActionSerialization.toRegistry(new BroadcastNavigation { NavigationTargetArea = "Podcast", NavigationURL = "broadcast/podcast/browse/7" }));
            var navigation = Assert.IsType<BroadcastNavigation>(ActionSerialization.fromRegistry());
            Assert.Equal(TormeraTabViews.Podcasts, navigation.getTormeraTab());
            Assert.Equal("broadcast/podcast/browse/7", navigation.NavigationURL);
            Assert.Null(ActionSerialization.fromRegistry());

            Assert.True(ActionSerialization.toRegistry(new MusicSearchArtistTrack { OpenTab = "MUSIC_WISHES_TOP_SONGS", ArtistUID = "a1", ArtistName = "Ann", ArtistTrackUID = "t1", TrackName = "Song" }));
            var track = Assert.IsType<MusicSearchArtistTrack>(ActionSerialization.fromRegistry());
            // The stored OpenTab "MUSIC_WISHES_TOP_SONGS" comes back as "MusicWishesTopSongs",
            // which maps to the Wishlist tab.
            Assert.Equal("MusicWishesTopSongs", track.OpenTab);
            Assert.Equal(TormeraTabViews.Wishlist, track.getAudialTab());
            Assert.Equal(new[] { "a1", "Ann", "t1", "Song" }, new[] { track.ArtistUID, track.ArtistName, track.ArtistTrackUID, track.TrackName });

            // an unknown item clears what was pending
            Assert.True(ActionSerialization.toRegistry(new MusicSearchArtist { OpenTab = "MusicSearchSearch", ArtistUID = "a2" }));
            Assert.False(ActionSerialization.toRegistry("x"));
            Assert.Null(ActionSerialization.fromRegistry());

            string actionID;
            // Only the "Action:" form parses, and its id comes back lower-cased; a plain http URL
            // is rejected.
            Assert.True(DialogAPI.parseActionUrl("Action:AB12", out actionID));
            Assert.Equal("ab12", actionID);
            Assert.False(DialogAPI.parseActionUrl("http://127.0.0.1/ab12", out actionID));
        }
    }
}
