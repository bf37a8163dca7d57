/*
 * Single shared instance that routes window commands from the notifier and tray (activate,
 * minimize, close, stop all) to the main window and the kernel. Initialize must run before the
 * other members are used, because the window, kernel and tray icon fields start null.
 * Minimize-to-tray hides the window from the taskbar and shows the tray icon only while the
 * notifier is not running; the notifier listener callbacks then hide or show the icon as the
 * notifier starts or stops during minimization. The chosen behavior is read from and written back
 * to CommonConfig.MinimizeToTray.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Windows;

namespace IxroVex
{
    public class MainWndCommands : ITormeraNotifierListener
    {
        static MainWndCommands()
        {
            Instance = new MainWndCommands();
        }

        public static MainWndCommands Instance { get; private set; }

        public enum MinimizeBehavior { MinimizeBehavior_MinimizeInTaskBar, MinimizeBehavior_MinimizeInTray }

        /// <summary>
        /// Registering as notifier listener comes last, so any callback already finds every field
        /// set.
        /// </summary>
        public void Initialize(MainWndBase mainWnd, TormeraKernelBase tormeraKernel, ILicenseManager licenseManager, ITormeraTrayIcon tormeraTrayIcon)
        {
            this.mainWnd = mainWnd;
            this.tormeraKernel = tormeraKernel;
            this.licenseManager = licenseManager;
            this.tormeraTrayIcon = tormeraTrayIcon;

            originalWindowStyle = mainWnd.WindowStyle;

            minimizeBehavior = ManagedConfig.CommonConfig.Instance.MinimizeToTray ? MinimizeBehavior.MinimizeBehavior_MinimizeInTray : MinimizeBehavior.MinimizeBehavior_MinimizeInTaskBar;

            tormeraKernel.addTormeraNotifierListener(this);
        }

        public void Activate()
        {
            mainWnd.activateMainWnd_FromNotifier();
        }

        public void activateAndShowUpdateDialog()
        {
            Activate();
            Dialog_API.DialogAPI.Instance.ShowUpdateDialog();
        }

        public void StopAll()
        {
            // The only command here that tolerates being called before Initialize.
            if (tormeraKernel != null)
                tormeraKernel.onStopAllButtonClicked();
        }

        private MainWndBase mainWnd = null;
        private TormeraKernelBase tormeraKernel = null;
        private ILicenseManager licenseManager = null;
        private ITormeraTrayIcon tormeraTrayIcon = null;


        #region StopAll Command Available

        public event EventHandler StopAllCommandAvailableChanged;

        public bool StopAllCommandAvailable
        {
            get
            {
                return stopAllCommandAvailable;
            }
            set
            {
                // The event fires only on a real change, so assigning the current value raises
                // nothing.
                if (stopAllCommandAvailable != value)
                {
                    stopAllCommandAvailable = value;
                    raiseStopAllCommandAvailableChangedEvent();
                }
            }
        }

        private void raiseStopAllCommandAvailableChangedEvent()
        {
            if (StopAllCommandAvailableChanged != null)
                StopAllCommandAvailableChanged(this, new EventArgs());
        }

        private bool stopAllCommandAvailable = false;

        #endregion


        private MinimizeBehavior minimizeBehavior = MinimizeBehavior.MinimizeBehavior_MinimizeInTaskBar;
        private WindowStyle originalWindowStyle = WindowStyle.None;
        /// <summary>
        /// In taskbar mode only the window state changes; in tray mode ShowInTaskbar stays false
        /// until MainWnd.activateMainWnd sets it back to true.
        /// </summary>
        public void Minimize()
        {
            mainWnd.WindowState = WindowState.Minimized;

            if (minimizeBehavior == MinimizeBehavior.MinimizeBehavior_MinimizeInTray)
            {
                if (!tormeraKernel.IsTormeraNotifierRunning())
                {
                    tormeraTrayIcon.Show();
                }
                mainWnd.ShowInTaskbar = false;
            }
        }
        /// <summary>
        /// Switching to taskbar mode takes effect at the next minimize; switching to tray mode
        /// while already minimized applies the tray state at once.
        /// </summary>
        public void ChangeMinimizeBehavior(MinimizeBehavior minimizeBehavior)
        {
            this.minimizeBehavior = minimizeBehavior;
            ManagedConfig.CommonConfig.Instance.MinimizeToTray = (minimizeBehavior == MinimizeBehavior.MinimizeBehavior_MinimizeInTray);
            if (minimizeBehavior == MinimizeBehavior.MinimizeBehavior_MinimizeInTaskBar)
            {
            }
            else if (minimizeBehavior == MinimizeBehavior.MinimizeBehavior_MinimizeInTray)
            {
                if (mainWnd.WindowState == WindowState.Minimized)
                {
                    if (!tormeraKernel.IsTormeraNotifierRunning())
                    {
                        tormeraTrayIcon.Show();
                    }
                    mainWnd.ShowInTaskbar = false;
                }
            }
        }

        public void Close()
        {
            // The shutdown flag is raised before exitTormera so that code running during the exit
            // can see it.
            TormeraStatus.Instance.ShutDownInProgress = true;
            tormeraKernel.exitTormera(false);
        }

        #region ITormeraNotifierListener
        public void onTormeraNotifierStarted()
        {
            // Runs later on the UI thread through BeginInvoke, so behavior and window state are
            // checked when the action executes, not when the notifier event arrives.
            UIDispatcher.BeginInvoke(new Action(() =>
            {
                if (minimizeBehavior == MinimizeBehavior.MinimizeBehavior_MinimizeInTray && mainWnd.WindowState == WindowState.Minimized)
                {
                    tormeraTrayIcon.Hide();
                }
            }));
        }

        public void onTormeraNotifierStopped()
        {
            UIDispatcher.BeginInvoke(new Action(() =>
            {
                if (minimizeBehavior == MinimizeBehavior.MinimizeBehavior_MinimizeInTray && mainWnd.WindowState == WindowState.Minimized)
                {
                    tormeraTrayIcon.Show();
                }
            }));
        }

        public void onTormeraNotifierAutoStartChanged()
        {
        }
        #endregion
    }
}
