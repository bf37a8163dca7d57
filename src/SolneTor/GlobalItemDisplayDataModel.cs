/*
 * A single shared model of the item currently shown in the item display. setDisplayItemNEW swaps
 * the item and moves the PropertyChanged subscription to it. It then refreshes the accent colours,
 * raises ItemDisplayContentChanged and tells the player controls. Edit mode changes the minimum
 * heights of the grids and may ask the UI to resize through an action that callers register. The
 * next/previous button state is stored here and passed on to the current playlist.
 */
using System;
using System.ComponentModel;
using System.Windows;
using IxroVex;
using FFTrim;
using GlobalPlayer;
using ManagedInterfaces;
using BelsaTra.RSControls;
using BelsaTra.Utils;
using FFTrim.FFProperty;
using FFTrim.Events;

namespace SolneTor
{
    public class GlobalItemDisplayDataModel : BindableObject
    {
        #region singleton
        static GlobalItemDisplayDataModel()
        {
            // noSelectionItem must exist before Instance is built, because the instance field
            // initializer copies it into currentDisplayItem; in the other order the current item
            // would start as null.
            noSelectionItem = new NoSelectionItem();
            Instance = new GlobalItemDisplayDataModel();
        }
        private GlobalItemDisplayDataModel()
        {
            // Created once, so the same delegate can later be unsubscribed from the old item.
            ehPropertyChanged = new PropertyChangedEventHandler(currentDisplayItem_PropertyChanged);
        }
        #endregion


        //
        // members
        ////
        private static ItemDisplayData noSelectionItem;
        private ItemDisplayData         currentDisplayItem = noSelectionItem;
        private PropertyChangedEventHandler ehPropertyChanged;
        private bool                    isEditMode = false;
        private bool                    isAnyTagModified = false;
        private double                  currentHeight = 0;                  // this is the desired height of the item display

        //
        // properties
        ////
        public ItemDisplayData EmptyItem { get { return noSelectionItem; } }
        public static GlobalItemDisplayDataModel    Instance { get; private set; }
        public PlayList                 CurrentDisplayList { get; set; }
        public void replacePlaylists(PlayList oldPlaylist, PlayList newPlaylist)
        {
            if (CurrentDisplayList == oldPlaylist)
            {
                CurrentDisplayList = newPlaylist;
            }
        }

        public bool setDisplayItemNEW(ItemDisplayData newItem)
        {
            bool res = false;
            // Null is mapped to the placeholder, so currentDisplayItem is never null.
            if (newItem == null)
                newItem = noSelectionItem;

            // Returns true only when the item really changes; passing the current item again
            // raises nothing.
            if (currentDisplayItem != newItem)
            {
                res = true;
                // The placeholder is never subscribed at first, and removing a handler that was
                // never added does nothing.
                currentDisplayItem.PropertyChanged -= ehPropertyChanged;
                currentDisplayItem = newItem;
                Notify("CurrentDisplayItem");
                UpdateAccentColorBrushes();
                ItemDisplayContentChanged?.Invoke(this, new EventArgs());
                // update
                GlobalPlayerControlsDataModel.Instance.onDisplayOrPlayingItemChanged();

                // Subscribing last means property changes made by the notification handlers above
                // are not forwarded a second time.
                currentDisplayItem.PropertyChanged += ehPropertyChanged;
            }

            return res;
        }

        public ItemDisplayData CurrentDisplayItem { get { return currentDisplayItem; } }

        void currentDisplayItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change raises ItemDisplayContentChanged, but only a picture change
            // recomputes the accent colours.
            if (e.PropertyName == "PrimaryPicturePath" || e.PropertyName=="PrimaryPicture")
                UpdateAccentColorBrushes();
            ItemDisplayContentChanged?.Invoke(this, new EventArgs());
        }

        public bool IsEditMode
        {
            get { return isEditMode; }
            set
            {
                if (isEditMode != value)
                {
                    isEditMode = value;
                    Notify("IsEditMode");
                    Notify("MinHeightForMainWndGrids_MP");
                    Notify("MinHeightForMainWndGrids_TAB");

                    // Instance is this same object; the new minimum height goes to the player
                    // controls before the resize request.
                    GlobalPlayerControlsDataModel.Instance.UpdateItemDisplayOnlyWindowMinHeightBecauseOfEditing(Instance.MinHeightForItemDisplayOnly);
                    adjustItemDisplayHeight();
                }
            }
        }

        public bool IsAnyTagModified
        { 
            get { return isAnyTagModified; }
            set { SetAndNotify(ref isAnyTagModified, value); }
        }

        public double CurrentHeight
        {
            get { return currentHeight; }
            // Stored without a notification; CanEdit reads it.
            set { if (value != currentHeight) currentHeight = value; }
        }

