using System;
using BelsaTra.Utils;
using Dialog_API;
using EngineStandIn;
using IxroVex.TormeraEvents;
using IxroVex.TormeraSync;
using ManagedConfig;
using ManagedInterfaces;

namespace IxroVex.Start
{
    /// <summary>
    /// The program's kernel: runs TormeraKernelBase's start-up and exit on the engine stand-in.
    /// </summary>
    public class StartKernel : TormeraKernelBase, IRSManagedLicenseManagerListener
    {
        public StartKernel(TormeraViewType view = TormeraViewType.TormeraViewType_TormeraOne)
        {
            m_ticksAtStartup = Environment.TickCount;
            Engine = new StandInEngine(this, view);
            tormeraInterfaces = Engine;
            productNameFromRSModule = view.ToString();
        }

        public StandInEngine Engine { get; private set; }
        public TormeraSettings Settings { get; private set; }
        public TormeraLogin Login { get; private set; }
        public PlaylistsSynchronizer PlaylistsSynchronizer { get; } = new PlaylistsSynchronizer();
        public TormeraTabViews StartingTab { get; private set; }

        /// <summary>
        /// Everything before the main window: config, edition, login, components, business logic.
        /// Returns false when a component could not start.
        /// </summary>
        public bool StartUp(IDialogLauncher dialogLauncher, ITormeraSyncUiService syncUiService)
        {
            CommonConfig.Instance.RegisterConfigValues();
            ILicenseManager licenseManager = Engine.getLicenseManager();
            new StartView(licenseManager.getActiveTormeraView());
            TormeraView.Instance.initializeTabSelectionModel(licenseManager);
            checkCurrentSkinAndResetToDefaultIfNecessary(false);

            Login = new TormeraLogin(RSConfigWrapper.Instance.getCommonConfig());
            Engine.Login = Login;
            TormeraEventsFacade.InitInstance(false);

            initializeComponentsAndInterfaces(dialogLauncher);
            if (!initAllBusinessLogics(syncUiService))
            {
                return false;
            }
            startAllOperations();
            StartingTab = getStartingTab();
            return true;
        }

        /// <summary>
        /// The main window; the kernel needs it for the skin, tabs and exit.
        /// </summary>
        public void SetMainWindow(MainWndBase window)
        {
            tormeraWpfWindow = window;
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
            return !AllActionsActivityStatesHandler.Instance.IsAnyActionRunning
                || (tormeraWpfWindow is MainWindow window && window.confirmExitWhileActionsRun());
        }

        protected override void setTormeraStateForCrashHandlerOnShutdown()
        {
            TormeraStatus.Instance.ShutDownInProgress = true;
        }

        public override bool checkExportAndTempFolders()
        {
            return System.IO.Directory.Exists(RSConfigWrapper.Instance.getCommonConfig().getCommonAppDataPath());
        }

        public override void AfterGuiIsDisplayed()
        {
            tormeraWpfWindow.afterGuiIsDisplayed();
            tormeraWpfWindow.switchTab(StartingTab, false, true, false);
            licenseAndStatistics_OnAppStart();
            showLoginDialog_OnAppStart();
        }

        protected override void AfterGuiWasClosed()
        {
            uninitializeComponents();
            ixroVexList.UninitializeComponents();
            UserDataEvents.StopSession();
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
            StopAllComponents(false);
        }

        protected override void StopAllComponents(bool isWeakStopAll)
        {
            ixroVexList.NotifyComponents(isWeakStopAll ? ETormeraNotifications.WEAK_STOP_ALL : ETormeraNotifications.STOP_ALL);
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
            // ixroVexList.AddComponent(...) for each area's ITormeraComponent goes here.
            Settings = new TormeraSettings();
            Settings.languageSetterAction = moduleId => { };
            initializeIxroVex(dialogAPILauncher, Settings, new ManagedInterfaces.InterfacesCollector());
        }

        protected override void initializeDialogAPI(IDialogLauncher launcher)
        {
            DialogAPI.Instance.InitializeDialogAPI(Engine.getLicenseManager(), screenResolution(), TormeraInfo.Instance.GetUUID(), launcher);
        }

        private static string screenResolution()
        {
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
        /// Business logic that is not a component: sync, playlists, usage events, then the
        /// components' own business logic. Area business logic (e.g. RTBusinessLogic) goes here.
        /// </summary>
        protected override bool InitBusinessLogicInDlls(ITormeraSyncUiService tormeraSyncUiService)
        {
            TormeraSync.TormeraSync.Instance().Initialize(Login, RSConfigWrapper.Instance.getCommonConfig().getCommonAppDataPath(), TormeraInfo.Instance.GetUUID());
            PlaylistsSynchronizer.Initialize(tormeraSyncUiService);
            ILicenseManager licenseManager = Engine.getLicenseManager();
            UserDataEvents.StartSession(null, getOwnAppVersionString(), TormeraInfo.Instance.GetUUID(), licenseManager.IsDemoLicense() ? 0 : 1,
                                        (int)licenseManager.getActiveTormeraView(), CommonConfig.Instance.CountryCodeFromServer);
            return ixroVexList.initializeBusinessLogic(Engine, isStartedHiddenByICE);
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
            const int WM_POWERBROADCAST = 0x0218;
            if (msg == WM_POWERBROADCAST)
            {
                processPowerBroadcast(wParam.ToInt32());
            }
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
            return !AllActionsActivityStatesHandler.Instance.IsAnyActionRunning;
        }

        public void onActiveViewChanged(TormeraViewType newView, bool bAllowRestart)
        {
            if (bAllowRestart)
            {
                restartTormera();
            }
        }

        public void OnLicenseWasChanged(EnumActionAfterLicenseOk action, TormeraViewType newView, string productName, string productKey)
        {
            TormeraView.Instance.updateLicenseDependentFlagsInTormeraView(Engine.getLicenseManager());
            tormeraWpfWindow?.updateGuiOnLicenseChanged();
        }
    }
}
