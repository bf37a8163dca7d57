/*
 * Holds the view filter settings as bindable properties: a filter text, several radio-style show
 * options, hidden and non-media switches, and duplicate-cleaning options whose values depend on
 * the current tab. MopCommonFiltersViewModel carries the hide-duplicates switch and points back to
 * a MoFiltersViewModel. That model reads the switch through MopCommonFilters and the current tab
 * through UIState, so both must be assigned before the duplicate properties are read. Whenever the
 * tab or a duplicate option changes, updateDuplicatesFilters re-announces the three tab-dependent
 * properties so bindings read them again.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;

namespace MOP
{
    public class MopCommonFiltersViewModel : BindableObject
    {
        #region Properties

        public MoFiltersViewModel Filters { get; set; }

        protected bool hideDuplicates = true;

        public Boolean HideDuplicates
        {
            get
            {
                return hideDuplicates;
            }
            // Stores and announces the value on every assignment, then asks Filters to re-announce
            // IsHideDuplicatesAllowed, which returns this value on the music tab. Filters must be
            // set first, because a null Filters throws here.
            set
            {
                hideDuplicates = value;
                Notify("HideDuplicates");
                Filters.updateDuplicatesFilters();
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Duplicate-cleaning values are kept per tab in separate fields, and the tab-dependent
    /// properties pick the field for UIState.MoTab on each read or write.
    /// </summary>
    public class MoFiltersViewModel : BindableObject
    {
        #region Members

        /// <summary>
        /// The filter text starts empty with the default text type, and every show option starts at
        /// ShowAll.
        /// </summary>
        protected EFilterTextType filterTextType = EFilterTextType.FilterDefault;

        protected String filterText = String.Empty;

        protected EShowAudioVideoType showAudioVideoType = EShowAudioVideoType.ShowAll;

        protected EShowTormeraMyMusicType showTormeraMyMusic = EShowTormeraMyMusicType.ShowAll;

        protected EShowReviewedType showReviewed = EShowReviewedType.ShowAll;

        protected EShowRecordedType showRecorded = EShowRecordedType.ShowAll;

        protected bool showHiddenFiles = false;

        protected bool showNonMediaFiles = false;

        /// <summary>
        /// Music-tab and files-tab duplicate values are stored apart, so switching tabs shows each
        /// tab's own setting; the movies tab has no stored value.
        /// </summary>
        protected bool cleanDuplicatesShowAllDuplicatesMusicTab = true;

        protected bool cleanDuplicatesShowReviewedFilesMusicTab = false;

        protected bool cleanDuplicatesShowReviewedFilesFilesTab = false;

        protected bool showSearchResults = true;

        #endregion Members

        #region Properties

        public MoUIStateViewModel UIState { get; set; }

        public MopCommonFiltersViewModel MopCommonFilters { get; set; }

        /// <summary>
        /// The duplicate properties read the current tab, so a tab switch must re-announce them.
        /// </summary>
        public void onTabChanged()
        {
            updateDuplicatesFilters();
        }

        public EFilterTextType FilterTextType
        {
            get
            {
                return filterTextType;
            }
            set
            {
                SetAndNotify(ref filterTextType, value, "FilterTextType");
            }
        }

        public String FilterText
        {
            get
            {
                return filterText;
            }
            set
            {
                SetAndNotify(ref filterText, value, "FilterText");
            }
        }

        /// <summary>
        /// Returns the filter-tab show options to their defaults through the setters, so changed
        /// values are announced. ShowReviewed, the filter text and the duplicate settings are left
        /// as they are.
        /// </summary>
        public void resetFilterTab()
        {
            ShowAudioVideoType = EShowAudioVideoType.ShowAll;
            ShowTormeraMyMusic = EShowTormeraMyMusicType.ShowAll;
            ShowRecorded = EShowRecordedType.ShowAll;
            ShowHiddenFiles = false;
            ShowNonMediaFiles = false;
        }

        #region Tab Show Options

        /// <summary>
        /// Each show option enum is paired with boolean properties for radio buttons. Reading one
        /// tells whether its value is selected, and setting it to true selects that value. Setting
        /// it to false is ignored, so a button being cleared while another is chosen does not
        /// disturb the selection.
        /// </summary>
        public EShowAudioVideoType ShowAudioVideoType
        {
            get
            {
                return showAudioVideoType;
            }
            set
            {
                // Only an actual change is stored and announced. The enum and every matching
                // option property are notified together, so all radio buttons update.
                if (showAudioVideoType != value)
                {
                    showAudioVideoType = value;
                    Notify("ShowAudioVideoType");
                    Notify("ShowAudioVideoAllOption");
                    Notify("ShowAudioOnlyOption");
                    Notify("ShowVideoOnlyOption");
                    Notify("ShowNonAudioVideoOnlyOption");
                }
            }
        }

        public bool ShowAudioVideoAllOption
        {
            get
            {
                return showAudioVideoType == EShowAudioVideoType.ShowAll;
            }
            set
            {
                if (value) ShowAudioVideoType = EShowAudioVideoType.ShowAll;
            }
        }

        public bool ShowAudioOnlyOption
        {
            get
            {
                return showAudioVideoType == EShowAudioVideoType.ShowAudioOnly;
            }
            set
            {
                if (value) ShowAudioVideoType = EShowAudioVideoType.ShowAudioOnly;
            }
        }

        public bool ShowVideoOnlyOption
        {
            get
            {
                return showAudioVideoType == EShowAudioVideoType.ShowVideoOnly;
            }
            set
            {
                if (value) ShowAudioVideoType = EShowAudioVideoType.ShowVideoOnly;
            }
        }

        public bool ShowNonAudioVideoOnlyOption
        {
            get
            {
                return showAudioVideoType == EShowAudioVideoType.ShowNonAudioVideoOnly;
            }
            set
            {
                if (value) ShowAudioVideoType = EShowAudioVideoType.ShowNonAudioVideoOnly;
            }
        }

        public EShowTormeraMyMusicType ShowTormeraMyMusic
        {
            get
            {
                return showTormeraMyMusic;
            }
            set
            {
                // The same change check applies here; the three Tormera and my-music options are
                // announced with the enum.
                if (showTormeraMyMusic != value)
                {
                    showTormeraMyMusic = value;
                    Notify("ShowTormeraMyMusic");
                    Notify("ShowTormeraMyMusicAllOption");
                    Notify("ShowTormeraOnlyOption");
                    Notify("ShowMyMusicOnlyOption");
                }
            }
        }

        public bool ShowTormeraMyMusicAllOption
        {
            get
            {
                return showTormeraMyMusic == EShowTormeraMyMusicType.ShowAll;
            }
            set
            {
                if (value) ShowTormeraMyMusic = EShowTormeraMyMusicType.ShowAll;
            }
        }

        public bool ShowTormeraOnlyOption
        {
            get
            {
                return showTormeraMyMusic == EShowTormeraMyMusicType.ShowTormeraOnly;
            }
            set
            {
                if (value) ShowTormeraMyMusic = EShowTormeraMyMusicType.ShowTormeraOnly;
            }
        }

        public bool ShowMyMusicOnlyOption
        {
            get
            {
                return showTormeraMyMusic == EShowTormeraMyMusicType.ShowMyMusicOnly;
            }
            set
            {
                if (value) ShowTormeraMyMusic = EShowTormeraMyMusicType.ShowMyMusicOnly;
            }
        }

        public EShowReviewedType ShowReviewed
        {
            get
            {
                return showReviewed;
            }
            set
            {
                if (showReviewed != value)
                {
                    showReviewed = value;
                    Notify("ShowReviewed");
                    Notify("ShowReviewedAllOption");
                    Notify("ShowReviewedOnlyOption");
                    Notify("ShowNotReviewedOnlyOption");
                }
            }
        }

        public bool ShowReviewedAllOption
        {
            get
            {
                return showReviewed == EShowReviewedType.ShowAll;
            }
            set
            {
                if (value) ShowReviewed = EShowReviewedType.ShowAll;
            }
        }

        public bool ShowReviewedOnlyOption
        {
            get
            {
                return showReviewed == EShowReviewedType.ShowReviewedOnly;
            }
            set
            {
                if (value) ShowReviewed = EShowReviewedType.ShowReviewedOnly;
            }
        }

        public bool ShowNotReviewedOnlyOption
        {
            get
            {
                return showReviewed == EShowReviewedType.ShowNotReviewedOnly;
            }
            set
            {
                if (value) ShowReviewed = EShowReviewedType.ShowNotReviewedOnly;
            }
        }
        #region IPod

        public EShowRecordedType ShowRecorded
        {
            get
            {
                return showRecorded;
            }
            set
            {
                // Here the change check is the boolean result of SetAndNotify: the three option
                // properties are announced only when it returns true.
                if (SetAndNotify(ref showRecorded, value, "ShowRecorded"))
                {
                    Notify("ShowRecordedAllOption");
                    Notify("ShowRecordedOnlyOption");
                    Notify("ShowNotRecordedOnlyOption");
                }
            }
        }

        public bool ShowRecordedAllOption
        {
            get
            {
                return showRecorded == EShowRecordedType.ShowAll;
            }
            set
            {
                if (value) ShowRecorded = EShowRecordedType.ShowAll;
            }
        }

        public bool ShowRecordedOnlyOption
        {
            get
            {
                return showRecorded == EShowRecordedType.ShowRecordedOnly;
            }
            set
            {
                if (value) ShowRecorded = EShowRecordedType.ShowRecordedOnly;
            }
        }

        public bool ShowNotRecordedOnlyOption
        {
            get
            {
                return showRecorded == EShowRecordedType.ShowNotRecordedOnly;
            }
            set
            {
                if (value) ShowRecorded = EShowRecordedType.ShowNotRecordedOnly;
            }
        }

        #endregion IPod

        /// <summary>
        /// Hidden and non-media files are plain switches, both off by default.
        /// </summary>
        public bool ShowHiddenFiles
        {
            get
            {
                return showHiddenFiles;
            }
            set
            {
                SetAndNotify(ref showHiddenFiles, value, "ShowHiddenFiles");
            }
        }

        public bool ShowNonMediaFiles
        {
            get
            {
                return showNonMediaFiles;
            }
            set
            {
                SetAndNotify(ref showNonMediaFiles, value, "ShowNonMediaFiles");
            }
        }


        #endregion Tab Show Options

        /// <summary>
        /// Only the music tab can hide duplicates, and there it follows
        /// MopCommonFilters.HideDuplicates. Every other tab, including unlisted ones, returns
        /// false.
        /// </summary>
        public bool IsHideDuplicatesAllowed
        {
            get
            {
                switch (UIState.MoTab)
                {
                    case MoTab.TabMusic:
                        return MopCommonFilters.HideDuplicates;
                    case MoTab.TabMoviesAndEntertainment:
                        return false;
                    case MoTab.TabFiles:
                        return false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Only the music tab has a stored value; reading on any other tab gives false.
        /// </summary>
        public Boolean CleanDuplicatesShowAllDuplicates
        {
            get
            {
                switch (UIState.MoTab)
                {
                    case MoTab.TabMusic:
                        return cleanDuplicatesShowAllDuplicatesMusicTab;
                    case MoTab.TabMoviesAndEntertainment:
                        return false;
                    case MoTab.TabFiles:
                        return false;
                    default:
                        return false;
                }
            }
            // Writes on tabs without a stored value are dropped, but updateDuplicatesFilters still
            // runs, so bindings re-read and return to false.
            set
            {
                switch (UIState.MoTab)
                {
                    case MoTab.TabMusic:
                        cleanDuplicatesShowAllDuplicatesMusicTab = value;
                        break;
                    case MoTab.TabMoviesAndEntertainment:
                        break;
                    case MoTab.TabFiles:
                        break;
                    default:
                        break;
                }

                updateDuplicatesFilters();
            }
        }

        /// <summary>
        /// Stored for both the music and files tabs, while the movies tab and unlisted tabs read
        /// false and drop writes. Example: set true on the files tab, then switch to music, and it
        /// reads the music field, which is false by default.
        /// </summary>
        public Boolean CleanDuplicatesShowReviewedFiles
        {
            get
            {
                switch (UIState.MoTab)
                {
                    case MoTab.TabMusic:
                        return cleanDuplicatesShowReviewedFilesMusicTab;
                    case MoTab.TabMoviesAndEntertainment:
                        return false;
                    case MoTab.TabFiles:
                        return cleanDuplicatesShowReviewedFilesFilesTab;
                    default:
                        return false;
                }
            }
            set
            {
                switch (UIState.MoTab)
                {
                    case MoTab.TabMusic:
                        cleanDuplicatesShowReviewedFilesMusicTab = value;
                        break;
                    case MoTab.TabMoviesAndEntertainment:
                        break;
                    case MoTab.TabFiles:
                        cleanDuplicatesShowReviewedFilesFilesTab = value;
                        break;
                    default:
                        break;
                }

                updateDuplicatesFilters();
            }
        }

        /// <summary>
        /// Announces the three tab-dependent properties without changing any value. It is called on
        /// tab changes, on writes to the duplicate options and from MopCommonFiltersViewModel.
        /// </summary>
        public void updateDuplicatesFilters()
        {
            Notify("IsHideDuplicatesAllowed");
            Notify("CleanDuplicatesShowAllDuplicates");
            Notify("CleanDuplicatesShowReviewedFiles");
        }

        /// <summary>
        /// Starts true and announces on every assignment, even when the value is unchanged.
        /// </summary>
        public bool ShowSearchResults
        {
            get
            {
                return showSearchResults;
            }
            set
            {
                showSearchResults = value;
                Notify("ShowSearchResults");
            }
        }

        #endregion Properties
    }
}
