/*
 * The code-behind connects the radio tab's controls to the radio business logic and to the
 * RTListDataContext that serves as the tab's DataContext. The constructor creates two server
 * playlists, one for the station list and one for the station page, and hands the page's playlist
 * to the logic. joinList then attaches four list boxes to those playlists and stores each playlist
 * in the list's Tag, which itemOf later reads to learn which playlist a context menu belongs to.
 * Selecting in a list updates SelectedItemsForCurrentList and then calls
 * radio.ListSelectionChanged, and most buttons act on that same selection through
 * selectedStations. Context property changes are replayed on the dispatcher into showChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AutoRip;
using GlobalPlayer;
using IxroVex.AutoRipContext;

namespace IxroVex.Start
{
    /// <summary>
    /// The Radio tab: the station list of the radio's server view with its breadcrumbs, left pane and
    /// counters, the station page, and the buttons and item menu that call the radio business logic.
    /// </summary>
    public partial class RadioTabView : UserControl
    {
        /// <summary>
        /// The business logic that every button, menu and list handler calls.
        /// </summary>
        private readonly RTBusinessLogic radio;
        private readonly RTListDataContext context;
        /// <summary>
        /// Read once here. StationTabs_SelectionChanged and OnlyLocalHistory_Click use this
        /// instance.
        /// </summary>
        private readonly SingleStationDataModel station;

        public RadioTabView(StartKernel kernel)
        {
            InitializeComponent();
            radio = kernel.RadioLogic;
            // The cast throws InvalidCastException if the logic's DataModel is not an RTDataModel.
            context = ((RTDataModel)radio.DataModel).RipDataContext;
            station = context.CurrentSingleStation;
            // XAML bindings resolve against the context, so the breadcrumbs, counters and panes
            // come from it.
            DataContext = context;

            // The radio's two server lists: the station list and the station page.
            context.RadioTabNormalViewPlaylist = new PlayList { IsTormeraServerList = true };
            // The station page's lists and its history list all share this one playlist instance.
            context.RadioTabSingleStationViewPlaylist = new PlayList { IsTormeraServerList = true, IS_SINGLE_STATION_PLAYLIST = true };
            // Both playlists are given the same logic as their living item setter.
            context.RadioTabNormalViewPlaylist.setLivingItemSetter(radio);
            context.RadioTabSingleStationViewPlaylist.setLivingItemSetter(radio);
            // The logic holds the same instance that the page's lists are joined to, so what it
            // puts there shows up in them.
            radio.SingleStationGUIList = context.RadioTabSingleStationViewPlaylist;

            // Each kind identifies the list when its selection changes, so the context knows which
            // list is active.
            joinList(stationList, context.RadioTabNormalViewPlaylist, RTListDataContext.eCurrentActiveList.normalViewList);
            joinList(mainStationList, context.RadioTabSingleStationViewPlaylist, RTListDataContext.eCurrentActiveList.singleView_MainStation);
            joinList(showsList, context.RadioTabSingleStationViewPlaylist, RTListDataContext.eCurrentActiveList.singleView_RadioAndPoscastsStations);
            joinList(suggestionList, context.RadioTabSingleStationViewPlaylist, RTListDataContext.eCurrentActiveList.singleView_SuggestionList);
            // The history list only shows items; its selection is not tracked and a double-click
            // does nothing here.
            TabLists.JoinItemDisplay(historyList, context.RadioTabSingleStationViewPlaylist);
            // A double-click on an artist navigates, but selecting an artist does not change the
            // radio's selection.
            artistList.MouseDoubleClick += (s, e) => navigate(artistList.SelectedItem);

            // The sort and left-pane boxes list every enum value and start at the current sort
            // type and the current restriction type.
            sortBox.ItemsSource = Enum.GetValues(typeof(eStationsSortType));
            sortBox.SelectedItem = QueryBuilder.SortType;
            leftSideTypeBox.ItemsSource = Enum.GetValues(typeof(eLeftSideNavigationType));
            leftSideTypeBox.SelectedItem = radio.LeftSideRestrictions.LeftSideRestrictionType;
            // After the bindings have taken the change.
            context.PropertyChanged += (s, e) => Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => showChange(e.PropertyName)));
        }

        /// <summary>
        /// A station list: its selection is the radio's selection and is shown in the item display,
        /// a double-click plays the item and opens it (a station's page, a category's stations); the
        /// station page's own station is only played.
        /// </summary>
        private void joinList(ListBox list, PlayList playList, RTListDataContext.eCurrentActiveList kind)
        {
            // itemOf reads this Tag to find the playlist behind a context menu.
            list.Tag = playList;
            TabLists.JoinItemDisplay(list, playList);
            list.SelectionChanged += (s, e) =>
            {
                // SelectionChanged is a routed event, so selectors inside item templates would
                // also raise it here; only the list's own changes count.
                if (e.OriginalSource != list)
                {
                    return;
                }
                // When the user moves to another list, the old selection is cleared first so the
                // selection never mixes items from two lists.
                if (context.CurrentActiveList != kind)
                {
                    context.SelectedItemsForCurrentList.Clear();
                    context.CurrentActiveList = kind;
                }
                // The context receives the full item set together with the removed and added
                // items, and builds the selection from them.
                context.SetSelectedItems(list.Items, e.RemovedItems, e.AddedItems);
                radio.ListSelectionChanged();
            };
            // The main-station list gets no double-click navigation.
            if (kind != RTListDataContext.eCurrentActiveList.singleView_MainStation)
            {
                list.MouseDoubleClick += (s, e) => navigate(list.SelectedItem);
            }
        }

        private void navigate(object item)
        {
            // A double-click on empty space, with nothing selected, sends no request.
            if (item != null)
            {
                radio.doServerRequest(ServerRequestType.navigate, item);
            }
        }

        /// <summary>
        /// What the bindings can't show: the pin state, the left pane's type and its selected entries.
        /// </summary>
        private void showChange(string propertyName)
        {
            // Property names not listed here are ignored.
            switch (propertyName)
            {
                case nameof(RTListDataContext.PinButtonState):
                    // IsCurrentViewPinned is nullable; null leaves the box unchecked, as false
                    // does.
                    pinBox.IsChecked = radio.IsCurrentViewPinned == true;
                    break;
                case nameof(RTListDataContext.NavigationTypeBtnState):
                    leftSideTypeBox.SelectedItem = context.NavigationTypeBtnState;
                    break;
                case nameof(RTListDataContext.LeftList):
                    // After the left list is replaced, the entries stored in the context are
                    // selected again.
                    selectAll(leftList, context.LeftListSelectedItems);
                    break;
                case nameof(RTListDataContext.LeftSideOwnItems):
                    selectAll(leftSideOwnList, context.LeftSideOwnSelectedItems);
                    break;
            }
        }

        /// <summary>
        /// The list's selection is cleared first, so afterwards it holds exactly the given items.
        /// </summary>
        private static void selectAll(ListBox list, IEnumerable<RTListLeftSideItem> items)
        {
            list.SelectedItems.Clear();
            foreach (RTListLeftSideItem item in items)
            {
                list.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Only server items count; any other item type in the selection is dropped. With nothing
        /// selected, the result is an empty list.
        /// </summary>
        private List<RTListServerItem> selectedStations()
        {
            return context.SelectedItemsForCurrentList.OfType<RTListServerItem>().ToList();
        }

        /// <summary>
        /// The item a menu was opened on, or the one selected in the radio.
        /// </summary>
        private RTListServerItem itemOf(object sender, out PlayList playList)
        {
            // The chain goes MenuItem, then its ContextMenu, then the ListBox the menu opened on.
            // If any step is missing, as with a toolbar button, list becomes null.
            ListBox list = ((sender as MenuItem)?.Parent as ContextMenu)?.PlacementTarget as ListBox;
            // Without a list, the station list's playlist is used. For example, a button click
            // yields the normal playlist and the first selected station.
            playList = list?.Tag as PlayList ?? context.RadioTabNormalViewPlaylist;
            // The result is null when the menu's list has no server item selected and the radio's
            // selection holds no station either.
            return list?.SelectedItem as RTListServerItem ?? selectedStations().FirstOrDefault();
        }

        private RTListServerItem itemOf(object sender)
        {
            PlayList playList;
            return itemOf(sender, out playList);
        }

        /// <summary>
        /// The window hosting the tab, used as owner for dialogs and the file dialog.
        /// </summary>
        private Window owner => Window.GetWindow(this);

        private void Back_Click(object sender, RoutedEventArgs e) { radio.NewNavigateBack(); }
        private void Home_Click(object sender, RoutedEventArgs e) { radio.doServerRequest(ServerRequestType.home); }
        private void Refresh_Click(object sender, RoutedEventArgs e) { radio.doServerRequest(ServerRequestType.refresh); }
        /// <summary>
        /// The Search button and the Enter key below both send the search box's raw text.
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e) { radio.doServerRequest(ServerRequestType.search, searchBox.Text); }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Other keys are ignored.
            if (e.Key == Key.Enter)
            {
                radio.doServerRequest(ServerRequestType.search, searchBox.Text);
            }
        }

        private void Breadcrumb_Click(object sender, RoutedEventArgs e)
        {
            // A breadcrumb button's DataContext is its label item; the cast throws if it is
            // anything else.
            radio.NavigateToHistoryToolbarItem((RTListLabelItem)((Button)sender).DataContext);
        }

        private void Pin_Click(object sender, RoutedEventArgs e)
        {
            // A null pin state counts as unpinned, so the click pins.
            if (radio.IsCurrentViewPinned == true)
            {
                radio.UnPinCurrentView();
            }
            else
            {
                radio.PinCurrentView();
            }
        }

        private void Sort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the box has no selection, the sorting is left unchanged.
            if (sortBox.SelectedItem != null)
            {
                radio.ChangeStationsSorting((eStationsSortType)sortBox.SelectedItem);
            }
        }

        private void LeftSideType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same guard as the sort box: no selection means no change.
            if (leftSideTypeBox.SelectedItem != null)
            {
                radio.ChangeLeftSideNavigationType((eLeftSideNavigationType)leftSideTypeBox.SelectedItem);
            }
        }

        private void Layout_Click(object sender, RoutedEventArgs e) { radio.ChangeLayoutView(); }

        /// <summary>
        /// The left pane's selected entries restrict the stations shown.
        /// </summary>
        private void ApplyLeftSide_Click(object sender, RoutedEventArgs e)
        {
            // The context's selections are rebuilt from the two panes, the reverse of selectAll in
            // showChange, and then the logic receives the values derived from them.
            context.LeftListSelectedItems.Clear();
            foreach (RTListLeftSideItem item in leftList.SelectedItems.OfType<RTListLeftSideItem>())
            {
                context.LeftListSelectedItems.Add(item);
            }
            context.LeftSideOwnSelectedItems.Clear();
            foreach (RTListLeftSideItem item in leftSideOwnList.SelectedItems.OfType<RTListLeftSideItem>())
            {
                context.LeftSideOwnSelectedItems.Add(item);
            }
            radio.ChangeLeftSideRestrictionValue(context.GetLeftSelectedItemsValues(), context.GetLeftSideOwnSelectedItems());
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            // Only the first selected station is played. Unlike MenuPlay_Click, this does not open
            // the station page.
            RTListServerItem item = selectedStations().FirstOrDefault();
            if (item != null)
            {
                radio.StartRTItemPlay(item.StreamItem);
            }
        }

        private void MenuPlay_Click(object sender, RoutedEventArgs e)
        {
            PlayList playList;
            RTListServerItem item = itemOf(sender, out playList);
            if (item != null)
            {
                // The playlist is the one of the list the menu opened on, or the station list's
                // playlist.
                radio.navigateToSingleStation_and_StartPlaying(item, playList);
            }
        }

        /// <summary>
        /// The flag separates a single recording (false) from a continuous one (true).
        /// </summary>
        private void Record_Click(object sender, RoutedEventArgs e) { radio.StartRTListItemRipping(selectedStations(), false); }
        private void RecordContinuously_Click(object sender, RoutedEventArgs e) { radio.StartRTListItemRipping(selectedStations(), true); }
        private void StopRecording_Click(object sender, RoutedEventArgs e) { radio.UserStopRTItemRipping(selectedStations().Cast<RTListItem>().ToList()); }
        private void CloseHint_Click(object sender, RoutedEventArgs e) { radio.Close_RecordingHintDialog(); }

        private void MassRecording_Click(object sender, RoutedEventArgs e) { RadioDialogs.ShowMassRecording(owner, radio); }
        private void StopMassRecording_Click(object sender, RoutedEventArgs e) { radio.OnStopRippingButton(); }
        private void Job_Click(object sender, RoutedEventArgs e) { RadioDialogs.ShowJobLimit(owner, radio); }
        private void Limits_Click(object sender, RoutedEventArgs e) { RadioDialogs.ShowLimits(owner, radio); }
        /// <summary>
        /// The stream item comes from the menu's item or the first selected station, or is null
        /// when there is neither.
        /// </summary>
        private void Schedule_Click(object sender, RoutedEventArgs e) { RadioDialogs.ShowScheduledRecordings(owner, radio, itemOf(sender)?.StreamItem); }
        /// <summary>
        /// The filter dialogs open only when the hosting window is a MainWndBase; otherwise the
        /// click does nothing.
        /// </summary>
        private void QualityFilters_Click(object sender, RoutedEventArgs e) { (owner as MainWndBase)?.showStationsRestrictionsDialog(); }
        private void AdvancedFilters_Click(object sender, RoutedEventArgs e) { (owner as MainWndBase)?.showFilterSettingsAdvancedDialog(); }
        private void TrackFilters_Click(object sender, RoutedEventArgs e) { RadioDialogs.ShowTrackFilters(owner, radio); }
        private void AddStation_Click(object sender, RoutedEventArgs e) { RadioDialogs.ShowManualStation(owner, radio); }

        private void AddPlaylistFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Playlists (*.pls, *.m3u)|*.pls;*.m3u" };
            // ShowDialog returns a nullable bool; only an explicit true opens the file.
            if (dialog.ShowDialog(owner) == true)
            {
                radio.OpenPlsOrM3UFile(dialog.FileName);
            }
        }

        private void SearchMoreMusic_Click(object sender, RoutedEventArgs e) { withItem(sender, radio.SearchMoreMusicForAnServerItem); }
        private void SearchArtist_Click(object sender, RoutedEventArgs e) { withItem(sender, radio.SearchMoreMusicForArtist); }
        /// <summary>
        /// Unlike the menu actions around it, this takes the whole selection, not just one item.
        /// </summary>
        private void AddArtistToWishList_Click(object sender, RoutedEventArgs e) { radio.AddArtistsToWishList(selectedStations()); }
        private void Wikipedia_Click(object sender, RoutedEventArgs e) { withItem(sender, radio.SearchOnWikipediaForArtist); }
        private void Blacklist_Click(object sender, RoutedEventArgs e) { radio.RadioFavBsLogic.AddStationsBlackList(selectedStations().Cast<RTListItem>().ToList()); }
        private void Unblacklist_Click(object sender, RoutedEventArgs e) { radio.RadioFavBsLogic.RemoveStationsFromBlackList(selectedStations().Cast<RTListItem>().ToList()); }

        /// <summary>
        /// The action runs only when itemOf finds an item; otherwise the click does nothing.
        /// </summary>
        private void withItem(object sender, Action<RTListServerItem> action)
        {
            RTListServerItem item = itemOf(sender);
            if (item != null)
            {
                action(item);
            }
        }

        /// <summary>
        /// A tab of the station page chosen by the user is kept and its lists are asked for.
        /// </summary>
        private void StationTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored here: SelectionChanged raised by inner selectors, an empty selection (-1), a
            // hidden page, and a tab equal to the one already stored. The index is cast to
            // RadioSingleStationTab, so tab order must match the enum.
            if (e.OriginalSource != stationTabs || stationTabs.SelectedIndex < 0 || !station.IsViewVisible
                || (RadioSingleStationTab)stationTabs.SelectedIndex == station.SelectedTab)
            {
                return;
            }
            // The model may refuse a disabled tab. The switch below reads the tab the model kept,
            // not the clicked index.
            station.setSelectedTabIfNotDisabled((RadioSingleStationTab)stationTabs.SelectedIndex);
            string uid = station.MainStation.StreamItem.StreamUID;
            switch (station.SelectedTab)
            {
                case RadioSingleStationTab.Shows:
                    // Each tab resumes its resources before it requests the data that fills them.
                    radio.ResumeResource("showsAndPodcats");
                    radio.RequestShowsAndPodcasts(uid);
                    break;
                case RadioSingleStationTab.Playlists:
                    // Both the Playlists and Suggestions tabs resume "artist", because both
                    // request the frequently playing artists.
                    radio.ResumeResource("songHistory");
                    radio.ResumeResource("artist");
                    radio.RequestHistorySongs(uid);
                    radio.RequestFrequentlyPlayingArtists(uid);
                    break;
                case RadioSingleStationTab.Suggestions:
                    radio.ResumeResource("suggestion");
                    radio.ResumeResource("artist");
                    radio.RequestSimilarStations(uid);
                    radio.RequestFrequentlyPlayingArtists(uid);
                    break;
            }
        }

        private void OnlyLocalHistory_Click(object sender, RoutedEventArgs e)
        {
            // The history is rebuilt with the station model's current local-only flag.
            radio.RebuildHistoryList(station.ShowOnlyLocalHistoryTracks);
        }
    }
}
