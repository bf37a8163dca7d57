using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GlobalPlayer;
using Podcast;

namespace IxroVex.Start
{
    /// <summary>
    /// The Podcasts tab: the podcast business logic's list and breadcrumbs, search, home and back,
    /// and its subscription, favourite, pin and download actions on the selected rows.
    /// </summary>
    public partial class PodcastTabView : UserControl, IBroadcastTabView
    {
        private readonly PodcastBusinessLogic logic;
        // A server list: selecting, playing, next and previous go through the server's item display.
        private readonly PlayList playList = new PlayList { IsTormeraServerList = true };

        public PodcastTabView(StartKernel kernel)
        {
            InitializeComponent();
            logic = kernel.PodcastComponent.getBusinessLogic();
            DataContext = logic.DataModel;
            logic.setListBox(list);
            logic.setPlaylist(playList);
            playList.setLivingItemSetter(logic);
            // Added before the item display's handler, so a navigating double-click is not also played.
            list.MouseDoubleClick += List_MouseDoubleClick;
            TabLists.JoinItemDisplay(list, playList);
            Loaded += View_Loaded;
        }

        /// <summary>
        /// The home list is asked for when the tab is first shown (the business logic asks for it
        /// itself only when the internet comes back).
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= View_Loaded;
            if ((logic.DataModel.CurrentListData?.Count ?? 0) == 0)
            {
                logic.doServerRequest(ServerRequestType.home);
            }
        }

        private List<PodcastItem> SelectedPodcasts => list.SelectedItems.OfType<PodcastItem>().ToList();
        private List<PodcastGUIItemBase> SelectedRows => list.SelectedItems.OfType<PodcastGUIItemBase>().ToList();

        /// <summary>
        /// A label or a podcast opens its page (a podcast's page lists its episodes); an episode is
        /// played by the item display's handler.
        /// </summary>
        private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            object item = list.SelectedItem;
            if (item is BroadcastLabelItem || (item is PodcastItem podcast && !podcast.IsEpisode))
            {
                logic.doServerRequest(ServerRequestType.navigate, item);
                e.Handled = true;
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e) { logic.NavigateBack(); }
        private void Home_Click(object sender, RoutedEventArgs e) { logic.doServerRequest(ServerRequestType.home); }
        private void Search_Click(object sender, RoutedEventArgs e) { logic.doServerRequest(ServerRequestType.search); }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                logic.doServerRequest(ServerRequestType.search);
            }
        }

        private void Breadcrumb_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as BreadcrumbItem)?.OnClicked();
        }

        private void ToggleSubscribeDetail_Click(object sender, RoutedEventArgs e) { logic.toggleSubscribeDetailView(); }

        private void Subscribe_Click(object sender, RoutedEventArgs e)
        {
            List<PodcastItem> podcasts = SelectedPodcasts;
            if (podcasts.Count > 0)
            {
                logic.subscribeItems(podcasts);
            }
        }

        // The podcasts stay favourites, as the podcast page's unsubscribe keeps them.
        private void Unsubscribe_Click(object sender, RoutedEventArgs e)
        {
            List<PodcastItem> podcasts = SelectedPodcasts;
            if (podcasts.Count > 0)
            {
                logic.unSubscribeItems(podcasts, true);
            }
        }

        private void Favourite_Click(object sender, RoutedEventArgs e) { setFavourite(true); }
        private void Unfavourite_Click(object sender, RoutedEventArgs e) { setFavourite(false); }

        private void setFavourite(bool favourite)
        {
            List<PodcastItem> podcasts = SelectedPodcasts;
            if (podcasts.Count > 0)
            {
                logic.setFavorState(podcasts, favourite);
            }
        }

        /// <summary>
        /// A selected pinnable label is pinned or unpinned, else the current view when it can be.
        /// </summary>
        private void Pin_Click(object sender, RoutedEventArgs e)
        {
            BroadcastLabelItem label = list.SelectedItem as BroadcastLabelItem;
            if (label != null && label.Is_Pinnable)
            {
                logic.pinUnpinCurrentViewOrLabel(label.ItemID, !label.Is_Pinned);
            }
            else if (logic.DataModel.IsPinButtonEnabled)
            {
                logic.pinUnpinCurrentViewOrLabel(null, logic.DataModel.PinnedButtonState != 1);
            }
        }

        private void Record_Click(object sender, RoutedEventArgs e) { record(false); }
        private void RecordAsAudio_Click(object sender, RoutedEventArgs e) { record(true); }

        private void record(bool asAudio)
        {
            List<PodcastGUIItemBase> rows = SelectedRows;
            if (rows.Count > 0)
            {
                logic.recordItems(rows, asAudio);
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            List<PodcastGUIItemBase> rows = SelectedRows;
            if (rows.Count > 0)
            {
                logic.stopItems(rows);
            }
        }

        private void AutoUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked == true)
            {
                logic.StopAutoUpdate();
            }
            else
            {
                logic.ContinueAutoUpdate();
            }
        }

        /// <summary>
        /// The business logic hands over the episode to select before it shows the new list, so the
        /// selection is made once the list is in.
        /// </summary>
        public void setSelectedItem(object item)
        {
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
            Dispatcher.BeginInvoke(new Action(() => list.Focus()));
        }
    }
}
