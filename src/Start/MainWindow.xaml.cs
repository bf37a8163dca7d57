/*
 * Builds the main window with one TabItem for each entry of the tab model, each holding a view
 * that is created once and cached. It also points the GUI, capture, legal-warning and dialog-API
 * hooks at its own methods. Tab changes go through switchTab, which maps a view to its tab, checks
 * that the tab is allowed and present, and records the view so that a click on the tab returns to
 * it. A navigation from another tab switches first and then queues navigateTo. A 500 ms timer
 * keeps the seek slider in step with the player, and the MainWndBase overrides handle chrome,
 * position, zoom, thread monitoring and the tray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using BelsaTra.ArtistBrowser;
using Dialog_API;
using GlobalPlayer;
using IxroVex.Utils;
using ManagedConfig;
using ManagedInterfaces;

namespace IxroVex.Start
{
    /// <summary>
    /// The main window in its plainest form: one tab per entry of the edition's tab model.
    /// </summary>
    public partial class MainWindow : MainWndBase, ITormeraTrayIcon
    {
        private readonly List<object> dataModels = new List<object>();
        private readonly List<object> businessLogics = new List<object>();
        private ThreadPingMonitor threadMonitor = null;
        private System.Windows.Forms.NotifyIcon trayIcon = null;
        private readonly StartKernel kernel;
        /// <summary>
        /// The tab most recently selected through switchTab or a navigation; it is null before any
        /// selection, so the first switch to Radio counts as entering it.
        /// </summary>
        private TormeraTabs? shownTab = null;
        /// <summary>
        /// Each tab's view is created once and reused by later reinitTabButtons calls, so a licence
        /// change keeps each view and its state.
        /// </summary>
        private readonly Dictionary<TormeraTabs, UIElement> tabViews = new Dictionary<TormeraTabs, UIElement>();
        /// <summary>
        /// Polls the player twice a second; DispatcherTimer ticks on the UI thread, so the handler
        /// can set the slider directly.
        /// </summary>
        private readonly DispatcherTimer seekTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };

        /// <summary>
        /// The views that open each tab; a tab's first view here is the one it shows on entering it.
        /// Views that the program's own mapping knows (MainWndStatus.getTabTypeFromValidViewType)
        /// are taken from there.
        /// </summary>
        private static readonly KeyValuePair<TormeraTabViews, TormeraTabs>[] viewsOfTabs =
        {
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.TormeraDashboard, TormeraTabs.Dashboard),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.Music_Search, TormeraTabs.Music),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.Music, TormeraTabs.Music),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.Wishlist, TormeraTabs.Music),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.Radio, TormeraTabs.Radio),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.TormeraCaptureAudio, TormeraTabs.CaptureAudio),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.TormeraPlaylistView, TormeraTabs.Playlist),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.TormeraMovieView, TormeraTabs.Movies),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.Capture, TormeraTabs.CaptureVideo),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.Podcasts, TormeraTabs.Podcasts),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.TV, TormeraTabs.TV),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.TormeraPhotoView, TormeraTabs.MyMedia),
            new KeyValuePair<TormeraTabViews, TormeraTabs>(TormeraTabViews.Convert, TormeraTabs.Convert),
        };

        public MainWindow(StartKernel kernel) : base(kernel.Engine)
        {
            InitializeComponent();
            // The kernel is stored both in the base's tormeraKernel, which switchTab uses for
            // statistics, and in this class's own typed field.
            tormeraKernel = kernel;
            this.kernel = kernel;
            kernel.SetMainWindow(this);
            Title = TormeraInfo.Instance.AppName4GUI;
            // Creates the tabs, their cached views and each tab's default entry in
            // lastActiveViewsMap before any switch can happen.
            reinitTabButtons(TormeraView.Instance.getTabSelectionModel());
            initWindowState();
            ZoomHasChangeInOptions(CommonConfig.Instance.ZoomFactor);
            NavigateToItemFromOtherTab = (view, item) =>
            {
                // The tab counts as shown at once: a switch made for a navigation sends no home request.
                if (switchTab(view, true, false, true))
                {
                    shownTab = tabOf(view);
                }
                // switchTab with useDispatcher true also queues its selection through BeginInvoke,
                // and both are queued at the same priority, so navigateTo runs after the tab has
                // been selected.
                Dispatcher.BeginInvoke(new Action(() => navigateTo(item)));
            };
            UserConfirmationDialogsManager.set_LegalWarning_SearchMusicRecord_Delegate(confirmLegalWarning);
            UserConfirmationDialogsManager.set_LegalWarning_MusicWishes_Delegate(confirmLegalWarning);
            UserConfirmationDialogsManager.set_LegalWarning_SaveMusic_Delegate(confirmLegalWarning);
            // The null-conditional skips the hook when the component has no business logic.
            kernel.PodcastComponent.getBusinessLogic()?.setTabView(new BroadcastTabView(this, TormeraTabs.Podcasts));
            kernel.TVComponent.getBusinessLogic()?.setTabView(new BroadcastTabView(this, TormeraTabs.TV));
            TormeraGUICallbacks.Action_OpenLoginDialog = showLoginDialog;
            TormeraGUICallbacks.Action_ShowLoginDialogWithAboKey = showLoginDialogWithAboKey;
            TormeraGUICallbacks.Action_AskPassword = askPassword;
            TormeraGUICallbacks.Action_GetFacebookAccessToken = askFacebookAccessToken;
            TormeraGUICallbacks.Action_CreateNewUserAndLogIn = showRegistrationDialog;
            TormeraGUICallbacks.Action_AskNewWishlistName = askWishlistName;
            Capture.CaptureUICallbacks.ShowNotEnoughRamToStartVideoRecordingDialog = confirmRecordingWithTooLittleRam;
            Capture.CaptureUICallbacks.ShowAverageRamForVideoRecordingDialog = confirmRecordingWithAverageRam;
            Capture.CaptureUICallbacks.ShowComputerRunningOnBatteryDialog = confirmRecordingOnBattery;
            Capture.CaptureUICallbacks.ShowQueuedRecordingResultsDialog = showQueuedRecordingResults;
            TormeraGUICallbacks.Action_ShowWishlistSettingsDialogFromOptions = interfaces => WishlistJobSettingsDialog.ShowFor(this, true);
            minimizeToTrayItem.IsChecked = CommonConfig.Instance.MinimizeToTray;
            AllActionsActivityStatesHandler.Instance.registerStopAllStateAction(
                () => stopAllItem.IsEnabled = MainWndCommands.Instance.StopAllCommandAvailable = AllActionsActivityStatesHandler.Instance.IsStopAllEnabled);
            // Only the change to Minimized is passed on to MainWndCommands.Minimize; restoring the
            // window is not.
            StateChanged += (s, e) => { if (WindowState == WindowState.Minimized) MainWndCommands.Instance.Minimize(); };
            // Posted through the dispatcher so the refresh runs on the UI thread whichever thread
            // calls it; the direct call below sets the first state.
            DialogAPI.Instance.actionRefreshButtons = () => Dispatcher.BeginInvoke(new Action(refreshBuyNowButton));
            refreshBuyNowButton();
            // The action returned by FollowAddress is run at once, so the footer navigates during
            // construction, unlike the dashboard's proposals panel.
            TabLists.FollowAddress(footer, DialogAPI.Instance.mainWndFooterWebCtrlDataModel)();
            seekTimer.Tick += (s, e) => updateSeekSlider();
            seekTimer.Start();
        }

        private void StopAll_Click(object sender, RoutedEventArgs e) { MainWndCommands.Instance.StopAll(); }
        // As the window's close button: MainWndCommands.Close stands for a Windows shutdown.
        private void Exit_Click(object sender, RoutedEventArgs e) { Close(); }
        private void BuyNow_Click(object sender, RoutedEventArgs e) { DialogAPI.Instance.openBuyNowDialog(); }
        private void Play_Click(object sender, RoutedEventArgs e) { PlayerControlCommands.Play(); }
        private void Pause_Click(object sender, RoutedEventArgs e) { PlayerControlCommands.Pause(); }
        private void Stop_Click(object sender, RoutedEventArgs e) { PlayerControlCommands.Stop(); }
        private void Next_Click(object sender, RoutedEventArgs e) { PlayerControlCommands.Next(); }
        private void Previous_Click(object sender, RoutedEventArgs e) { PlayerControlCommands.Previous(); }

        /// <summary>
        /// The buy-now menu item shows the dialog API's button data: the server's caption and state,
        /// or the state the licence gives.
        /// </summary>
        private void refreshBuyNowButton()
        {
            BuyNowButtonData data = DialogAPI.Instance.GetBuyNowButtonData();
            MainWndStatus status = MainWndStatus.Instance;
            status.ButtonUpgradeState = data.state;
            // The button is visible only while the user is asked to buy or upgrade; in any other
            // state it is hidden, although its caption and tooltip are still updated.
            status.IsUpgradeButtonVisible = data.state == EnumBuyNowButtonStateType.waitForUserBuy || data.state == EnumBuyNowButtonStateType.waitForUserUpgrade;
            status.IsUpgradeButtonEnabled = data.isEnabled;
            // An empty or null server caption falls back to the default text, and a null tooltip
            // becomes an empty string.
            status.ButtonUpgradeCaption = string.IsNullOrEmpty(data.caption) ? "Buy now!" : data.caption;
            status.ButtonUpgradeTooltip = data.tooltip ?? string.Empty;
        }

        /// <summary>
        /// The seek slider follows the playing item's position, except while it is dragged.
        /// </summary>
        private void updateSeekSlider()
        {
            double? position = GlobalPlayerControlsDataModel.Instance.CurrentPlayerDataModel.tryGetNewSliderPosition();
            // IsMouseCaptureWithin is true while the thumb is being dragged, so a tick cannot pull
            // the thumb away from the user; a null position leaves the slider where it is.
            if (position.HasValue && !seekSlider.IsMouseCaptureWithin)
            {
                seekSlider.Value = position.Value;
            }
        }

        private void SeekSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Both the stored slider position and the seek use the value at which the drag ended.
            GlobalPlayerControlsDataModel.Instance.CurrentPlayerDataModel.lastSeekSliderPosition = seekSlider.Value;
            GlobalPlayerControlsDataModel.Instance.getCurrentItemPlayer().trySeekTo(seekSlider.Value);
        }

        /// <summary>
        /// An item from another tab, the dialog API or the notifier: a broadcast navigation goes to
        /// the business logic of its area, a music item to the search.
        /// </summary>
        private void navigateTo(object item)
        {
            if (item is BroadcastNavigation navigation)
            {
                // The navigation's view is mapped to its tab; tabs other than Radio, Podcasts and
                // TV are ignored.
                switch (tabOf(navigation.getTormeraTab()))
                {
                    case TormeraTabs.Radio:
                        kernel.RadioLogic.doServerRequest(ServerRequestType.navigate, navigation);
                        break;
                    case TormeraTabs.Podcasts:
                        kernel.PodcastComponent.getBusinessLogic()?.doServerRequest(ServerRequestType.navigate, navigation);
                        break;
                    case TormeraTabs.TV:
                        kernel.TVComponent.getBusinessLogic()?.doServerRequest(ServerRequestType.navigate, navigation);
                        break;
                }
            }
            else if (item is MusicSearchItem music && Wishlist.WishesAndSearchBusinessLogicBase.Instance is SearchMusic.SearchMusicBusinessLogic search)
            {
                // Reached only when the shared wishes-and-search instance is the music search
                // logic; the proposal is searched in the item's own sub-tab.
                search.searchNewProposal(DialogAPI.createSearchProposal(music), music.getSubTab());
            }
        }

        private void MinimizeToTray_Click(object sender, RoutedEventArgs e)
        {
            // Checked means minimizing to the tray and unchecked means the taskbar; the
            // constructor sets the item's starting state from CommonConfig.MinimizeToTray.
            MainWndCommands.Instance.ChangeMinimizeBehavior(minimizeToTrayItem.IsChecked ? MainWndCommands.MinimizeBehavior.MinimizeBehavior_MinimizeInTray
                                                                                        : MainWndCommands.MinimizeBehavior.MinimizeBehavior_MinimizeInTaskBar);
        }

        private void Account_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Updated each time the menu opens, so only one of Log in and Sign out is enabled for
            // the current session.
            logInItem.IsEnabled = TormeraLoginDataModel.Instance.IsAnonymousLogin;
            signOutItem.IsEnabled = !TormeraLoginDataModel.Instance.IsAnonymousLogin;
        }

        private void Feedback_Click(object sender, RoutedEventArgs e) { Feedback.Instance.TriggerUserTriggeredFeedback(); }
        private void LogIn_Click(object sender, RoutedEventArgs e) { kernel.Login.openLogInDialog(); }
        /// <summary>
        /// Passes the window's Win32 handle; WindowInteropHelper gives zero if the window has no
        /// handle yet.
        /// </summary>
        private void SignOut_Click(object sender, RoutedEventArgs e) { kernel.Login.signOut(new WindowInteropHelper(this).Handle); }

        /// <summary>
        /// The AirPlay devices found so far; choosing one sends the player's sound to it, "Off" stops that.
        /// </summary>
        private void Airplay_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // SubmenuOpened bubbles up from nested items; acting only on the menu's own event
            // keeps a child item from rebuilding the list.
            if (e.OriginalSource != airplayMenu)
            {
                return;
            }
            airplayMenu.Items.Clear();
            foreach (string name in new[] { string.Empty }.Concat(AirplayDataModel.Instance.getAllDevicesDisplayNames()))
            {
                MenuItem item = new MenuItem { Header = name.Length == 0 ? "Off" : name, IsCheckable = true,
                                               IsChecked = name == (AirplayDataModel.Instance.CurrentAirplayDevice ?? string.Empty) };
                // In C# 5 and later, each foreach pass gets its own copy of name, so each item
                // passes its own device name.
                item.Click += (s, a) => AirplayBusinessLogic.Instance.useAirplayDevice(name);
                airplayMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// The podcast and TV business logic's handle on its tab: hands the selected item and the focus
        /// to the tab's view.
        /// </summary>
        private class BroadcastTabView : IBroadcastTabView
        {
            private readonly MainWindow window;
            private readonly TormeraTabs tab;

            public BroadcastTabView(MainWindow window, TormeraTabs tab)
            {
                this.window = window;
                this.tab = tab;
            }

            /// <summary>
            /// Looked up on every call instead of stored, because reinitTabButtons rebuilds the
            /// TabItems; it is null when the tab is missing or its content does not implement
            /// IBroadcastTabView.
            /// </summary>
            private IBroadcastTabView View => window.tabItemOf(tab)?.Content as IBroadcastTabView;

            public void setSelectedItem(object item)
            {
                // Invoke runs the call on the window's thread and waits for it, so the business
                // logic can call from any thread.
                window.Dispatcher.Invoke(() => View?.setSelectedItem(item));
            }

            public void focus()
            {
                window.Dispatcher.Invoke(() => View?.focus());
            }
        }

        private bool confirmLegalWarning(ICommonConfig commonConfig)
        {
            // Any answer other than Yes declines; the dialog is shown on the UI thread and the
            // caller waits for the answer.
            return Dispatcher.Invoke(() => MessageBox.Show(this, "Record and save only what you have the right to copy. Continue?", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning)) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Asked by the kernel when the user exits while an activity runs.
        /// </summary>
        public bool confirmExitWhileActionsRun()
        {
            // Unlike the other prompts, this one is not marshalled to the UI thread; it runs on
            // the calling thread.
            return MessageBox.Show(this, "An activity is still running. Exit anyway?", Title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
        }

        public override void ApplyNullChrome() { WindowStyle = WindowStyle.None; }
        public override void ApplyChrome() { WindowStyle = WindowStyle.SingleBorderWindow; }

        public override void StartThreadMonitor()
        {
            // The monitor and its ping handler are created once; later calls only start it again.
            if (threadMonitor == null)
            {
                threadMonitor = new ThreadPingMonitor("UI");
                // The ping is queued on the dispatcher, so the monitor sees it only once the UI
                // thread reaches it in its queue.
                threadMonitor.OnPingRequested += () => Dispatcher.BeginInvoke(new Action(threadMonitor.Ping));
            }
            threadMonitor.Start();
        }

        public override void StopThreadMonitor() { threadMonitor?.Stop(); }
        public override void AddDataModel(object dataModel) { dataModels.Add(dataModel); }
        public override void AddBusinessLogic(object bussinessLogic) { businessLogics.Add(bussinessLogic); }

        public override void MinimizeOrRestoreMainWndAsync(bool bMinimize)
        {
            Dispatcher.BeginInvoke(new Action(() => WindowState = bMinimize ? WindowState.Minimized : WindowState.Normal));
        }

        public override void MoveMainWndToBottomRightAsync()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Lines up the window's right and bottom edges with the work area, which leaves
                // out the taskbar; queued so that ActualWidth and ActualHeight are read on the UI
                // thread.
                Left = SystemParameters.WorkArea.Right - ActualWidth;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight;
            }));
        }

        public override bool switchTab(TormeraTabViews newTab, bool sendStatistics, bool forceAllowTabSwitch, bool useDispatcher)
        {
            TormeraTabs tab = tabOf(newTab);
            // forceAllowTabSwitch skips the isTabAllowed check, but a tab with no TabItem still
            // fails; false means nothing was selected or queued.
            if ((!forceAllowTabSwitch && !MainWndStatus.Instance.isTabAllowed(tab)) || tabItemOf(tab) == null)
            {
                return false;
            }
            Action select = () =>
            {
                // Entering Radio from another tab asks the radio logic for its home page;
                // selecting Radio again while it is shown does not.
                if (tab == TormeraTabs.Radio && shownTab != TormeraTabs.Radio)
                {
                    kernel.RadioLogic.NewApiNavigateHome();
                }
                shownTab = tab;
                tabs.SelectedItem = tabItemOf(tab);
                MainWndStatus.Instance.CurrentTabSelection = newTab;
                // Recording the view lets tabs_SelectionChanged bring a clicked tab back to this
                // view.
                lastActiveViewsMap[tab] = newTab;
                if (sendStatistics)
                {
                    tormeraKernel.reportUsageStatistics_TabSwitched(newTab);
                }
            };
            // With useDispatcher true, the selection is queued and true is returned before it
            // happens.
            if (useDispatcher)
            {
                Dispatcher.BeginInvoke(select);
            }
            else
            {
                select();
            }
            return true;
        }

        private static TormeraTabs tabOf(TormeraTabViews view)
        {
            // A straight scan over the thirteen pairs; a view not listed falls through to
            // MainWndStatus's own mapping.
            foreach (KeyValuePair<TormeraTabViews, TormeraTabs> entry in viewsOfTabs)
            {
                if (entry.Key == view)
                {
                    return entry.Value;
                }
            }
            return MainWndStatus.getTabTypeFromValidViewType(view);
        }

        private TabItem tabItemOf(TormeraTabs tab)
        {
            // The Tag set in reinitTabButtons holds the tab; hidden tabs still have a collapsed
            // item, so they are found, and a tab not in the edition gives null.
            return tabs.Items.Cast<TabItem>().FirstOrDefault(t => (TormeraTabs)t.Tag == tab);
        }

        private void tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem item = tabs.SelectedItem as TabItem;
            // Checking e.Source ignores SelectionChanged events that bubble up from lists inside
            // the tab views, and the tab check skips a selection that already matches the current
            // tab.
            if (e.Source == tabs && item != null && MainWndStatus.getCurrentTormeraTab() != (TormeraTabs)item.Tag)
            {
                TormeraTabViews view;
                // A tab with no recorded view stays selected without a switch.
                if (lastActiveViewsMap.TryGetValue((TormeraTabs)item.Tag, out view))
                {
                    // Runs directly instead of being queued, because this handler already runs on
                    // the UI thread.
                    switchTab(view, true, false, false);
                }
            }
        }

        // The plain window has no rotating backgrounds.
        public override void PauseRotatingBackgrounds() { }
        public override void UnPauseRotatingBackgrounds() { }

        public override void initWindowState()
        {
            Rect r = MainWndStatus.Instance.MainWndRect;
            // A stored rectangle with zero width or height counts as none, so only WindowState is
            // set and the position and size stay as they are.
            RepositionMainWindow(r.Width > 0 && r.Height > 0 ? r : (Rect?)null, false);
        }

        public override void afterGuiIsDisplayed() { StartThreadMonitor(); }

        protected override void correctlyPositionMainWindowAtStartup()
        {
            // Centres the window in the work area: for a work area 1920 wide starting at 0 and a
            // window 1200 wide, Left = 0 + (1920 − 1200) / 2 = 360.
            Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - ActualWidth) / 2;
            Top = SystemParameters.WorkArea.Top + (SystemParameters.WorkArea.Height - ActualHeight) / 2;
        }

        public override void RepositionMainWindow(Rect? rRegistry, bool wantFullScreen)
        {
            if (rRegistry.HasValue)
            {
                Left = rRegistry.Value.Left;
                Top = rRegistry.Value.Top;
                Width = rRegistry.Value.Width;
                Height = rRegistry.Value.Height;
            }
            // initWindowState passes false, so the window starts in the normal state there, not
            // maximized.
            WindowState = wantFullScreen ? WindowState.Maximized : WindowState.Normal;
        }

        public override void updateGuiOnLicenseChanged()
        {
            reinitTabButtons(TormeraView.Instance.getTabSelectionModel());
            refreshBuyNowButton();
        }

        public override void stopBeforeClosing()
        {
            StopThreadMonitor();
            Hide();
        }

        public override void LoadWpfSkin() { OnSkinChanged(); }

        public override void ZoomHasChangeInOptions(int newPercent)
        {
            // A zero or negative percent falls back to a scale of 1; for example, 125 gives a
            // scale of 1.25 on the tab control and everything inside it.
            double scale = newPercent > 0 ? newPercent / 100.0 : 1.0;
            tabs.LayoutTransform = new ScaleTransform(scale, scale);
        }

        /// <summary>
        /// One TabItem per tab of the edition, holding the tab's view; each tab opens on its default
        /// view until another of its views is shown.
        /// </summary>
        public override void reinitTabButtons(IEnumerable<TabButtonSelectionData> tabSelectionModel)
        {
            // The old items release their views first because a WPF element can have only one
            // logical parent, and the cached views go into new TabItems below.
            foreach (TabItem old in tabs.Items)
            {
                old.Content = null;
            }
            tabs.Items.Clear();
            foreach (TabButtonSelectionData data in tabSelectionModel)
            {
                TormeraTabs tab = data.TabButtonsSelection;
                // The Value check tells a real match from the default pair that FirstOrDefault
                // returns when the tab is not listed; for a listed tab, the first view listed for
                // it becomes the default.
                KeyValuePair<TormeraTabViews, TormeraTabs> defaultView = viewsOfTabs.FirstOrDefault(p => p.Value == tab);
                // An existing entry is kept, so rebuilding the tabs after a licence change does
                // not reset a tab to its default view.
                if (!lastActiveViewsMap.ContainsKey(tab) && defaultView.Value == tab)
                {
                    lastActiveViewsMap[tab] = defaultView.Key;
                }
                if (!tabViews.ContainsKey(tab))
                {
                    // A null result is cached as well, so a tab without a view does not have one
                    // created on later rebuilds.
                    tabViews[tab] = createTabView(tab);
                }
                // Hidden tabs still get a collapsed item, so tabItemOf finds them and switchTab
                // can select them.
                tabs.Items.Add(new TabItem { Header = data.TabResourceType.ToString(), Tag = tab, Content = tabViews[tab],
                                             Visibility = data.IsButtonVisible ? Visibility.Visible : Visibility.Collapsed });
            }
        }

        /// <summary>
        /// The view of each tab. Movies and Convert have none: the program holds no code for them.
        /// </summary>
        private UIElement createTabView(TormeraTabs tab)
        {
            switch (tab)
            {
                case TormeraTabs.Podcasts: return new PodcastTabView(kernel);
                case TormeraTabs.TV: return new TVTabView(kernel);
                case TormeraTabs.Radio: return new RadioTabView(kernel);
                case TormeraTabs.CaptureVideo: return new CaptureVideoTabView(kernel);
                case TormeraTabs.CaptureAudio: return new CaptureAudioTabView(kernel);
                case TormeraTabs.Dashboard: return new DashboardTabView(kernel);
                case TormeraTabs.Playlist: return new PlaylistTabView(kernel);
                case TormeraTabs.MyMedia: return new MyMediaTabView();
                case TormeraTabs.Music: return new MusicTabView(kernel);
                default:
                    return null;
            }
        }

        public override List<ZoomFactorStrings> getZoomFactorList()
        {
            // Each percent is paired with its label; for example, 125 gets "125 %".
            return new[] { 100, 125, 150, 200 }.Select(p => new ZoomFactorStrings(p, p + " %")).ToList();
        }

        // The radio's quality filters, simple and advanced (src/Start/RadioDialogs.cs).
        public override void showStationsRestrictionsDialog() { RadioDialogs.ShowQualityFilters(this, kernel.RadioLogic, false); }
        public override void showFilterSettingsAdvancedDialog() { RadioDialogs.ShowQualityFilters(this, kernel.RadioLogic, true); }

        void ITormeraTrayIcon.Show()
        {
            if (trayIcon == null)
            {
                // Created on the first Show and reused after that, using the system's generic
                // application icon.
                trayIcon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = Title };
                // A double-click hides the icon and asks MainWndCommands to bring the window back.
                trayIcon.DoubleClick += (s, e) => { trayIcon.Visible = false; MainWndCommands.Instance.Activate(); };
            }
            trayIcon.Visible = true;
        }

        void ITormeraTrayIcon.Hide()
        {
            if (trayIcon != null)
            {
                trayIcon.Visible = false;
            }
        }
    }
}
