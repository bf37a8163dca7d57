using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IxroVex.TormeraSync;
using ManagedInterfaces;

namespace IxroVex.Start
{
    /// <summary>
    /// The Playlist tab: the synchronised playlists and the selected list's tracks, through the
    /// kernel's playlists synchronizer; re-read after each change and when the program is told that
    /// the lists changed or were merged into another account.
    /// </summary>
    public partial class PlaylistTabView : UserControl
    {
        private readonly PlaylistsSynchronizer synchronizer;

        public PlaylistTabView(StartKernel kernel)
        {
            InitializeComponent();
            synchronizer = kernel.PlaylistsSynchronizer;
            if (Application.Current is App app)
            {
                app.PlaylistsChanged += () => Dispatcher.BeginInvoke(new Action(() => reload(null)));
            }
            reload(null);
        }

        private PlaylistDescription SelectedList => lists.SelectedItem as PlaylistDescription;

        /// <summary>
        /// Shows the lists again, selecting the given one (or the one selected before).
        /// </summary>
        private void reload(string selectUuid)
        {
            selectUuid = selectUuid ?? SelectedList?.GetUUID();
            lists.ItemsSource = synchronizer.Refresh().ToList();
            lists.SelectedItem = lists.Items.Cast<PlaylistDescription>().FirstOrDefault(p => p.GetUUID() == selectUuid);
            showTracks();
        }

        private void showTracks()
        {
            tracks.ItemsSource = SelectedList == null ? null : synchronizer.GetTrackList(SelectedList.GetUUID()).ToList();
        }

        private void Lists_SelectionChanged(object sender, SelectionChangedEventArgs e) { showTracks(); }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            string name = NamePrompt.Ask(this, "New playlist", string.Empty);
            if (name != null)
            {
                reload(synchronizer.AddNew(name, new List<PlaylistEntry>()));
            }
        }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            PlaylistDescription list = SelectedList;
            string name = list == null ? null : NamePrompt.Ask(this, "Rename playlist", list.Name);
            if (name != null)
            {
                synchronizer.Rename(list.GetUUID(), name);
                reload(null);
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedList != null)
            {
                synchronizer.Delete(SelectedList.GetUUID());
                reload(null);
            }
        }

        // The target of a playlist move is the position it goes before.
        private void ListUp_Click(object sender, RoutedEventArgs e) { moveList(lists.SelectedIndex - 1); }
        private void ListDown_Click(object sender, RoutedEventArgs e) { moveList(lists.SelectedIndex + 2); }

        private void moveList(int target)
        {
            if (SelectedList != null && target >= 0 && target <= lists.Items.Count)
            {
                synchronizer.movePlaylists(new List<string> { SelectedList.GetUUID() }, target);
                reload(null);
            }
        }

        private void TrackUp_Click(object sender, RoutedEventArgs e) { moveTrack(-1); }
        private void TrackDown_Click(object sender, RoutedEventArgs e) { moveTrack(1); }

        /// <summary>
        /// A track moves by one: it is removed, and an entry of the same list is inserted at its new
        /// position (an entry carries nothing but its list).
        /// </summary>
        private void moveTrack(int offset)
        {
            PlaylistEntry entry = tracks.SelectedItem as PlaylistEntry;
            int position = tracks.SelectedIndex + offset;
            if (entry != null && position >= 0 && position < tracks.Items.Count)
            {
                synchronizer.RemoveTracks(new[] { entry });
                synchronizer.InsertTracks(new[] { new PlaylistEntry { PlaylistId = entry.PlaylistId } }, position);
                reload(null);
                tracks.SelectedIndex = position;
            }
        }

        private void RemoveTracks_Click(object sender, RoutedEventArgs e)
        {
            synchronizer.RemoveTracks(tracks.SelectedItems.Cast<PlaylistEntry>().ToList());
            reload(null);
        }
    }
}
