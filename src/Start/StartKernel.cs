/*
 * The start-up kernel fills TormeraKernelBase's hooks using a StandInEngine created in the
 * constructor. StartUp registers config, scans the music folder, sets up views, events, login,
 * sync and the statistics session, then creates components and business logic, and returns false
 * if the logic fails to start. SetMainWindow reads RadioLogic, which InitBusinessLogicInDlls
 * assigns, so it works only after that has run. On exit, StopAllComponents and
 * StopComponentsBeforeClosing stop the components, radio and capture, and AfterGuiWasClosed
 * releases servers, sessions and caches. The license-listener methods push license and view
 * changes to the view, radio, capture and window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelsaTra.Utils;
using Dashboard;
using Dialog_API;
using EngineStandIn;
using IxroVex.AutoRipContext;
using IxroVex.Favorites;
using IxroVex.TormeraEvents;
using IxroVex.TormeraSync;
using IxroVex.Utils;
using ManagedConfig;
using ManagedInterfaces;

namespace IxroVex.Start
{
    /// <summary>
    /// The program's kernel: runs TormeraKernelBase's start-up and exit on the engine stand-in.
    /// </summary>
    public class StartKernel : TormeraKernelBase, IRSManagedLicenseManagerListener
    {
        /// <summary>
        /// The view defaults to TormeraOne, and its enum name becomes the product name.
        /// </summary>
        public StartKernel(TormeraViewType view = TormeraViewType.TormeraViewType_TormeraOne)
        {
            // reportStartupTime subtracts this value. With unchecked int arithmetic the difference
            // stays right even across TickCount's wrap.
            m_ticksAtStartup = Environment.TickCount;
            Engine = new StandInEngine(this, view);
            // The engine also serves as the base class's interface collection.
            tormeraInterfaces = Engine;
            productNameFromRSModule = view.ToString();
        }

        public StandInEngine Engine { get; private set; }
        public TormeraSettings Settings { get; private set; }
        public TormeraLogin Login { get; private set; }
        public PlaylistsSynchronizer PlaylistsSynchronizer { get; } = new PlaylistsSynchronizer();
        public TormeraTabViews StartingTab { get; private set; }
        public AnywhereHTTPServer ShareServer { get; private set; }
        /// <summary>
        /// Null until InitBusinessLogicInDlls runs; CaptureModel below is the same.
        /// </summary>
        public RTBusinessLogic RadioLogic { get; private set; }
        public Capture.CaptureDataModel CaptureModel { get; private set; }
        public DashboardTormeraComponent DashboardComponent { get; } = new DashboardTormeraComponent();
        public Podcast.PodcastTormeraComponent PodcastComponent { get; } = new Podcast.PodcastTormeraComponent();
        public TVPrograms.TVProgramsTormeraComponent TVComponent { get; } = new TVPrograms.TVProgramsTormeraComponent();
        /// <summary>
        /// Created in initializeComponentsAndInterfaces, because it needs the engine's search
        /// plugins.
        /// </summary>
        public Wishlist.WishesAndSearchTormeraComponent WishesAndSearchComponent { get; private set; }
        public GlobalPlayer.PlayList DashboardPlaylist { get; } = new GlobalPlayer.PlayList();

        /// <summary>
        /// Everything before the main window: config, edition, login, components, business logic.
        /// Returns false when a component could not start.
        /// </summary>
        public bool StartUp(IDialogLauncher dialogLauncher, ITormeraSyncUiService syncUiService)
        {
            // Config values are registered before anything in start-up reads them.
            CommonConfig.Instance.RegisterConfigValues();
            ActionIDsConfig.Instance.RegisterConfigValues();
            // A restart has happened once this start runs.
            CommonConfig.Instance.IsRestartInProgress = false;
            // The music organizer scans the user's My Music folder before the static holders take
            // its managed interface.
            Engine.MusicOrganizer.Scan(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
            MOP.MoTabHolder.MusicOrganizerManaged = Engine.getMusicOrganizerManaged();
            MOP.MoTabHolder.MoTabBusinessLogic = new MOP.MoTabBusinessLogic(Engine.getMusicOrganizerManaged());
            TormeraInfo.Instance.AppVersion = getOwnAppVersionString();
            ILicenseManager licenseManager = Engine.getLicenseManager();
            new StartView(licenseManager.getActiveTormeraView());
            TormeraView.Instance.initializeTabSelectionModel(licenseManager);
            checkCurrentSkinAndResetToDefaultIfNecessary(false);

            // Server order: events, login, sync, playlists, usage events; the first login runs in initializeIxroVex.
            TormeraEventsFacade.InitInstance(false);
            // Listens for session changes, so it is ready before the first login announces one.
            FavoritesBusinessLogic.Instance.Initialize();
            // The anonymous account is named after the program's uuid.
            if (string.IsNullOrEmpty(CommonConfig.Instance.AnonymousLoginUsername))
            {
                CommonConfig.Instance.AnonymousLoginUsername = TormeraInfo.Instance.GetUUID();
            }
            Login = new StartLogin(RSConfigWrapper.Instance.getCommonConfig());
            Engine.Login = Login;
            Feedback.InitInstance(Engine);
            TormeraSync.TormeraSync.Instance().Initialize(Login, RSConfigWrapper.Instance.getCommonConfig().getCommonAppDataPath(), TormeraInfo.Instance.GetUUID());
            PlaylistsSynchronizer.Initialize(syncUiService);
            // The highest registration type among licensed products, or Demo when there are none.
            // For example, products of types 2 and 5 give 5.
            int maxRegistrationType = licenseManager.getLicensedProducts().Select(p => (int)p.Item2).DefaultIfEmpty((int)TormeraRegistrationType.Demo).Max();
            UserDataEvents.StartSession(Engine.Config.DataEventsServer, TormeraInfo.Instance.AppVersion, TormeraInfo.Instance.GetUUID(), maxRegistrationType,
                                        (int)licenseManager.getActiveTormeraView(), CommonConfig.Instance.CountryCodeFromServer);
            // The cleanup follows the load whether or not the load faulted, because ContinueWith
            // runs on any completion.
            ImageCache.Instance.LoadAsync().ContinueWith(t => ImageCache.Instance.CleanupAsync());
            GlobalPlayer.PlayList.LivePlayerInstance = Engine.LivePlayer;
            GlobalPlayer.GlobalPlayerControlsDataModel.Instance.startUpdateTimer();
            EqualizerDataModel.Instance.EqualizerBusinessLogic = Engine.Equalizer;

            initializeComponentsAndInterfaces(dialogLauncher);
            // On failure, start-up stops here: no operations start, no share server is created and
            // StartingTab stays unset.
            if (!initAllBusinessLogics(syncUiService))
            {
                return false;
            }
            startAllOperations();
            ixroVexList.startUp();
            // The share server exists only when Anywhere is allowed, so later code treats
            // ShareServer as possibly null.
            if (TormeraInfo.Instance.IsAnywhereAllowed)
            {
                // The port that the server's comment reserves for it.
                ShareServer = new AnywhereHTTPServer(new List<string> { "44336" }, Engine.Shares);
                ShareServer.GetLocalHTTPServer();
                ShareServer.Start();
            }
            StartingTab = getStartingTab();
            return true;
        }

        /// <summary>
        /// The main window; the kernel needs it for the skin, tabs and exit.
        /// </summary>
        public void SetMainWindow(MainWndBase window)
        {
            // The window is kept in the base class's field, which later hooks and
            // OnLicenseWasChanged use.
            tormeraWpfWindow = window;
            // The radio's model and logic are registered with the window; this throws if
            // RadioLogic has not been created.
            window.AddDataModel(RadioLogic.DataModel);
            window.AddBusinessLogic(RadioLogic);
        }

        public override bool ICE_AllowsTormeraStart()
        {
            return true;
        }

        public override bool IsTormeraNotifierRunning()
        {
            return Engine.IsNotifierRunning;
        }

        /// <summary>
        /// Asked last in the exit veto chain: running recordings end only when the user agrees.
        /// </summary>
        protected override bool CanExitApp()
        {
            // With no action running, exit is allowed without asking. Otherwise it is allowed only
            // when the window is a MainWindow and the user confirms; any other window vetoes.
            return !AllActionsActivityStatesHandler.Instance.IsAnyActionRunning
                || (tormeraWpfWindow is MainWindow window && window.confirmExitWhileActionsRun());
        }

        /// <summary>
        /// The log is what a crash report carries: a failure after this line happened during the exit.
        /// ShutDownInProgress stays for a Windows session end, which skips the exit dialogs.
        /// </summary>
        protected override void setTormeraStateForCrashHandlerOnShutdown()
        {
            Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "Exit Tormera - 0. Shutdown begins");   //don't localize
        }

        public override bool checkExportAndTempFolders()
        {
            // Only the common app-data folder is checked for existence.
            return System.IO.Directory.Exists(RSConfigWrapper.Instance.getCommonConfig().getCommonAppDataPath());
        }

        public override void AfterGuiIsDisplayed()
        {
            // The window is told first, then it switches to the starting tab, then the license and
            // statistics run, and the login dialog comes last.
            tormeraWpfWindow.afterGuiIsDisplayed();
            tormeraWpfWindow.switchTab(StartingTab, false, true, false);
            licenseAndStatistics_OnAppStart();
            showLoginDialog_OnAppStart();
        }

        protected override void AfterGuiWasClosed()
        {
            // Components shut down first, then the share server if one was started, the statistics
            // session and the image cache; onKernelDestroyed comes last.
            uninitializeComponents();
            ixroVexList.UninitializeComponents();
            ShareServer?.Stop();
            UserDataEvents.StopSession();
            ImageCache.Instance.Save();
            onKernelDestroyed();
        }

        protected override void sendUsageStatistics()
        {
            // The reports are written to the statistics file as they are made; nothing is left to send.
        }

        protected override void shutdownPelmerel()
        {
        }

        protected override void StopComponentsBeforeClosing()
        {
            // The full stop (not weak) comes before the radio's exit and the capture cleanup.
            // StopOperations pairs with StartOperations in InitBusinessLogicInDlls.
            StopAllComponents(false);
            RadioLogic.OnExit();
            CaptureModel.VideoDataModel.StopOperations();
            CaptureModel.VideoDataModel.Cleanup();
            CaptureModel.AudioDataModel.Cleanup();
        }

        protected override void StopAllComponents(bool isWeakStopAll)
        {
            // The weak form is passed on as WEAK_STOP_ALL; otherwise STOP_ALL is sent.
            ixroVexList.NotifyComponents(isWeakStopAll ? ETormeraNotifications.WEAK_STOP_ALL : ETormeraNotifications.STOP_ALL);
            // The radio and capture are no components; their stop has no weak form.
            RadioLogic.StopAll();
            CaptureModel.VideoDataModel.StopAll();
            CaptureModel.AudioDataModel.StopAll();
        }

        public override void initKernel_OnMainWndLoaded()
        {
            MainWndCommands.Instance.Initialize(tormeraWpfWindow, this, Engine.getLicenseManager(), tormeraWpfWindow as ITormeraTrayIcon);
        }

        /// <summary>
        /// The single place where the areas' components are created and added.
        /// </summary>
        public override void initializeComponentsAndInterfaces(IDialogLauncher dialogAPILauncher)
        {
            // The dashboard, podcast and TV components already exist as properties; only the wish
            // and search component is created here.
            ixroVexList.AddComponent(DashboardComponent);
            ixroVexList.AddComponent(PodcastComponent);
            ixroVexList.AddComponent(TVComponent);
            WishesAndSearchComponent = new Wishlist.WishesAndSearchTormeraComponent(Engine.SearchPlugins, Engine.SearchResults, Engine.WishlistComponent);
            ixroVexList.AddComponent(WishesAndSearchComponent);
            Settings = new TormeraSettings();
            // The language setter does nothing.
            Settings.languageSetterAction = moduleId => { };
            initializeIxroVex(dialogAPILauncher, Settings, new ManagedInterfaces.InterfacesCollector());
        }

        protected override void initializeDialogAPI(IDialogLauncher launcher)
        {
            // The screen size string is empty when it cannot be read.
            DialogAPI.Instance.InitializeDialogAPI(Engine.getLicenseManager(), screenResolution(), TormeraInfo.Instance.GetUUID(), launcher);
        }

        private static string screenResolution()
        {
            // Any exception yields an empty string rather than failing start-up.
            try
            {
                return primaryScreenSize();
            }
            catch (Exception)
            {
                // No WPF at run time (tests under Mono).
                return "";
            }
        }

        private static string primaryScreenSize()
        {
            // Width and height joined by "x", for example "1920x1080".
            return string.Format("{0}x{1}", System.Windows.SystemParameters.PrimaryScreenWidth, System.Windows.SystemParameters.PrimaryScreenHeight);
        }

        public override bool initSkin()
        {
            return checkCurrentSkinAndResetToDefaultIfNecessary(false);
        }

        protected override void showAppStartDialog_FromDialogAPI()
        {
            DialogAPI.Instance.ShowAdditionalDialog();
        }

        /// <summary>
        /// Business logic that is not a component (capture, radio), then the components' own,
        /// then the dashboard's links to the other areas.
        /// </summary>
        protected override bool InitBusinessLogicInDlls(ITormeraSyncUiService tormeraSyncUiService)
        {
            // Capture is created first because the TV player below needs its video model.
            CaptureModel = new Capture.CaptureDataModel(Engine.getCaptureCoreManaged(), Engine.Config, Engine.getLicenseManager(), Engine.getFeaturesValidator());
            CaptureModel.VideoDataModel.StartOperations();
            TVProgramsPlayer.Instance.setCaptureVideoDataModel(CaptureModel.VideoDataModel);
            TVProgramsPlayer.Instance.browserPlayer = Engine.TVBrowserPlayer;

            // The radio's logic is connected to the engine's rip manager, radio and job manager
            // before its recording jobs are loaded.
            RadioLogic = new RTBusinessLogic(Engine);
            RadioLogic.SetRipManagerWrapper(Engine.RipManager);
            RadioLogic.ManagedRadioBussinessLogic = Engine.Radio;
            RadioLogic.JobLimitBusinessLogic.SetJobManagerWrapper(Engine.JobManager);
            ((RTDataModel)RadioLogic.DataModel).JobLimitDataModel.LoadResources(Engine.Radio);
            Engine.Radio.Connect(RadioLogic);
            // forceStop true reports that everything was stopped; false reports that the stop
            // waits for the current tracks.
            RadioLogic.showSoftStopFinnishMessageEvent += forceStop => showMessage(forceStop ? "All mass recordings were stopped." : "The mass recordings stop after their current tracks.");
            RadioLogic.showRecordingJobFailedMessageEvent += showMessage;
            // The handler returns true only when the user answers Yes.
            RadioLogic.SetHandlerForShowingInfoThatTimersAreRunning(() => askYesNo("Scheduled recordings will not run while the program is closed. Exit anyway?"));
            RadioLogic.LoadRecordingJobs(string.Empty);

            // Component logic starts after capture and radio. A failure returns false before the
            // dashboard is wired.
            if (!ixroVexList.initializeBusinessLogic(Engine, isStartedHiddenByICE))
            {
                return false;
            }
            // The dashboard gets links to radio, podcasts, TV, capture and its playlist before
            // firstRefresh, so the first refresh sees all of them.
            DashboardBusinessLogic dashboard = DashboardComponent.getBusinessLogic();
            dashboard.setRadioBusinessLogic(RadioLogic);
            dashboard.setPodcastBusinessLogic(PodcastComponent.getBusinessLogic());
            dashboard.setTVProgramsBusinessLogic(TVComponent.getBusinessLogic());
            dashboard.setCaptureInterface(CaptureModel);
            dashboard.setPlaylist(DashboardPlaylist);
            dashboard.firstRefresh();
            return true;
        }

        private void showMessage(string message)
        {
            // The box is queued on the UI dispatcher, so the events that use it can be raised off
            // the UI thread.
            UIDispatcher.BeginInvoke(() => MessageBox.Show(message, TormeraInfo.Instance.AppName4GUI));
        }

        private bool askYesNo(string question)
        {
            // Blocks until the user answers; only Yes returns true.
            return MessageBox.Show(question, TormeraInfo.Instance.AppName4GUI, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        protected override void reportStartupTime()
        {
            UsageStatistics.ReportAggregateValue("StartupTime", Environment.TickCount - m_ticksAtStartup);   //don't localize
        }

        protected override void registerLicenseManagerListener()
        {
            Engine.LicenseManager.Listener = this;
        }

        protected override void setMaxDownloadsLimitInGlobalDownloader()
        {
        }

        protected override void showLicenseDialogOnAppStart()
        {
            Engine.getFeaturesValidator().isFeatureAllowed(EnumTormeraFeatures.startupBuynow, true);
        }

        protected override void showLicenseDialogOnAppEnd()
        {
            Engine.getFeaturesValidator().isFeatureAllowed(EnumTormeraFeatures.exitBuynow, true);
        }

        public override IntPtr HwndSourceHookHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The standard Windows power-broadcast message; wParam carries the power event code.
            const int WM_POWERBROADCAST = 0x0218;
            if (msg == WM_POWERBROADCAST)
            {
                processPowerBroadcast(wParam.ToInt32());
            }
            // Returning zero with handled left untouched lets other hooks still see the message.
            return IntPtr.Zero;
        }

        protected override void OnSystemResumingAfterSuspension(bool showResumeSuspendMsg)
        {
            if (showResumeSuspendMsg)
            {
                Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "Activities were stopped by the system suspension");   //don't localize
            }
        }

        public override bool IsAllowingDisturbingCO()
        {
            // Disturbing actions are refused while any action runs.
            return !AllActionsActivityStatesHandler.Instance.IsAnyActionRunning;
        }

        public void onActiveViewChanged(TormeraViewType newView, bool bAllowRestart)
        {
            // A view change restarts the program only when a restart is allowed; otherwise nothing
            // happens here.
            if (bAllowRestart)
            {
                restartTormera();
            }
        }

        public void OnLicenseWasChanged(EnumActionAfterLicenseOk action, TormeraViewType newView, string productName, string productKey)
        {
            // The view's flags update first, then radio and capture. The window updates only if
            // SetMainWindow has set it.
            TormeraView.Instance.updateLicenseDependentFlagsInTormeraView(Engine.getLicenseManager());
            RadioLogic.OnLicenseChanged();
            CaptureModel.VideoDataModel.OnLicenseChanged();
            tormeraWpfWindow?.updateGuiOnLicenseChanged();
        }
    }
}
