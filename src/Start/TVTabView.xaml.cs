/*
 * Connects the TV business logic and its data model to the tab's controls. The constructor binds
 * the model and fills the combo boxes, and it joins the programme list to the shared item display.
 * A user choice is written into the model first, and then the logic is asked to navigate in the
 * same view or to make a server request. The logic answers by changing the model. A change of
 * LeftViewItems rebuilds the left list, and the model's IsLeftViewSelectionChangeHandlingAllowed
 * flag decides whether the left list's selection events start navigation. Programme actions go
 * either to the logic or to TVProgramsPlayer.Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GlobalPlayer;
using Microsoft.Win32;
using TVPrograms;

namespace IxroVex.Start
{
    /// <summary>
    /// The TV tab: the TV business logic's list, breadcrumbs and left side (channels, genres or
    /// times), its country, order and minimal duration, search, home and back, favourites, downloads,
    /// play and record in the browser or the internal player, and the import of the user's stations.
    /// </summary>
    public partial class TVTabView : UserControl, IBroadcastTabView
    {
        /// <summary>
        /// Every request from this tab goes through the logic, and `model` is the logic's own
        /// DataModel, so the two always describe the same state.
        /// </summary>
        private readonly TVProgramsBusinessLogic logic;
        private readonly TVProgramsDataModel model;
        // A server list: selecting, playing, next and previous go through the server's item display.
        private readonly PlayList playList = new PlayList { IsTormeraServerList = true };

        public TVTabView(StartKernel kernel)
        {
            InitializeComponent();
            logic = kernel.TVComponent.getBusinessLogic();
            model = logic.DataModel;
            DataContext = model;
            importPanel.DataContext = logic.UserTVImporterDataModel;
            countryBox.ItemsSource = model.TvCountries;
            orderBox.ItemsSource = Enum.GetValues(typeof(ItemsOrderType));
            filterBox.ItemsSource = Enum.GetValues(typeof(LeftViewFilterType));
            // The minimal-duration controls start from the values the logic holds, not from the
            // data model.
            useMinimalDuration.IsChecked = logic.getUseMinimalDurationFilter();
            minimalDuration.Text = logic.getMinimalDuration().ToString();
            model.PropertyChanged += Model_PropertyChanged;
            // The subscription above only catches later changes, so the items already in the model
            // are shown here once.
            showLeftViewItems();
            playList.setLivingItemSetter(logic);
            // Added before the item display's handler, so a navigating double-click is not also played.
            list.MouseDoubleClick += List_MouseDoubleClick;
            TabLists.JoinItemDisplay(list, playList);
            Loaded += View_Loaded;
        }

        /// <summary>
        /// The countries and the home list are asked for when the tab is first shown.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded again each time the control re-enters the visual tree, so
            // unsubscribing keeps the countries and home requests to the first showing.
            Loaded -= View_Loaded;
            logic.RefreshCountries();
            // A null list counts as empty, so the home list is asked for only when there is
            // nothing to show yet.
            if ((model.CurrentListData?.Count ?? 0) == 0)
            {
                logic.doServerRequest(ServerRequestType.home);
            }
        }

        /// <summary>
        /// Only a new LeftViewItems set matters here; every other property reaches the controls
        /// through bindings.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TVProgramsDataModel.LeftViewItems))
            {
                showLeftViewItems();
            }
        }

        /// <summary>
        /// The left side shows the server's items and selection; the business logic turns the
        /// handling of selection changes off while it builds them, and it is turned on again once
        /// they are shown.
        /// </summary>
        private void showLeftViewItems()
        {
            leftList.ItemsSource = model.LeftViewItems;
            // While the flag is still off, the SelectionChanged events raised by this Clear and
            // the Adds below return early in LeftList_SelectionChanged, so they cannot overwrite
            // the items' IsSelected.
            leftList.SelectedItems.Clear();
            foreach (TVProgramsLeftViewItem item in model.LeftViewItems.Where(i => i.IsSelected))
            {
                leftList.SelectedItems.Add(item);
            }
            // The flag is turned on only after the server's selection has been restored, so from
            // now on only the user's changes start navigation.
            model.IsLeftViewSelectionChangeHandlingAllowed = true;
        }

        private void LeftList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!model.IsLeftViewSelectionChangeHandlingAllowed)
            {
                return;
            }
            // The control's selection is copied onto every item. For example, with two genres
            // selected, both get IsSelected true and all others get false, and navigateInSameView
            // then requests the list for that selection.
            foreach (TVProgramsLeftViewItem item in model.LeftViewItems)
            {
                item.IsSelected = leftList.SelectedItems.Contains(item);
            }
            logic.navigateInSameView();
        }

        private void Filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection equal to the model's current filter is skipped, so choosing the same
            // filter again starts no request. A filter change goes through changeFilterType, not
            // navigateInSameView.
            if (filterBox.SelectedItem is LeftViewFilterType filter && filter != model.CurrentLeftViewFilter)
            {
                model.CurrentLeftViewFilter = filter;
                logic.changeFilterType();
            }
        }

        private void OwnStations_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, and an indeterminate state counts as not checked.
            model.IsFavoritesSelected = ((CheckBox)sender).IsChecked == true;
            logic.navigateInSameView();
        }

        private void Country_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string code = countryBox.SelectedValue as string;
            // SelectedValue is null when nothing is selected. The comparison ignores case, so "de"
            // and "DE" count as the same country and do not navigate again.
            if (code != null && !string.Equals(code, model.CurrentTvCountryCode, StringComparison.OrdinalIgnoreCase))
            {
                model.CurrentTvCountryCode = code;
                logic.navigateInSameView();
            }
        }

        private void Order_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // As with the filter, choosing the order already in the model starts no request.
            if (orderBox.SelectedItem is ItemsOrderType order && order != model.CurrentItemOrderType)
            {
                model.CurrentItemOrderType = order;
                logic.navigateInSameView();
            }
        }

        /// <summary>
        /// A length that is not a number keeps the one set before.
        /// </summary>
        private void MinimalDuration_Changed(object sender, RoutedEventArgs e)
        {
            int minutes;
            // For example, if the text is "abc" and the logic holds 30, the box is reset to "30"
            // and 30 is sent.
            if (!int.TryParse(minimalDuration.Text, out minutes))
            {
                minutes = logic.getMinimalDuration();
                minimalDuration.Text = minutes.ToString();
            }
            // The checkbox state is sent together with the minutes each time, so ticking the box
            // also goes through this handler's path.
            logic.setMinimalDurationValues(minutes, useMinimalDuration.IsChecked == true);
        }

        private void MinimalDuration_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter applies the typed length at once through the same handler.
                MinimalDuration_Changed(sender, e);
            }
        }

        /// <summary>
        /// A label opens its list; a programme or an episode is played by the item display's handler.
        /// </summary>
        private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only labels navigate here. Any other item is left to the item display's handler.
            if (list.SelectedItem is BroadcastLabelItem)
            {
                logic.doServerRequest(ServerRequestType.navigate, list.SelectedItem);
                // Marking the event handled makes WPF skip the item display's double-click handler
                // that was added later on the same list.
                e.Handled = true;
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e) { logic.navigateBack(); }
        private void Home_Click(object sender, RoutedEventArgs e) { logic.doServerRequest(ServerRequestType.home); }
        private void Search_Click(object sender, RoutedEventArgs e) { logic.doServerRequest(ServerRequestType.search); }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                logic.doServerRequest(ServerRequestType.search);
            }
        }

        /// <summary>
        /// The breadcrumb item comes from the clicked element's DataContext; if any link in that
        /// chain is null, nothing happens.
        /// </summary>
        private void Breadcrumb_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as BreadcrumbItem)?.OnClicked();
        }

        private void Episodes_Click(object sender, RoutedEventArgs e)
        {
            // A navigate request with a programme as its argument asks the server for that
            // programme's list.
            if (list.SelectedItem is TVProgramItem)
            {
                logic.doServerRequest(ServerRequestType.navigate, list.SelectedItem);
            }
        }

        private void ProgramFavourite_Click(object sender, RoutedEventArgs e)
        {
            // This acts on the logic's current programme, not on the list's selection.
            logic.setFavorStateForCurrentProgram(((CheckBox)sender).IsChecked == true);
        }

        /// <summary>
        /// A new list is built on each read. Labels and every other non-programme entry are
        /// dropped, so a selection made up only of labels gives an empty list.
        /// </summary>
        private List<TVProgramItem> SelectedPrograms => list.SelectedItems.OfType<TVProgramItem>().ToList();

        private void Favourite_Click(object sender, RoutedEventArgs e) { setFavourite(true); }
        private void Unfavourite_Click(object sender, RoutedEventArgs e) { setFavourite(false); }

        private void setFavourite(bool favourite)
        {
            List<TVProgramItem> programs = SelectedPrograms;
            // With no programmes selected, nothing is sent to the logic. The same holds for
            // recording and stopping below.
            if (programs.Count > 0)
            {
                logic.setFavorState(programs, favourite);
            }
        }

        private void Record_Click(object sender, RoutedEventArgs e)
        {
            List<TVProgramItem> programs = SelectedPrograms;
            if (programs.Count > 0)
            {
                logic.startItems(programs);
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            List<TVProgramItem> programs = SelectedPrograms;
            if (programs.Count > 0)
            {
                logic.stopItems(programs);
            }
        }

        private void PlayInBrowser_Click(object sender, RoutedEventArgs e)
        {
            // The player actions use the single SelectedItem, which in a multi-selection is the
            // first item selected. The logic's record and stop use the whole selection.
            if (list.SelectedItem is TVProgramItem program)
            {
                TVProgramsPlayer.Instance.playInBrowser(program);
            }
        }

        private void RecordInPlayer_Click(object sender, RoutedEventArgs e)
        {
            if (list.SelectedItem is TVProgramItem program)
            {
                TVProgramsPlayer.Instance.startRecordingInPlayer(program);
            }
        }

        private void RecordViaBrowser_Click(object sender, RoutedEventArgs e)
        {
            if (list.SelectedItem is TVProgramItem program)
            {
                TVProgramsPlayer.Instance.recordViaBrowser(program);
            }
        }

        /// <summary>
        /// Stopping takes no item; the player decides which recording ends.
        /// </summary>
        private void StopRecording_Click(object sender, RoutedEventArgs e) { TVProgramsPlayer.Instance.stopRecording(); }

        /// <summary>
        /// The stations of the file the user chooses are added one by one; the progress shows below.
        /// </summary>
        private async void Import_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Title = "Import stations", Filter = "Station lists (*.xml)|*.xml|All files (*.*)|*.*" };
            // ShowDialog returns true only on confirmation; false or null ends the import before
            // anything changes.
            if (dialog.ShowDialog(Window.GetWindow(this)) != true)
            {
                return;
            }
            // The button stays disabled while the import is awaited, so a second import cannot
            // start, and the finally block enables it again even after an error.
            importButton.IsEnabled = false;
            try
            {
                // The "validate" checkbox is read once, when the import starts.
                await logic.ImportAsync(dialog.FileName, validateStations.IsChecked == true);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
            {
                // Only read errors of these three types are shown to the user.
                MessageBox.Show(Window.GetWindow(this), "The file could not be read: " + ex.Message, "Import stations");
            }
            finally
            {
                importButton.IsEnabled = true;
            }
        }

        private async void CancelImport_Click(object sender, RoutedEventArgs e)
        {
            await logic.CancelAsync();
        }

        public void setSelectedItem(object item)
        {
            // The selection is queued on the control's dispatcher, so it can be set from another
            // thread and takes effect after the work already queued. A null item clears the
            // selection without scrolling.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                list.SelectedItem = item;
                if (item != null)
                {
                    list.ScrollIntoView(item);
                }
            }));
        }

        public void focus()
        {
            // Focusing is queued the same way, so it also happens on the dispatcher thread.
            Dispatcher.BeginInvoke(new Action(() => list.Focus()));
        }
    }
}
