/*
 * Dashboard tile view models for WPF binding. GlobalItem wraps a list item and adds a display
 * title, a default tab, and a cover image. The cover is requested on its first read and reaches
 * the binding through a change notification once a subclass supplies it. The other classes are
 * tiles built without a list item (base null) that carry only the text, tab or action they stand
 * for; each marks itself non-selectable, and several also non-playable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using jData;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using ManagedInterfaces;
using IxroVex;

namespace Dashboard
{
    #region GlobalItem
    public class GlobalTextItem : GlobalItem
    {
        public GlobalTextItem(string text, int count) : base(null)
        {
            Text = text;
            // A count above zero gives white at alpha 26 of 255, which is about 10% opacity; a
            // count of zero or below gives dark red.
            Bg = count > 0 ? new SolidColorBrush(Color.FromArgb(26, 255, 255, 255)) : Brushes.DarkRed;
            IsSelectable = false;
            IsPlayable = false;
        }
        public string Text { get; private set; }
        public Brush Bg { get; private set; }
    }

    public class GlobalTabActionItem : GlobalItem
    {
        public enum ActionType
        {
            ImportSpotifyPlaylist
        }
        public GlobalTabActionItem(TormeraTabViews tabType, ActionType action) : base(null)
        {
            TabType = tabType;
            Action = action;
            IsSelectable = false;
        }

        /// <summary>
        /// Builds the import-playlist action item, which is always bound to the Wishlist tab.
        /// </summary>
        public static GlobalTabActionItem createImportSpotifyPlaylistItem()
        {
            return new GlobalTabActionItem(TormeraTabViews.Wishlist, ActionType.ImportSpotifyPlaylist);
        }

        public TormeraTabViews TabType { get; private set; }
        public ActionType Action { get; private set; }
    }

    public class GlobalTopArtistsItem : GlobalItem
    {
        public GlobalTopArtistsItem(TormeraTabViews tab, bool isMusicUniverse) : base(null)
        {
            Tab = tab;
            IsMusicUniverse = isMusicUniverse;
            IsSelectable = false;
            IsPlayable = false;
        }

        public TormeraTabViews Tab { get; private set; }
        public bool IsMusicUniverse { get; private set; }
    }

    public class GlobalConvertItem : GlobalItem
    {
        public enum ActionType
        {
            AddFiles,
            BurnAudiobooks
        }
        public GlobalConvertItem(ActionType action) : base(null)
        {
            Action = action;
            IsSelectable = false;
        }
        public ActionType Action { get; private set; }
    }

    public class GlobalSwitchTabItem : GlobalItem
    {
        public GlobalSwitchTabItem(TormeraTabViews tabType) : base(null)
        {
            TabType = tabType;
            IsSelectable = false;
        }

        public TormeraTabViews TabType { get; private set; }
    }

    public class GlobalCaptureOtherItem : GlobalItem
    {
        public GlobalCaptureOtherItem() : base(null)
        {
            IsSelectable = false;
        }
    }

    public class GlobalMaeCategory : GlobalItem
    {
        /// <summary>
        /// categoryInfo is dereferenced directly, so passing null throws; the default tab is fixed
        /// to MusicZoom and the display title mirrors the category name.
        /// </summary>
        public GlobalMaeCategory(MaeCategoryInfo categoryInfo) : base(null)
        {
            DefaultTab = TormeraTabViews.MusicZoom;
            CategoryInfo = categoryInfo;
            Name = categoryInfo.Name;
            IsMainCategory = categoryInfo.IsMainCategory;

            DisplayTitle = Name;
            IsSelectable = false;
            IsPlayable = false;
        }

        public MaeCategoryInfo CategoryInfo { get; private set; }
        public string Name { get; protected set; }
        public bool IsMainCategory { get; private set; }
    }

    public class GlobalItem : IxroVex.ListItemBase
    {
        private BitmapImage cover = null;
        /// <summary>
        /// Set on the first read of Cover, so a request that yields nothing (cover stays null) is
        /// not repeated on every later binding read.
        /// </summary>
        private bool requestedCover = false;

        public GlobalItem(jData.ListItem listItem) : base(listItem)
        {
            IsPlayable = false;
        }

        public string DisplayTitle { get; protected set; }

        public BitmapImage Cover
        {
            get
            {
                // The flag is raised before the request, so a read of Cover during the request
                // returns without asking again.
                if (null != cover || requestedCover)
                    return cover;
                requestedCover = true;
                requestCoverAsync();
                return cover;
            }
            protected set
            {
                // SetAndNotify raises the change for Cover, which is how an image arriving after
                // the getter returned null reaches the binding.
                this.SetAndNotify(ref cover, value, nameof(Cover));
            }
        }

        /// <summary>
        /// The base does nothing, so items that don't override this keep a null cover.
        /// </summary>
        protected virtual void requestCoverAsync()
        {
        }

        public TormeraTabViews DefaultTab { get; set; }

        public bool IsDefaultTabSearch
        {
            get
            {
                return DefaultTab == TormeraTabViews.Music;
            }
        }

        public bool IsDefaultTabWishes
        {
            get
            {
                return DefaultTab == TormeraTabViews.Wishlist;
            }
        }

        /// <summary>
        /// Copies only the title and the default tab; the cover, the flags and the wrapped list
        /// item stay as the target's constructor set them.
        /// </summary>
        public void copyTo(GlobalItem cloneItem)
        {
            cloneItem.DisplayTitle = DisplayTitle;
            cloneItem.DefaultTab = DefaultTab;
        }
    }
    #endregion
}
