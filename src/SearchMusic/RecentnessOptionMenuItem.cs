/*
 * Builds the entries of a recentness dropdown menu. The predefined options (hot tracks, popular,
 * evergreens, a disabled time header, current charts, a separator) are created once in the static
 * constructor and fetched with getItem, while year, month and decade items are generated on
 * demand. Each instance carries the text shown and the RequestParam string a search sends.
 * getMenuItem turns an instance into a WPF Separator or MenuItem and wires clicks to the caller's
 * action, which receives the clicked instance.
 */
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SearchMusic
{
    /// <summary>
    /// MenuItem for SearchFlexiCastOptions
    /// contains DisplayText and RequestParam
    /// </summary>
    public class RecentnessOptionMenuItem
    {
        #region public methods

        /// <summary>
        /// Retrieves MenuItem to put to DropDownOptionsMenuButton control. 
        /// </summary>
        /// <param name="menuClickAction">Method to be called when a menu item is clicked</param>
        /// <returns></returns>
        public object getMenuItem(Action<RecentnessOptionMenuItem> menuClickAction)
        {
            // A separator ignores the action and every other field; its text and param are null.
            if(IsSeparator)
            {
                return new Separator();
            }
            else
            {
                MenuItem mi = new MenuItem();
                mi.Header = DisplayText;
                // Year and month items (IsTimePeriod) show no icon even when they have one, so
                // only regular options and the current-charts item ("year_now") display IconImg
                // here.
                if (!IsTimePeriod || RequestParam == "year_now")
                {
                    mi.Icon = IconImg;
                }
                mi.IsEnabled = !IsDisabled;

                // Only the time header gets this style; it is also disabled, so it works as a
                // caption above the time options.
                if (IsTimeHeaderItem)
                {
                    mi.Style = GUIUtils.GetResource("RecentnessOptions_TimeHeader_MenuItemTemplate") as Style;
                }

                // A decade item that has a submenu gets no click handler of its own; only its year
                // children call the action.
                if (SubmenuItems == null)
                {
                    // The action receives this instance, so a handler reads RequestParam from it,
                    // e.g. "0.5" for the popular option.
                    mi.Click += (a, b) => menuClickAction(this);
                }
                else
                {
                    foreach(RecentnessOptionMenuItem submi in SubmenuItems)
                    {
                        MenuItem smi = new MenuItem();
                        smi.Icon = submi.IconImg;
                        smi.Header = submi.DisplayText;
                        // In C# 5 and later each iteration's submi is a fresh variable, so every
                        // handler passes its own year item. Submenu icons are set here whatever
                        // IsTimePeriod says.
                        smi.Click += (a, b) => menuClickAction(submi);
                        mi.Items.Add(smi);
                    }
                }

                return mi;
            }
        }
        #endregion

        #region public properties

        /// <summary>
        /// Name displayed in MenuItem
        /// </summary>
        public string DisplayText { get; private set; }
        /// <summary>
        /// Parameter, passed in UploadXml when WebpageName == Search_M
        /// </summary>
        public string RequestParam { get; private set; }
        #endregion

        #region private fields
        /// <summary>
        /// Set by setBitmapImage; stays null when the resource is missing or is not a BitmapImage.
        /// </summary>
        public Image IconImg { get; private set; } = null;
        public bool IsTimePeriod { get; private set; } = false;//if true => ignore usage of the IconImg property

        private bool IsTimeHeaderItem = false;
        private bool IsDisabled = false;
        private bool IsSeparator = false;
        /// <summary>
        /// Filled only for decade items by GetLastYearsByDecades_RecentnessOption; null marks a
        /// clickable leaf item.
        /// </summary>
        private List<RecentnessOptionMenuItem> SubmenuItems = null;
        #endregion

        #region private methods
        /// <summary>
        /// Creates the predefined item of the given type
        /// </summary>
        /// <param name="itemType">Type of the predefined item</param>
        private RecentnessOptionMenuItem(RecentnessMenuItemType itemType)
        {
            // An enum value with no case here yields an item whose text, param and icon stay null.
            switch(itemType)
            {
                case RecentnessMenuItemType.Separator:
                    IsSeparator = true;
                    break;
                case RecentnessMenuItemType.HotTrack:
                    DisplayText = GUIUtils.GetStringResource("Recentness_Option_ContextMenu_LatestHotTracks");
                    RequestParam = "1.0";
                    setBitmapImage(GUIUtils.GetResource("ic_artistBrowser_hot") as BitmapImage);
                    break;
                case RecentnessMenuItemType.Popular:
                    DisplayText = GUIUtils.GetStringResource("Recentness_Option_ContextMenu_PopularTheseTimes");
                    RequestParam = "0.5";
                    setBitmapImage(GUIUtils.GetResource("ic_artistBrowser_heart") as BitmapImage);
                    break;
                case RecentnessMenuItemType.Evergreen:
                    DisplayText = GUIUtils.GetStringResource("Recentness_Option_ContextMenu_AllTimeEvergreens");
                    RequestParam = "0.0";
                    setBitmapImage(GUIUtils.GetResource("ic_artistBrowser_evergreen") as BitmapImage);
                    break;
                // The header has no RequestParam, is disabled and uses the header style, so it
                // cannot start a search.
                case RecentnessMenuItemType.TimeHeader:
                    DisplayText = GUIUtils.GetStringResource("Recentness_Option_ContextMenu_Appeared");
                    setBitmapImage(GUIUtils.GetResource("ic_artistBrowser_time") as BitmapImage);
                    IsDisabled = true;
                    IsTimeHeaderItem = true;
                    break;
                case RecentnessMenuItemType.TopCharts:
                    DisplayText = GUIUtils.GetStringResource("Recentness_Option_ContextMenu_CurrentCharts");
                    RequestParam = "year_now";
                    IsTimePeriod = true;
                    setBitmapImage(GUIUtils.GetResource("ic_artistBrowser_hot") as BitmapImage);
                    break;
            }
        }
        /// <summary>
        /// Used for generated year and month items; the predefined items come from the enum
        /// constructor above.
        /// </summary>
        private RecentnessOptionMenuItem(string displayText, string reqParam, BitmapImage bi, bool isTimePeriod)
        {
            DisplayText = displayText;
            RequestParam = reqParam;
            IsTimePeriod = isTimePeriod;
            setBitmapImage(bi);
        }
        private void setBitmapImage(BitmapImage bi)
        {
            // A null image leaves IconImg null, and the menu item then shows no icon.
            if(bi != null)
            {
                IconImg = new Image();
                IconImg.Source = bi;
            }
        }
        /// <summary>
        /// For example, 2019 gives the text "2019" and the param "year_2019", with no icon.
        /// </summary>
        private static RecentnessOptionMenuItem CreateYearOptionItem(int year)
        {
            return new RecentnessOptionMenuItem(string.Format("{0}", year), string.Format("year_{0}", year), null, true);
        }

        /// <summary>
        /// Holds one shared instance per enum value. The static constructor replaces this initial
        /// dictionary and fills it before any getItem call can run.
        /// </summary>
        private static Dictionary<RecentnessMenuItemType, RecentnessOptionMenuItem> allItems = new Dictionary<RecentnessMenuItemType, RecentnessOptionMenuItem>();

        /// <summary>
        /// Static constructor - initialize all items
        /// </summary>
        static RecentnessOptionMenuItem()
        {
            allItems = new Dictionary<RecentnessMenuItemType, RecentnessOptionMenuItem>();
            // Every enum member, Separator included, gets exactly one item, so repeated
            // getMenuItem calls on a predefined option always wrap the same instance.
            foreach (RecentnessMenuItemType itemType in Enum.GetValues(typeof(RecentnessMenuItemType)))
            {
                allItems[itemType] = new RecentnessOptionMenuItem(itemType);
            }
        }

        /// <summary>
        /// Returns the predefined item of the given type
        /// </summary>
        /// <returns>The instance of RecentnessOptionMenuItem for the given type</returns>
        public static RecentnessOptionMenuItem getItem(RecentnessMenuItemType itemType)
        {
            // Throws KeyNotFoundException for a value outside the enum, such as an arbitrary
            // integer cast to it.
            return allItems[itemType];
        }

        /// <summary>
        /// Returns list of last x years for year selection
        /// </summary>
        /// <param name="count">count of last years needed</param>
        /// <returns>list of last x year</returns>
        public static List<RecentnessOptionMenuItem> GetLastYears_RecentnessOption(int count = 5)
        {
            var result = new List<RecentnessOptionMenuItem>();
            // Newest first: with count 5 in 2024 this yields 2024 down to 2020. A count of 0 or
            // less yields an empty list.
            for (int i = DateTime.Now.Year; i > DateTime.Now.Year - count; i--)
            {
                result.Add(CreateYearOptionItem(i));
            }
            return result;
        }

        /// <summary>
        /// Returns list of last x months for month selection
        /// </summary>
        /// <param name="count">count of last months needed</param>
        /// <returns>list of last x months</returns>
        public static List<RecentnessOptionMenuItem> GetLastMonths_RecentnessOption(DateTime? currentChartMonth, int count = 12)
        {
            var result = new List<RecentnessOptionMenuItem>();
            // A null month yields an empty list, and the given month itself is never included.
            if (currentChartMonth != null)
            {
                int i = 1;
                while (i <= count)
                {
                    DateTime date = (DateTime)currentChartMonth;
                    // Counts back from the given month: from month 3 of 2024 with count 12 this
                    // yields month 2 of 2024 down to month 3 of 2023. Labels use the current
                    // culture's month name, and params look like "year_2024_month_2", with the
                    // month not padded.
                    DateTime newDate = date.AddMonths(-i);
                    result.Add(new RecentnessOptionMenuItem(string.Format("{0} {1}", newDate.ToString("MMMM", System.Globalization.CultureInfo.CurrentCulture),
                                                            newDate.Year),
                                                            string.Format("year_{0}_month_{1}", newDate.Year, newDate.Month),
                                                            GUIUtils.GetResource("ic_artistBrowser_time") as BitmapImage,
                                                            true));
                    i++;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns list of years down to the start year, grouped by decades
        /// </summary>
        /// <param name="startYear">Years after this one are listed</param>
        /// <returns>list of decade items with their years as submenu items</returns>
        public static List<RecentnessOptionMenuItem> GetLastYearsByDecades_RecentnessOption(int startYear = 1949)
        {
            var result = new List<RecentnessOptionMenuItem>();
            // Holds the current decade number (year / 10) until the first older decade is closed,
            // and after that the decade just emitted.
            int decade = DateTime.Now.Year/ 10;
            List<RecentnessOptionMenuItem> gatheredYearItems = null;
            for (int i = DateTime.Now.Year; i > startYear; i--)
            {
                // Years of the current decade fail this test and become single items. Years of an
                // older decade that do not end in 0 are collected for the next decade item.
                if (decade != (i / 10) && i % 10 != 0)
                {
                    if(gatheredYearItems == null)
                    {
                        gatheredYearItems = new List<RecentnessOptionMenuItem>();
                    }
                    gatheredYearItems.Add(CreateYearOptionItem(i));
                }
                else
                {
                    // Reached at every year of the current decade and at each year ending in 0.
                    // With the current year 2024 and the default 1949, the years 2024 to 2020 are
                    // single items, then "2010" carries the submenu 2019 down to 2010, and so on
                    // down to "1950" with 1959 to 1950.
                    var decadeItem = CreateYearOptionItem(i);
                    if(gatheredYearItems != null)
                    {
                        // The round year is appended after the collected years, so the submenu
                        // lists the whole decade newest first while the decade item itself stays
                        // unclickable.
                        decadeItem.SubmenuItems = new List<RecentnessOptionMenuItem>();
                        decadeItem.SubmenuItems.AddRange(gatheredYearItems);
                        decadeItem.SubmenuItems.Add(CreateYearOptionItem(i));
                        gatheredYearItems.Clear();
                        gatheredYearItems = null;
                        decade = i / 10;
                    }
                    result.Add(decadeItem);
                }
            }
            return result;
        }

        #endregion
    }
}
