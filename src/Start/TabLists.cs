using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Capture;
using Dialog_API;
using GlobalPlayer;
using SolneTor;

namespace IxroVex.Start
{
    /// <summary>
    /// What each tab view's list does with the shared item display and player bar, as the program's
    /// lists expect of their views: the selected item is shown in the item display, a double-click plays it;
    /// and the joins that more than one view makes: a capture view's sites, a browser's address.
    /// </summary>
    public static class TabLists
    {
        public static void JoinItemDisplay(Selector list, PlayList playList)
        {
            list.SelectionChanged += (s, e) =>
            {
                ItemDisplayData item = PlayList.convertToItemDisplayData(list.SelectedItem);
                if (e.OriginalSource == list && item != null)
                {
                    playList.applyNewSelectionToItemDisplay(item);
                }
            };
            list.MouseDoubleClick += (s, e) =>
            {
                ItemDisplayData item = PlayList.convertToItemDisplayData(list.SelectedItem);
                if (item is LivingItemDisplayData)
                {
                    // Server items are played through the server's current-playing-item answer.
                    ItemDisplayAndPlayerBusinessLogic.Instance.HandleMouseDblClick(item, playList, playList);
                }
                else if (item != null)
                {
                    playList.playObject(item, true);
                }
            };
        }

        /// <summary>
        /// The capture view's sites list shows the data model's sites, again each time the server's
        /// session informations arrive.
        /// </summary>
        public static void JoinSites(ListBox sites, CommonAudioVideoDataModel model)
        {
            sites.ItemsSource = model.getAllSites();
            model.OnSessionInformationsReceived += () => sites.Dispatcher.BeginInvoke(new Action(() =>
            {
                sites.ItemsSource = null;
                sites.ItemsSource = model.getAllSites();
            }));
        }

        /// <summary>
        /// The browser shows the web control data model's address whenever it changes; the action
        /// returned navigates to it now.
        /// </summary>
        public static Action FollowAddress(WebBrowser browser, WebCtrlDataModel model)
        {
            browser.DataContext = model;
            Action navigate = () =>
            {
                string address = model.AddressUrl;
                if (!string.IsNullOrEmpty(address) && browser.Source?.ToString() != address)
                {
                    browser.Navigate(address);
                }
            };
            model.PropertyChanged += (s, e) => browser.Dispatcher.BeginInvoke(navigate);
            return navigate;
        }
    }
}
