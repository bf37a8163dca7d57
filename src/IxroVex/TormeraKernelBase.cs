using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using Dialog_API;
using ManagedConfig;
using ManagedInterfaces;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Windows.Threading;
using IxroVex.TormeraSessions;
using IxroVex.TormeraServerAPI;

namespace IxroVex
{
    /// <summary>
    /// This class serves as the base class that can be used to manage and control a single instance of a Kernel, that, in turn, runs 
    /// Tormera
    /// 
    /// Typically it should suffice to derive from this class and implement the abstract methods on your own. 
    ///
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Should not be refactored because it is a base class")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "This is fine because its a base class")]
    public abstract class TormeraKernelBase : ITormeraKernel
    {
        /// <summary>
        /// Static list shared by every kernel instance, so delegates added here stay registered for
        /// the life of the process. They are consulted in insertion order by canExitTormera, and
        /// the same delegate added twice is asked twice.
        /// </summary>
        private static List<CanExitTormeraDelegate> actionsThatCouldPreventTormeraExit = new List<CanExitTormeraDelegate>();


        #region Constructors
        /// <summary>
        /// Constructs a kernel object
        /// </summary>
        protected TormeraKernelBase()
        {
        }

        #endregion

        #region TormeraKernel methods


        /// <summary>
        /// Called if a device becomes unavailable
        /// </summary>
        public override void onDeviceBecameUnavailable(String deviceName)
        {
            // The device name is stored before the flag is raised, so anything reacting to
            // CannotRecordAnything can already read which device went missing.
            MainWndStatus.Instance.UnavailableDeviceName = deviceName;
            MainWndStatus.Instance.CannotRecordAnything = true;
            // Components are stopped only when the stop-all action is currently enabled. The false
            // argument requests a full stop, unlike the weak stop used on suspend.
            if (AllActionsActivityStatesHandler.Instance.IsStopAllEnabled)
            {
                StopAllComponents(false);
            }
        }

        /// <summary>
        /// Returns the current version of the application
        /// </summary>
        public override string getOwnAppVersionString() //type matches base class
        {
            return (Assembly.GetEntryAssembly().GetName().Version.ToString());
        }


        /// <summary>
        /// Picks the tab shown at startup and reports it to usage statistics. The stored config
        /// value is used only when it is positive, a defined TormeraTabViews member and valid for
        /// the current view; otherwise the default starting tab is kept.
        /// </summary>
        public static TormeraTabViews getStartingTab()
        {
            TormeraTabViews startingTab = MainWndStatus.Instance.DefaultStartingTab;
            // Stays empty when the stored tab is rejected, so the report then carries an empty
            // value unless the dashboard rule below replaces it.
            string reportString = "";

            int storedTabViewValue = CommonConfig.Instance.AppGuiTabView;
            // Zero or negative values are treated as "no stored preference" and fall through to
            // the default without logging.
            if (storedTabViewValue > 0)
            {
                if (Enum.IsDefined(typeof(TormeraTabViews), storedTabViewValue) == true)
                {
                    TormeraTabViews storedTabView = (TormeraTabViews)storedTabViewValue;
                    if (MainWndStatus.Instance.isValidTabViewSelection(storedTabView) == true)
                    {
                        startingTab = storedTabView;
                        reportString = getTabSelectionNameForStatistics(storedTabView);
                    }
                    else
                    {
                        Logger.Instance().WriteLog(LogLevels.NORMALWITHTIME, string.Format("Starting tab {0} is not present in current view", storedTabView.ToString()));   //don't localize
                    }
                }
                else
                {
                    Logger.Instance().WriteLog(LogLevels.NORMALWITHTIME, string.Format("Invalid registry setting '{0}' for current tab selection", storedTabViewValue));   //don't localize
                }
            }

            // This applies whether the dashboard came from config or from the default, so a
            // dashboard start is always reported as "EMPTY" rather than "Dashboard".
            if (TormeraTabViews.TormeraDashboard == startingTab)
            {
                Logger.Instance().WriteLog(LogLevels.NORMALWITHTIME, "Will show the start view (dashboard).");
                reportString = "EMPTY";
            }

            // remove "TAB" from tab name to avoid duplicate reporting with TabSwitch...
            if (reportString.StartsWith("Tab"))		//don't localize
            {
                // Strips the leading "Tab", e.g. "TabAutoRip" becomes "AutoRip". Names without the
                // prefix, such as "MO-TabMusic" or "DVDRip", are reported unchanged.
                reportString = reportString.Substring(3, (reportString.Length - 3));
            }

            // Reported even when reportString is empty, so a rejected stored tab still produces a
            // TabStarting entry.
            UsageStatistics.Report("TabStarting", reportString);	//don't localize
            return startingTab;
        }

