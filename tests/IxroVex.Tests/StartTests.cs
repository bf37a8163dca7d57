/*
 * Runs the whole StartKernel start-up on a WPF thread with a ProbeKernel that adds a recording
 * component. The test then checks that the probe received the kernel's settings and engine and a
 * single STARTUP notification, that each area's business logic is wired to the kernel's shared
 * instances, and that the first login finishes within 60 s.
 */
using System.Collections.Generic;
using System.Threading;
using IxroVex.Start;
using ManagedConfig;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    [Collection("Start")]
    public class StartTests
    {
        /// <summary>
        /// Records the settings, the interfaces and every notification the kernel hands it, so the
        /// test can compare them with the kernel's own instances.
        /// </summary>
        private class ProbeComponent : ITormeraComponent
        {
            public ITormeraSettings Settings;
            public ITormeraInterfaces Interfaces;
            public List<ETormeraNotifications> Notifications = new List<ETormeraNotifications>();

            public override void initializeComponent(ITormeraSettings tormeraSettings) { Settings = tormeraSettings; }
            public override bool initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE) { Interfaces = tormeraInterfaces; return true; }
            public override void onNotificationFromKernel(ETormeraNotifications notification) { Notifications.Add(notification); }
        }

        private class ProbeKernel : StartKernel
        {
            public readonly ProbeComponent Probe = new ProbeComponent();
            public readonly ManualResetEventSlim FirstLoginDone = new ManualResetEventSlim(false);

            public override void initializeComponentsAndInterfaces(IDialogLauncher dialogAPILauncher)
            {
                // Added before the base call so the probe is set up along with the built-in
                // components.
                ixroVexList.AddComponent(Probe);
                base.initializeComponentsAndInterfaces(dialogAPILauncher);
            }

            // Runs right after the first login in dofirstLogin.
            protected override void initializeDialogAPI(IDialogLauncher launcher)
            {
                // Set before the base call, so the wait sees the first login as done even if the
                // dialog set-up runs long.
                FirstLoginDone.Set();
                base.initializeDialogAPI(launcher);
            }
        }

        private class SyncUi : ITormeraSyncUiService
        {
            public void playlistSynchronizerRefresh() { }
            public void playlistSynchronizerAccountChanged() { }
        }

        [WpfFact]
        public void StartUpInitialisesEveryAreaLogsInAndChoosesTheStoredTab()
        {
            // Registers the config values first so the overrides below apply to registered
            // entries.
            CommonConfig.Instance.RegisterConfigValues();
            CommonConfig.Instance.TormeraDiscoveryServers = "127.0.0.1";
            CommonConfig.Instance.AppGuiTabView = (int)TormeraTabViews.Music_Auto;
            // Left empty so start-up must fill it in; the test expects the machine UUID.
            CommonConfig.Instance.AnonymousLoginUsername = "";
            ProbeKernel kernel = new ProbeKernel();

            Assert.True(kernel.StartUp(null, new SyncUi()));

            Assert.Equal(TormeraInfo.Instance.GetUUID(), CommonConfig.Instance.AnonymousLoginUsername);

            Assert.Same(kernel.Settings, kernel.Probe.Settings);
            Assert.Same(kernel.Engine, kernel.Probe.Interfaces);
            // Exactly one notification is expected, STARTUP.
            Assert.Equal(new[] { ETormeraNotifications.STARTUP }, kernel.Probe.Notifications);
            Assert.Equal(TormeraTabViews.Music_Auto, kernel.StartingTab);
            Assert.Same(kernel.Login, kernel.Engine.getTormeraLogin());
            Assert.NotNull(TormeraSync.TormeraSync.Instance().Playlists);
            Dashboard.DashboardBusinessLogic dashboard = kernel.DashboardComponent.getBusinessLogic();
            Assert.Same(kernel.RadioLogic, dashboard.getRadioBusinessLogic());
            Assert.Same(kernel.CaptureModel, dashboard.getCaptureInterface());
            Assert.NotNull(kernel.PodcastComponent.getBusinessLogic());
            Assert.NotNull(kernel.TVComponent.getBusinessLogic());
            Assert.Same(kernel.Engine.LivePlayer, GlobalPlayer.PlayList.LivePlayerInstance);
            Assert.Same(kernel.Engine.MusicOrganizer, MOP.MoTabHolder.MusicOrganizerManaged);
            Assert.NotNull(kernel.ShareServer);
            // The first login runs apart from StartUp's return, so the test waits up to 60 s for
            // it.
            Assert.True(kernel.FirstLoginDone.Wait(60000));
        }
    }
}
