using System;
using System.Windows;
using System.Windows.Interop;
using ManagedInterfaces;

namespace IxroVex.Start
{
    /// <summary>
    /// The program's start: creates the kernel, starts it and shows the main window.
    /// </summary>
    public class App : Application, ITormeraSyncUiService
    {
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        private StartKernel kernel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The texts the code looks up (GUIUtils.GetStringResource) before any of it runs.
            Resources.MergedDictionaries.Add((ResourceDictionary)LoadComponent(new Uri("/IxroVex;component/Start/StringResources.xaml", UriKind.Relative)));
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            kernel = new StartKernel();
            if (!kernel.ICE_AllowsTormeraStart())
            {
                Shutdown();
                return;
            }
            if (!kernel.StartUp(new StartDialogLauncher(kernel), this))
            {
                Shutdown(1);
                return;
            }
            MainWindow window = new MainWindow(kernel);
            MainWindow = window;
            window.Loaded += (s, a) =>
            {
                HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(kernel.HwndSourceHookHandler);
                kernel.initKernel_OnMainWndLoaded();
            };
            window.ContentRendered += (s, a) => kernel.AfterGuiIsDisplayed();
            // The beta surveys: one when the program is shown, one when it is closed after a while.
            window.ContentRendered += Feedback.Instance.TriggerPreSessionFeedback;
            window.Closed += Feedback.Instance.TriggerPostSessionFeedback;
            window.Closing += (s, a) =>
            {
                if (!kernel.IsExitTormeraInProgress)
                {
                    a.Cancel = true;
                    Dispatcher.BeginInvoke(new Action(() => kernel.exitTormera(true)));
                }
            };
            window.Closed += (s, a) => kernel.afterGuiWasClosed();
            // Only a Windows logoff or shutdown marks the exit as one, which skips the exit dialogs.
            SessionEnding += (s, a) =>
            {
                Dialog_API.DialogAPI.Instance.WindowsShuttingDown();
                MainWndCommands.Instance.Close();
            };
            window.Show();
        }

        /// <summary>
        /// A restart (the kernel's restartTormera, e.g. after the edition changed) starts the program again.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            if (ManagedConfig.CommonConfig.Instance.IsRestartInProgress)
            {
                System.Diagnostics.Process.Start(System.Reflection.Assembly.GetEntryAssembly().Location);
            }
        }

        /// <summary>
        /// The synchronised playlists changed, or were merged after an account change: the Playlist
        /// tab's view re-reads them.
        /// </summary>
        public event Action PlaylistsChanged;

        public void playlistSynchronizerRefresh() { PlaylistsChanged?.Invoke(); }
        public void playlistSynchronizerAccountChanged() { PlaylistsChanged?.Invoke(); }
    }
}