        /// <summary>
        /// Consults TormeraConcept for the current skin and reloads if necessary
        /// </summary>
		public override void reloadSkin()
		{
			// to not repeatedly load the same skin we first check whether the wished skin is different from the current one
			if (initSkin())
			{                
				// Environment.TickCount wraps around after about 24.9 days of uptime. Differences
				// between two readings are still correct because the subtraction wraps the same
				// way.
				int start = Environment.TickCount;
                // Loads the MOP skin first, because the WPF skin below relies on resources that
                // this step updates.
                MOP.MoTabHolder.MusicOrganizerManaged.LoadSkin();
				int timeBasicControls = Environment.TickCount - start;
				start = Environment.TickCount;
			    // reload the window's resourced just AFTER it was changed coz most 
			    // resources are used by the frame, which gets updated in this call.
			    tormeraWpfWindow.LoadWpfSkin();
				// The first figure is the MOP load time and the second is the WPF window skin
				// time, measured from the restarted start value.
				Logger.Instance().WriteLog(LogLevels.MORE_INFO, string.Format("[SkinTiming] reloadSkin took {0} milliseconds (basic MOP components: {1} milliseconds).",
                                                                timeBasicControls, Environment.TickCount - start));
			}
		}

        /// <summary>
        /// Returns a name for a usage statistics report for navigating to a specific tab selection
        /// </summary>
        /// <param name="selection"></param>
        /// <returns></returns>
        private static string getTabSelectionNameForStatistics(TormeraTabViews selection)
        {
            // These strings are statistics keys, not UI text. Renaming one breaks the continuity
            // of the collected reports, and only the "Tab"-prefixed names are shortened by the
            // callers.
            switch (selection)
            {
                case TormeraTabViews.TormeraDashboard:      return ("TabDashboard");
                case TormeraTabViews.TormeraAutoRipView:    return ("TabAutoRip");
				case TormeraTabViews.TormeraMusicSearch:	return ("TabMusicSearch");
			    case TormeraTabViews.TormeraMusicFinder:    return ("TabMusicFinder");
			    case TormeraTabViews.TormeraMusicView:      return ("MO-TabMusic");
			    case TormeraTabViews.TormeraPodcastView:    return ("TabPodcasts");
				case TormeraTabViews.TormeraMovieView:	    return ("MO-TabMoviesAndEntertainment");
				case TormeraTabViews.TormeraPhotoView:	    return ("MO-TabFiles");
				case TormeraTabViews.TormeraCaptureAudio:   return ("TabCaptureAudio");
                case TormeraTabViews.TormeraCaptureVideo:   return ("TabCaptureVideo");
                case TormeraTabViews.TormeraConvertFiles:   return ("TabConvertFiles");
				case TormeraTabViews.TormeraDVDRipView:	    return ("DVDRip");
				case TormeraTabViews.TormeraPlaylistView:   return ("Playlist");
				case TormeraTabViews.TormeraTVView:		    return ("Fernsehen");
				case TormeraTabViews.TormeraPowedBy:        return ("TormeraApps");
                // Any tab without its own case is reported as "INVALID_TAB" instead of throwing.
                default:                                    return ("INVALID_TAB");
            }
        }

        /// <summary>
        /// Reports start in tab to server
        /// </summary>
        /// <param name="tabView"></param>
        private void reportUsageStatistics_StartingTab(TormeraTabViews tabView)
        {
            // Duplicates the prefix stripping in getStartingTab so that both paths report the same
            // TabStarting value for the same tab.
            string reportString = getTabSelectionNameForStatistics(tabView);

            // remove "TAB" from tab name to avoid double reporting with TabSwitch...
            if (reportString.StartsWith("Tab"))		//don't localize
            {
                 reportString = reportString.Substring(3, (reportString.Length - 3));
            }

            UsageStatistics.Report("TabStarting", reportString);	//don't localize
        }

        /// <summary>
        /// Reports usage statistics when tab has been switched
        /// </summary>
        /// <param name="tabView"></param>
        public void reportUsageStatistics_TabSwitched(TormeraTabViews tabView)
        {
            // For the prefixed names, the short form feeds both a "TS<name> " entry in the
            // GenericClicks log and the TabSwitch counter. Unprefixed names only increment the
            // counter, under their full name.
            string reportString = getTabSelectionNameForStatistics(tabView);

            // remove "TAB" from tab name to avoid double reporting with TabStarting...
            if (reportString.StartsWith("Tab"))		//don't localize
            {
                reportString = reportString.Substring(3, (reportString.Length - 3));
                UsageStatistics.AppendReport("GenericClicks", string.Format("TS{0} ", reportString));		//don't localize
            }

            // For example, switching to the AutoRip tab increments "TabSwitchAutoRip" by 1, and
            // switching to the music view increments "TabSwitchMO-TabMusic".
            UsageStatistics.IncrementReport(string.Format("TabSwitch{0}", reportString), 1);	//don't localize
        }

        /// <summary>
        /// Listeners told when the notifier (the tray helper process) starts or stops.
        /// </summary>
        protected List<ITormeraNotifierListener> tormeraNotifierListeners = new List<ITormeraNotifierListener>();

        public void addTormeraNotifierListener(ITormeraNotifierListener listener)
        {
            tormeraNotifierListeners.Add(listener);
        }

        public abstract bool IsTormeraNotifierRunning();

