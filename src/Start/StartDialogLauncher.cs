/*
 * Implements the dialog API's launcher with plain WPF. Generic dialogs are StartDialogWindow
 * instances, bubbles are topmost windows closed by a timer, and the pre-buy dialog is a Yes/No
 * message box. StartDialogWindow builds its layout in the constructor and leaves positioning to
 * DialogAPI once loaded. The page's script object, StartDialogScripting, records an after-close
 * action in DialogAPI and then queues the window's close on its dispatcher.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dialog_API;
using ManagedInterfaces;

namespace IxroVex.Start
{
    /// <summary>
    /// Opens the windows the dialog API asks for, in their plainest form.
    /// </summary>
    public class StartDialogLauncher : IDialogLauncher
    {
        /// <summary>
        /// Used only to close the application.
        /// </summary>
        private readonly StartKernel kernel;

        public StartDialogLauncher(StartKernel kernel)
        {
            this.kernel = kernel;
        }

        public IGenericDialogAPIWnd LaunchGenericDialogAPIWnd(DialogSize size, DialogPos pos, bool frameless)
        {
            // The window is returned unshown; the caller decides when to show it.
            return new StartDialogWindow(size, pos, frameless);
        }

        public void LaunchBubble(string caption, string content, int durationMS, string nextActionID, string nextActionSource)
        {
            Window bubble = new Window { Title = caption, Content = new TextBlock { Text = content, Margin = new Thickness(12) },
                                         SizeToContent = SizeToContent.WidthAndHeight, ShowActivated = false, Topmost = true };
            // Each bubble gets its own timer. Zero lets it close on the first tick, and a negative
            // durationMS makes the Interval setter throw.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(durationMS) };
            // The timer is stopped so the close runs only once.
            timer.Tick += (s, e) => { timer.Stop(); bubble.Close(); };
            bubble.Show();
            timer.Start();
        }

        public bool LaunchPreBuyNowDialog(string landingPageCaption, string landingPageDisclaimer, string dialogCaption, string dialogContent, string checkboxText, string buyNowReason, string buyNowCloseButtonText)
        {
            // Only the caption and content are shown; the landing-page, checkbox and button texts
            // are not used. Yes returns true and anything else returns false.
            return MessageBox.Show(dialogContent, dialogCaption, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        public void Start_or_Show_Tormera()
        {
            (Application.Current.MainWindow as MainWndBase)?.activateMainWnd();
        }

        public void CloseTormera()
        {
            kernel.invokeCloseApplication();
        }
    }

    /// <summary>
    /// A dialog-API window: the server's page in a browser, with a caption and a close button.
    /// Once loaded it takes the server's size and position; the page reaches its host through
    /// window.external (StartDialogScripting).
    /// </summary>
    public class StartDialogWindow : Window, IGenericDialogAPIWnd
    {
        private readonly WebBrowser browser = new WebBrowser();
        private readonly Button closeButton = new Button { Margin = new Thickness(6), HorizontalAlignment = HorizontalAlignment.Right };
        private readonly DockPanel panel = new DockPanel();

        public StartDialogWindow(DialogSize size, DialogPos pos, bool frameless)
        {
            // The server's size is applied only when both dimensions are positive; otherwise WPF's
            // default size stays.
            if (size != null && size.dimension_x > 0 && size.dimension_y > 0)
            {
                Width = size.dimension_x;
                Height = size.dimension_y;
            }
            if (frameless)
            {
                WindowStyle = WindowStyle.None;
            }
            closeButton.Click += (s, e) => Close();
            // The close button is docked at the bottom and added first, so the browser, as the
            // last child, fills the rest.
            DockPanel.SetDock(closeButton, Dock.Bottom);
            panel.Children.Add(closeButton);
            panel.Children.Add(browser);
            Content = panel;
            // The scripting object must be COM-visible for the page to reach it.
            browser.ObjectForScripting = new StartDialogScripting(this);
            Loaded += (s, e) => DialogAPI.Instance.DoProprietaryWindowPositioning(this, size, pos, frameless);
        }

        public void SetLicenseManager(ILicenseManager licenseManager) { }
        public Window GetTheWindow() { return this; }
        public void SetCaption(string caption) { Title = caption; }
        public void SetCloseButtonText(string text) { closeButton.Content = text; }
        /// <summary>
        /// The header visibility is ignored; only the footer's visibility is applied, to the close
        /// button.
        /// </summary>
        public void SetChildVisibilities(Visibility header, Visibility footer) { closeButton.Visibility = footer; }
        public void SetWebBrowserURL(string url) { browser.Navigate(url); }

        public void SetDialogTiming(DialogTimingStay timing)
        {
            // A null timing or a duration of zero or less leaves the window open until closed;
            // otherwise it closes after that many milliseconds.
            if (timing != null && timing.duration > 0)
            {
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timing.duration) };
                timer.Tick += (s, e) => { timer.Stop(); Close(); };
                timer.Start();
            }
        }
    }

    /// <summary>
    /// The dialog page's window.external: a server action or the program's update, run by the
    /// dialog API once the window has closed.
    /// </summary>
    [ComVisible(true)]
    public class StartDialogScripting
    {
        private readonly Window window;

        public StartDialogScripting(Window window)
        {
            this.window = window;
        }

        public void SetAfterCloseActionID(string actionID)
        {
            DialogAPI.Instance.SetAfterCloseActionID(actionID);
            closeWindow();
        }

        public void UpdateTormera()
        {
            DialogAPI.Instance.SetAfterCloseAction_UpdateTormera();
            closeWindow();
        }

        // Closed after the page's call has returned, not from inside the browser's call.
        private void closeWindow()
        {
            window.Dispatcher.BeginInvoke(new Action(window.Close));
        }
    }
}