        //
        // 'Edit' related properties
        ////
        #region Edit properties
        const double dEditingModeTaskbarHeight                        = 40;
        /// <summary>
        /// Sums to 40+40+40+40+35 = 195, the same as dMyMinHeightForEditing.
        /// </summary>
        const double dEditingMinHeightForTheGridsInMainWnd     = dEditingModeTaskbarHeight + 40 +  40 +  40 +  35;      //  title + tag(s) + album + WNP + spacing
        const double dReadOnlyMinHeightForTheGridsInMainWnd_MP = 50;      // qualityinfo
        const double dReadOnlyMinHeightForTheGridsInMainWnd_TAB = 50;      // qualityinfo
        const double dEditingMinHeightForItemDisplayOnly       = 345;
        const double dReadOnlyMinHeightForItemDisplayOnly      = 170;
        const double dMyMinHeightForEditing                    = 195;


        public double MinHeightEditing
        {
            get { return dMyMinHeightForEditing; }
        }

        public double MinHeightForMainWndGrids_MP
        {
            get { return IsEditMode ? dEditingMinHeightForTheGridsInMainWnd : dReadOnlyMinHeightForTheGridsInMainWnd_MP; }
        }
        public double MinHeightForMainWndGrids_TAB
        {
            get { return IsEditMode ? dEditingMinHeightForTheGridsInMainWnd : dReadOnlyMinHeightForTheGridsInMainWnd_TAB; }
        }

        /// <summary>
        /// Edit mode gives 85+345 = 430 and read-only mode gives 85+170 = 255.
        /// </summary>
        public double MinHeightForItemDisplayOnly
        {
            get
            {
                int spacing = 85;
                return spacing + (IsEditMode ? dEditingMinHeightForItemDisplayOnly : dReadOnlyMinHeightForItemDisplayOnly);
            }
        }

        public bool CanEdit()
        {
            // The checks short-circuit in order, so WillIncreaseItemDisplayHeight, which may post
            // a resize, runs only when the display is not editing and is shorter than 195.
            return IsEditMode || CurrentHeight >= dMyMinHeightForEditing || WillIncreaseItemDisplayHeight();
        }

        public System.Action actionAdjustItemDisplayHeight = null;
        /// <summary>
        /// True means a resize was queued on the UI dispatcher, not that it has finished; without a
        /// registered action nothing happens and the result is false.
        /// </summary>
        public bool adjustItemDisplayHeight()
        {
            if (actionAdjustItemDisplayHeight != null)
            {
                UIDispatcher.BeginInvoke(actionAdjustItemDisplayHeight);
                return true;
            }
            return false;
        }

        private bool WillIncreaseItemDisplayHeight()
        {
            // A resize is only attempted when the display is embedded in the main page or a tab
            // and at least 195 of height is available there.
            if (MainWndStatus.Instance.ItemDisplayPosition == MainWndStatus.eItemDisplayPosition.MainPage ||
                MainWndStatus.Instance.ItemDisplayPosition == MainWndStatus.eItemDisplayPosition.Tab)
            {
                if (MainWndStatus.Instance.MaxHeightAvailableForEmbeddedItemDisplay >= dMyMinHeightForEditing)
                {
                    if (adjustItemDisplayHeight())
                        return true;
                }
            }
            return false;
        }


        private string message_EditModeIsNotPossible = "Edit mode is not possible, please resize!";
        public void setMessage_CannotEnterEditMode(string value)
        {
            message_EditModeIsNotPossible = value;
        }
        public void displayMessage_CannotEnterEditMode()
        {
            // Shown over the main window with its title as the caption;
            // setMessage_CannotEnterEditMode can replace the text.
            MessageBox.Show(Application.Current.MainWindow, message_EditModeIsNotPossible, Application.Current.MainWindow.Title);
        }

        #endregion


        public event EventHandler ItemDisplayContentChanged;
        private void UpdateAccentColorBrushes()
        {
            // The lambda reads currentDisplayItem when it runs, not when it is posted, so after
            // quick switches it uses the latest item. A picture path takes precedence over the
            // picture itself.
            UIDispatcher.BeginInvoke(new System.Action(() =>
            {
                if (currentDisplayItem.PrimaryPicturePath != null)
                {
                    SkinHelper.UpdateImageAccentColorBrushes(
                        ct => RSControls.DominantColorHelper.GetDominantColor(ct, currentDisplayItem.PrimaryPicturePath));
                }
                else
                {
                    SkinHelper.UpdateImageAccentColorBrushes(
                        ct => RSControls.DominantColorHelper.GetDominantColor(ct, currentDisplayItem.PrimaryPicture));
                }
            }));
        }

        #region Prev/Next/shuffle buttons
        public bool IsNextEnabled { get; private set; }
        public bool IsPrevEnabled { get; private set; }

        public void UpdateNext_Prev(bool next, bool prev)
        {
            IsNextEnabled = next;
            IsPrevEnabled = prev;
            // Requires CurrentDisplayList to be set. The flags are stored without a change
            // notification.
            CurrentDisplayList.updateNextAndPrevButtonsStateFromServerResponse(IsNextEnabled, IsPrevEnabled);
        }
        #endregion
    }
}