        /// <summary>
        /// The stop-all command of the window and tray: a full stop of all components.
        /// </summary>
        public void onStopAllButtonClicked()
        {
            StopAllComponents(false);
        }

        public static void addActionThatCanPreventTormeraExit(CanExitTormeraDelegate deleg)
        {
            // There is no matching removal and no duplicate check, so every registered delegate is
            // asked on each exit attempt for the rest of the process.
            actionsThatCouldPreventTormeraExit.Add(deleg);
        }


        /// <summary>
        /// Tormera Gui has been unloaded
        /// </summary>
        public void afterGuiWasClosed()
        {
            // Config notifications are stopped before statistics are sent and the tab selection is
            // saved, so those writes are not echoed back through the notification thread.
            RSConfigWrapper.Instance.stopRSConfigNotificationsThread();
            // Statistics are sent only if startAllOperations ran, which avoids reporting a session
            // that never fully started.
            if (tormeraOperationsWereStarted == true)
            {
                sendUsageStatistics();
            }
            // Persists the current tab so that getStartingTab can restore it on the next launch.
            CommonConfig.Instance.AppGuiTabView = (int)MainWndStatus.Instance.CurrentTabSelection;

            AfterGuiWasClosed();
        }

        /// <summary>
        /// Calls the CanExit functions of the UI classes and gets their input on whether Tormera may close
        /// </summary>
        /// <returns></returns>
        public bool canExitTormera()
        {
            // Stops at the first delegate that refuses, so later delegates and CanExitApp are not
            // called in that case.
            foreach (CanExitTormeraDelegate deleg in actionsThatCouldPreventTormeraExit)
            {
                if (deleg() == false)
                {
                    return (false);
                }
            }
            return (CanExitApp());
        }

        public void exitTormera(bool askUserAboutRunningActivities)
        {
            // Guards against re-entry, for example when invokeCloseApplication and restartTormera
            // both queue an exit on the dispatcher.
            if (IsExitTormeraInProgress == true)
            {
                // we are already in the closing process so we are not going to start twice
                return;
            }
            // The flag is set before asking the user, so a second exit request that arrives while
            // a dialog is open returns early.
            IsExitTormeraInProgress = true;

            /*
             * First, check whether we are allowed to exit Tormera because some action, e.g. recording is in progress.
             */
            if (askUserAboutRunningActivities && canExitTormera() == false)
            {
                /*
                * when asking user about running activities and we are not allowed to exit tormera, don't close, abort this task
                * if restart is in progress, reset flag to false, task is done now
                */
                CommonConfig.Instance.IsRestartInProgress = false;
                // Clears the guard again when the user vetoes, so a later exit attempt can
                // proceed. The restart flag is also cleared so that a cancelled restart does not
                // affect that later exit.
                IsExitTormeraInProgress = false;
                return;
            }

            // Records the crash-handler state before any teardown, so a failure during shutdown
            // can be told apart from a normal crash.
            setTormeraStateForCrashHandlerOnShutdown();

            Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "Exit Tormera - 1. DialogAPI.Instance.TormeraIsClosing\n");//don't localize
            // DialogAPI is told whether this exit is part of a restart before any window or
            // component is stopped.
            DialogAPI.Instance.TormeraIsClosing(CommonConfig.Instance.IsRestartInProgress);
            // Without a main window nothing below runs, including component stop and license
            // dialogs, and IsExitTormeraInProgress stays set.
            if (tormeraWpfWindow != null)
            {
                Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "Exit Tormera - 2. Stop main window's tabs and close other windows"); //don't localize
                // Main window tabs are stopped before the components, so the UI no longer drives
                // operations that are about to be stopped.
                tormeraWpfWindow.stopBeforeClosing();

                // Component stop and exit license dialogs only happen if startAllOperations ran
                // earlier.
                if (tormeraOperationsWereStarted == true)
                {
                    Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "Exit Tormera - 3. Stop operations in all components");//don't localize
                    StopComponentsBeforeClosing();

                    // During a Windows logoff or shutdown no dialog is shown, so the exit is not
                    // held up.
                    if (TormeraStatus.Instance.ShutDownInProgress == true)
                    {
                        Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "Logoff or shutdown windows, no license dlg shown.");  //don't localize
                    }
                    else
                    {
                        // no license dlgs on AppStart/Exit, if we are in messaging tool test mode
                        if (!CommonConfig.Instance.IsInMessagingTestToolMode)
                        {
                            Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "Exit Tormera - 4. Show license dialogs");//don't localize
                            // At Windows startup the main window may not have been brought
                            // forward, so it is activated first to give the license dialogs an
                            // owner the user can see.
                            if (isWindowsStartup == true)
                            {
                                tormeraWpfWindow.activateMainWnd();
                            }

                            // A restart skips the exit license check but still shows the
                            // additional dialog below.
                            if (CommonConfig.Instance.IsRestartInProgress == true)
                            {
                                Logger.Instance().WriteLog(LogLevels.MORE_INFO, "ShowLicenseDialog will not call IsFeatureAllowed(RSLicense::AppExit) because a restart is in progress!");  //don't localize
                            }
                            else
                            {
                                showLicenseDialogOnAppEnd();
                            }
                            DialogAPI.Instance.ShowAdditionalDialog();
                        }
                    }
                }

                // Pelmerel shutdown runs whenever there is a main window, even if operations never
                // started.
                if (TormeraInfo.Instance.IsPelmerelTVRecorder == true)
                {
                    shutdownPelmerel();
                }

                Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "Exit Tormera - 5. Close main window\n");//don't localize
				// close all windows that are non modal and that are owned
				// by the MainWindow first
				GUIUtils.HideAllOpenedWindows(tormeraWpfWindow);
                // Closing the main window ends the GUI, after which afterGuiWasClosed is expected
                // to run.
                tormeraWpfWindow.Close();
            }
        }

        public void invokeCloseApplication()
        {
            // Queued rather than called directly so the exit runs on the UI thread. Passing false
            // skips the canExit delegates, so running activities cannot block this close.
            BelsaTra.Utils.UIDispatcher.Dispatcher.BeginInvoke(new Action(() => exitTormera(false)));
        }

        public override void restartTormera()
        {
            // The flag must be set before the queued exit runs, because exitTormera and DialogAPI
            // read it to suppress the exit license dialog.
            CommonConfig.Instance.IsRestartInProgress = true;
            // Unlike invokeCloseApplication, this asks the user about running activities. A veto
            // clears IsRestartInProgress again.
            BelsaTra.Utils.UIDispatcher.Dispatcher.BeginInvoke(new Action(() => exitTormera(true)));
        }

        /// <summary>
        /// Called if a device becomes available again
        /// </summary>
        public override void onDeviceBecameAvailable()
        {
            // Only the flag is cleared. UnavailableDeviceName keeps the last lost device.
            MainWndStatus.Instance.CannotRecordAnything = false;
        }

        /// <summary>
        /// contains common components cleanup code, and should be called by the Kernel derived object once it closes
        /// </summary>
        protected void onKernelDestroyed()
        {
            // Unsubscribes the session handler so the session singleton no longer holds a
            // reference to this kernel. This is skipped when no handler was ever assigned.
            if (tormeraNotifier_OnNewTormeraSession != null)
            {
                TormeraSession.Instance.TormeraSessionChanged -= tormeraNotifier_OnNewTormeraSession;
            }
        }

        /// <summary>
        /// abstract
        /// Decides whether Tormera may be started
        /// </summary>
        public abstract bool ICE_AllowsTormeraStart();

        /// <summary>
        /// Initializes different IxroVex
        /// Note: this method is intentionally not virtual, it defines order of component initialization
        /// </summary>
        protected void initializeIxroVex(IDialogLauncher dialogAPILauncher, TormeraSettings tormeraSettings, ManagedInterfaces.InterfacesCollector collector)
        {
            // use ixroVexList.initializeComponents in all derived classes
            // DlgAPI must be initialized in component list in derived classes!!!
            ixroVexList.initializeComponents(tormeraSettings);

            // Waits for the startup task only after components are initialized and before
            // interfaces are collected, so collected interfaces can depend on what that task set
            // up.
            if (startUdeTask != null)
            {
                using (new BelsaTra.BaseServices.DebugUtils.ScopedTraceNET("startUdeTask.Wait"))
                {
                    startUdeTask.Wait();
                }
            }
            ixroVexList.CollectInterfaces(collector);

            // Since View and Components are initialized, we can initialize Login and DialogAPI
            if (!exitAfterCommandLineProcessing)
            {
                // Login runs as a registered startup task rather than inline, so initialization
                // does not block on it.
                var task = BelsaTra.Utils.TaskUtil.Exec("dofirstLogin", () => dofirstLogin(dialogAPILauncher));
                BelsaTra.Utils.StartupTaskManager.Instance.Register(task);
                // Config listening starts only in a normal run. In a command-line-only run,
                // EndListeningToConfig is a no-op because of the isListening guard.
                StartListeningToConfig();
            }
        }

        /// <summary>
        /// The order matters: the server API needs the login object, firstLogin runs before
        /// DialogAPI is initialized, and ReportToServer needs an initialized DialogAPI. The
        /// parameter is typed object to fit the task delegate, and the cast throws if anything
        /// other than an IDialogLauncher is passed.
        /// </summary>
        public void dofirstLogin(object dialogAPILauncher)
        {
            TormeraServerBaseAPI.InitializeServerAPI(GetTormeraInterfaces().getTormeraLogin());
            GetTormeraInterfaces().getTormeraLogin().firstLogin();
            // check DlgAPI.initialize() to find which components need to be initialized before it
            using (new BelsaTra.BaseServices.DebugUtils.ScopedTraceNET("Init DialogAPI"))
            {
                initializeDialogAPI((IDialogLauncher)dialogAPILauncher);
            }
            // run thru Dialog Flow
            Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "ManagedKernel.checkForUpdates (i.e. DialogAPI.Instance.ReportToServer)");//don't localize
            DialogAPI.Instance.ReportToServer(ciReason.normalStartup);
        }
        
        /// <summary>
        /// abstract
        /// </summary>
        protected abstract bool CanExitApp();

        /// <summary>
        ///  abstract
        /// </summary>
        protected abstract void setTormeraStateForCrashHandlerOnShutdown();

        /// <summary>
        /// Checks wether the current skin (collected from Common Config) is supported in the corresponding view
        /// In the case that the skin is not acceptable or can not be parsed (or validated), we force our "black"
        /// skin to be used. (As black is the default but it might be worthwhile to have this be a special value)
        /// </summary>
        ///<returns> true if skin name modified</returns>
        protected bool checkCurrentSkinAndResetToDefaultIfNecessary(bool bForceDefaultSkin)
        {
            // When forcing the default, the config checks are skipped and the default skin is
            // always written back.
            bool bModified = bForceDefaultSkin;

            if(!bModified)
            {
                string skin = CommonConfig.Instance.CurrentSkinName;
                // Null, empty and whitespace-only names all count as empty.
                if (String.IsNullOrWhiteSpace(skin))
                {
                    Logger.Instance().WriteLog(LogLevels.MORE_INFO, "CheckCurrentSkinAndResetToDefaultIfNecessary: skin name was empty, will use the default values");
                    bModified = true;
                }
                else if (!TormeraView.Instance.isSkinAllowed(skin))
                {
                    Logger.Instance().WriteLog(LogLevels.MORE_INFO, string.Format("CheckCurrentSkinAndResetToDefaultIfNecessary: current frame '{0}' is not allowed in this view, will reset to default", skin));
                    bModified = true;
                }
            }
 
            // check against the current view, if the skin is valid for this view
            if (bModified)
            {
                // The default comes from the current view, so the result differs between product
                // views.
                string defaultSkin = TormeraView.Instance.getDefaultSkin();
                Logger.Instance().WriteLog(LogLevels.MORE_INFO, string.Format("CheckCurrentSkinAndResetToDefaultIfNecessary: set current skin to default (skin='{0}')", defaultSkin));
                CommonConfig.Instance.CurrentSkinName = defaultSkin;
            }

            return bModified;
        }

		/// <summary>
		/// checks the export and temp folders
		/// </summary>
		public abstract bool checkExportAndTempFolders();

        /// <summary>
        /// Initialize all business logic DLLs
        /// </summary>
        /// <param name="tormeraSyncUiService"></param>
        /// <returns></returns>
        public bool initAllBusinessLogics(ITormeraSyncUiService tormeraSyncUiService)
        {
            // The download limit is set before the business logic DLLs start, so they begin with a
            // defined limit.
            setMaxDownloadsLimitInGlobalDownloader();

            // If the DLLs fail to initialize, Airplay is never started.
            if (!InitBusinessLogicInDlls(tormeraSyncUiService))
            {
                return (false);
            }

            // Airplay should be started asynchro
            // if started after the kernel has been initialized, the startup won't hang
            AirplayBusinessLogic.Instance.StartAirplay();
            GlobalPlayer.GlobalPlayerControlsDataModel.Instance.addVolumeControlListener(AirplayBusinessLogic.Instance);
            return (true);
        }

        /// <summary>
        /// abstract method
        /// </summary>
        public abstract void AfterGuiIsDisplayed();

        /// <summary>
        /// abstract method
        /// </summary>
        protected abstract void AfterGuiWasClosed();

        /// <summary>
        /// abstract method
        /// </summary>
        protected abstract void sendUsageStatistics();

        /// <summary>
        /// abstract method
        /// </summary>
        protected abstract void shutdownPelmerel();

        /// <summary>
        /// abstract method
        /// </summary>
        protected abstract void StopComponentsBeforeClosing();

        /// <summary>
        /// abstract method
        /// </summary>
        protected abstract void StopAllComponents(bool isWeakStopAll);

        /// <summary>
        /// Used to execute some code on the UI thread after startup
        /// </summary>
        public abstract void initKernel_OnMainWndLoaded();

        /// <summary>
        /// Abstract method:
        /// need to Initialize all components in the component list
        /// and set component interfaces
        /// </summary>
        public abstract void initializeComponentsAndInterfaces(IDialogLauncher dialogAPILauncher);

        /// <summary>
        /// initializes different Dialog API objects
        /// </summary>
        protected abstract void initializeDialogAPI(IDialogLauncher launcher);

        /// <summary>
        /// Initializes the skin
		/// called after DlgAPI is initialized
		/// all skin related settings come ONLY from TormeraConcept
        /// </summary>
        public abstract bool initSkin();

        /// <summary>
        /// shows the app start dialog from the DialogAPI
        /// </summary>
        protected abstract void showAppStartDialog_FromDialogAPI();

        /// <summary>
        /// Initialize all business logic DLLs
        /// </summary>
        /// <param name="tormeraSyncUiService"></param>
        /// <returns></returns>
        protected abstract bool InitBusinessLogicInDlls(ITormeraSyncUiService tormeraSyncUiService);

        /// <summary>
        /// Set only by startAllOperations. Exit and GUI close use it to decide whether to stop
        /// components and send statistics.
        /// </summary>
        protected bool tormeraOperationsWereStarted = false;

        /// <summary>
        /// reports the startup time
        /// </summary>
        protected abstract void reportStartupTime();

        /// <summary>
        /// registers the license manager listener
        /// </summary>
        protected abstract void registerLicenseManagerListener();

        /// <summary>
        /// basic services need a default limit for the maximum downloads at the same time
        /// set it here
        /// </summary>
        protected abstract void setMaxDownloadsLimitInGlobalDownloader();

        /// <summary>
        /// Handler for window messages. Derived classes presumably route power broadcast messages
        /// on to processPowerBroadcast.
        /// </summary>
        public abstract IntPtr HwndSourceHookHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);

        /// will be called when the System resumes after suspension
        /// <param name="showResumeSuspendMsg">bool if suspension was interrupting user activity</param>
        abstract protected void OnSystemResumingAfterSuspension(bool showResumeSuspendMsg);

        /// <summary>
        /// abstract function to decide whether Tormera should show a dialog that might disturb the user
        /// e.g. non critical update, transaction campaign
        /// </summary>
        /// <returns></returns>
        public abstract bool IsAllowingDisturbingCO();
        #endregion

        #region Properties

        /// <summary>
        /// Set by derived classes. When true, the startup time is not reported and the login dialog
        /// is not shown.
        /// </summary>
        public bool isStartedHiddenByICE { get; protected set; } = false;

        /// <summary>
        /// When true, the login and start license dialogs are skipped, and on exit the main window
        /// is activated before the license dialogs.
        /// </summary>
        public bool isWindowsStartup { get; protected set; } = false;

        /// <summary>
        /// When true, login and config listening are not started in initializeIxroVex.
        /// </summary>
        public bool exitAfterCommandLineProcessing { get; protected set; } = false;

        /// <summary>
        /// Private set: only exitTormera changes it, and it is never cleared after a successful
        /// exit.
        /// </summary>
        public bool IsExitTormeraInProgress { get; private set; } = false;

        #endregion

        #region fields

        /// <summary>
        /// Null until a derived class creates the window. Several handlers below dereference it
        /// without a check.
        /// </summary>
        protected MainWndBase tormeraWpfWindow = null;

        /// <summary>
        /// Passed to the login dialog as the product name.
        /// </summary>
        protected string productNameFromRSModule = String.Empty;
        
        /// <summary>
        /// Owns the component list. Initialization, interface collection, notifications and
        /// thread-safe operations all go through it.
        /// </summary>
        protected IxroVexList ixroVexList = new IxroVexList();

        /// <summary>
        /// Optional. When it is set, initializeIxroVex blocks on it before collecting interfaces.
        /// </summary>
        protected System.Threading.Tasks.Task startUdeTask = null;

        // Control Variables
        //

        protected int m_ticksAtStartup = 0;

        /// <summary>
        /// Assigned by derived classes. onKernelDestroyed removes it from the session event.
        /// </summary>
        protected Action<bool> tormeraNotifier_OnNewTormeraSession = null;

        #endregion

        #region private methods

        /// <summary>
        /// called if Config keys have changed
        /// we handle tab visibility here
        /// This function is only called on the UI thread
        /// </summary>
        void ConfigKeysHaveChangeImpl(ConfigChangeEventArgs arg)
        {
            // Visibility changes are collected across all keys, so the tabs are rebuilt at most
            // once per notification.
            bool tabChanged = false;
            // A notification without new values is ignored.
            if (arg != null && arg.NewValues != null)
            {
                foreach (string key in arg.NewValues.Keys)
                {
                    if (VisibleTabsConfig.Instance.IsKeyMine(key))
                    {
                        tabChanged = true;
                    }
                    else if (key == "USER.PostProcessing_Settings.MaxDownloadLimit")
                    {
                        setMaxDownloadsLimitInGlobalDownloader();
                    }
                    else if (key == "USER.Common.ZoomFactor")
                    {
                        // The value is read from CommonConfig rather than from the event
                        // arguments.
                        tormeraWpfWindow.ZoomHasChangeInOptions(CommonConfig.Instance.ZoomFactor);
                    }
                }
            }

            if (tabChanged)
            {
                // Posted at Input priority instead of run inline, so the tab rebuild happens after
                // the current config handling has finished.
                BelsaTra.Utils.UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(onShowHideLeftPaneTabs));
            }
        }

        /// <summary>
        /// Holds the component list so that the worker thread can initialize each component off the
        /// UI thread.
        /// </summary>
        private class TormeraGlobalInitOrUpdateHelper
        {
            private List<IComponentThreadSafeOperations> tsoList;

            public TormeraGlobalInitOrUpdateHelper(List<IComponentThreadSafeOperations> tsoList)
            {
                // The list is stored by reference, so changes the caller makes before the worker
                // runs are visible to it.
                this.tsoList = tsoList;
            }

            /// <summary>
            /// The items run one after another on a single worker thread. An exception stops the
            /// remaining items, and BackgroundWorker puts it in RunWorkerCompleted, which nothing
            /// here handles.
            /// </summary>
            public void DoWorkOnThread(object sender, DoWorkEventArgs e)
            {
                // Items run in list order, so each one can rely on the earlier ones.
                foreach (IComponentThreadSafeOperations item in tsoList)
                    item.InitOrUpdateComponentDataOnMyThread();
            }
        }

        /// <summary>
        /// starts much operations/threads in components, that do not require UI
        /// </summary>
        /// <remarks>
        /// Can be called multiple times sequentially!
        /// </remarks>
        protected void startAllOperations()
        {
            // When the list is empty, no worker is created.
            List<IComponentThreadSafeOperations> compsSafeOperations = ixroVexList.getComponentThreadSafeOperations();
            int threadSafeCount = compsSafeOperations.Count;
            if (threadSafeCount > 0)
            {
                TormeraGlobalInitOrUpdateHelper helper = new TormeraGlobalInitOrUpdateHelper(compsSafeOperations);
                // No completion handler and no cancel call are attached, so this is
                // fire-and-forget. Each call starts a new worker.
                BackgroundWorker bgw = new BackgroundWorker();
                bgw.DoWork += new DoWorkEventHandler(helper.DoWorkOnThread);
                bgw.WorkerSupportsCancellation = true;
                bgw.RunWorkerAsync();
            }

            // the startup task in notified components
            ixroVexList.NotifyComponents(ETormeraNotifications.STARTUP);

            // Each call registers one more reconnect action, so repeated calls make
            // onInternetIsBack run several times per reconnect.
            InternetStatus.Instance.addInternetReconnectedAction(new Action(onInternetIsBack));
            tormeraOperationsWereStarted = true;
        }

        /// <summary>
        /// Checks for Ellemex trial ended and shows a corresponding dialog
        /// returns true if dialog was shown
        /// </summary>
        public bool checkEllemexRegistration_TrialEnded()
        {
            // Only the music recorder view checks the trial state. Other views always return
            // false.
            if (TormeraInfo.Instance.IsTormeraMusicRecorderView)
            {
                if (TormeraInfo.Instance.MusicRecorder_EllemexRegistration == EllemexRegistration.TrialEnded)
                {
                    DialogAPI.Instance.ShowBuyNowDialog(EnumTormeraFeatures.EllemexEngine);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// called if Internet connection was opened again
        /// </summary>
        void onInternetIsBack()
        {
            // Marshalled to the UI thread because the reconnect action may be raised from another
            // thread. DialogAPI is given a callback to show the start dialog.
            BelsaTra.Utils.UIDispatcher.BeginInvoke(() => DialogAPI.Instance.onInternetIsBack(new Action(showAppStartDialog_FromDialogAPI)));
        }

        public void uninitializeComponents()
        {
            // Settings are saved before config listening stops, which keeps change events for this
            // save out of the shutdown path.
            TormeraConcept.save();
            EndListeningToConfig();

            // shutdown Airplay
            AirplayBusinessLogic.Instance.StopAirplay();

            // Sessions are closed last, after Airplay has stopped.
            TormeraSession.Instance.CloseTormeraSessions();
        }

        /// <summary>
        /// showLoginDialog_OnAppStart
        /// </summary>
        protected void showLoginDialog_OnAppStart()
        {
            // check if Tormera is Started at Windows startup or from ICE in background
            // and show the UI only if it is not
            if (!isWindowsStartup && !isStartedHiddenByICE)
            {
                // show login dialog on app start
                if (CommonConfig.Instance.ShowLoginDialogOnAppStart == true)
                {
                    // shows only once per session
                    CommonConfig.Instance.ShowLoginDialogOnAppStart = false;
                    // Shown after the flag has been cleared, so even if the dialog fails it is not
                    // offered again in this session.
                    TormeraGUICallbacks.Action_ShowLoginDialogWithAboKey(GetTormeraInterfaces().getTormeraLogin(), 
                                                                         productNameFromRSModule, 
                                                                         GetTormeraInterfaces().getLicenseManager().CurrentLicenseKey);
                }
            }
        }

        /// <summary>
        /// reports the startup time and shows the license dialogs on app start
        /// </summary>
		protected void licenseAndStatistics_OnAppStart()
        {
            // Hidden starts from ICE are not counted in the startup time statistics.
            if (!isStartedHiddenByICE)
            {
                reportStartupTime();
            }

            // The license listener is registered even at Windows startup or in the messaging test
            // mode.
            registerLicenseManagerListener();

            // no license dlgs if restart is in progress
            // no license dlgs on AppStart/Exit, if we are in messaging tool test mode
            if (!isWindowsStartup && !CommonConfig.Instance.IsInMessagingTestToolMode)
            {
                // A restart skips only the license check. The additional dialog is still shown
                // below.
                if (CommonConfig.Instance.IsRestartInProgress == true)
                {
                    Logger.Instance().WriteLog(LogLevels.MORE_INFO, "ShowLicenseDialog will not call IsFeatureAllowed(RSLicense::AppStart) because a restart is in progress!");  //don't localize
                }
                else
                {
                    showLicenseDialogOnAppStart();
                }
                DialogAPI.Instance.ShowAdditionalDialog();
            }

            // reset the restart at the end!
            CommonConfig.Instance.IsRestartInProgress = false;
            // Startup is marked as over even when no dialog was shown.
            DialogAPI.Instance.SetStartupOver();
        }

        abstract protected void showLicenseDialogOnAppStart();

        abstract protected void showLicenseDialogOnAppEnd();

        #region RSConfig key changes

        /// <summary>
        /// We listen for changes on RSConfig changes in Tormera
        /// </summary>
        private bool isListening = false;

        private void StartListeningToConfig()
        {
            if (isListening == false)
            {
                // A new delegate built from the same method compares equal, so the removal below
                // detaches this handler.
                BelsaTra.BaseServicesNet.Config.Instance.Changed += new EventHandler(ConfigKeysHaveChange);
                isListening = true;
            }
        }

        private void EndListeningToConfig()
        {
            if (isListening == true)
            {
                BelsaTra.BaseServicesNet.Config.Instance.Changed -= new EventHandler(ConfigKeysHaveChange);
                isListening = false;
            }
        }

        /// <summary>
        /// We ALWAYS need to be on the UI thread in order to check
        /// for changed configuration entries and not miss change types
        ///
        /// It isn't uncommon NOT to be on the UIThread, especially in OnCommandChanged functions
        /// where the tab button visibility is changed accordingly 
        /// because invoking on the UI seems to be necessary to change this type of data member
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ConfigKeysHaveChange(Object sender, EventArgs args)
        {
            // Always posted to the UI thread, because the handler touches WPF objects while the
            // event may come from any thread. Arguments of another type arrive as null and are
            // ignored.
            BelsaTra.Utils.UIDispatcher.BeginInvoke(() => ConfigKeysHaveChangeImpl(args as ConfigChangeEventArgs));
        }

        /// <summary>
        /// inits the left pane tabs again, after being notified that their visibility might have been changed due
        /// to visible tabs config notification
        /// </summary>
        private void onShowHideLeftPaneTabs()
        {
            // Each tab's visibility is read back from VisibleTabsConfig, using the tab enum name
            // as the key.
            foreach (TabButtonSelectionData m in TormeraView.Instance.getTabSelectionModel())
            {
                m.IsButtonVisible = !VisibleTabsConfig.Instance.GetTabHidden(m.TabButtonsSelection.ToString());
            }

            // Tab visibility may change before the main window exists. The selection model is
            // still updated in that case.
            if (tormeraWpfWindow != null)
            {
                tormeraWpfWindow.reinitTabButtons(TormeraView.Instance.getTabSelectionModel());
            }
        }
        #endregion


        /// <summary>
        /// Remembers across the sleep whether an action was running when it started. It is cleared
        /// after resume so an old value is not reused.
        /// </summary>
        bool showResumeSuspendMsg = false;

        private void onSystemIsSuspending()
        {
            // Captured before the weak stop below, because stopping would change whether any
            // action is running.
            showResumeSuspendMsg = AllActionsActivityStatesHandler.Instance.IsAnyActionRunning;
            StopAllComponents(true);
		}

		private void onSystemResumingAfterSuspension()
		{
            OnSystemResumingAfterSuspension(showResumeSuspendMsg);
            // Reset after being passed on, so a second resume message for the same sleep does not
            // report an interruption again.
            showResumeSuspendMsg = false;
        }

		public void processPowerBroadcast(int wParam)
		{
			// The message values are the Windows WM_POWERBROADCAST event codes named beside each
			// case. Other codes are ignored.
			switch (wParam)
			{
				case 4:     // PBT_APMSUSPEND
					onSystemIsSuspending();
					UserDataEvents.SuspendSession();
					Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "ENTERING SUSPEND MODE");
					// The thread monitor is stopped after the session is suspended and restarted
					// on automatic resume, so a sleep is not seen as a hung thread.
					tormeraWpfWindow.StopThreadMonitor();
					break;

				case 6:     // PBT_APMRESUMECRITICAL
				// These cases only notify the derived class. They do not resume the session or the
				// thread monitor. Windows normally also sends 18 on wake, which also calls the
				// resume handler, but the reset flag keeps the interruption from being reported
				// twice.
				case 7:     // PBT_APMRESUMESUSPEND
					onSystemResumingAfterSuspension();
					break;

				case 18:    // PBT_APMRESUMEAUTOMATIC
					onSystemResumingAfterSuspension();
					UserDataEvents.ResumeSession();
					Logger.Instance().WriteLog(LogLevels.IMPORTANT_INFO, "WOKE UP FROM SUSPEND MODE");
					tormeraWpfWindow.StartThreadMonitor();
					break;
			}
		}

        #endregion

        #region public methods

        /// <summary>
        /// Returns false to veto an exit. Registered through addActionThatCanPreventTormeraExit.
        /// </summary>
        public delegate bool CanExitTormeraDelegate();

        #endregion
    }
}
