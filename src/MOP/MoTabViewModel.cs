using System;
using ManagedInterfaces;

namespace MOP
{
    /// <summary>
    /// State of the music organizer tab: the two connected devices and the collection change
    /// notification, as other tabs see them, and the tab's panels (filters, copy progress,
    /// import/export, progress). The static Action* members describe the "search in my
    /// music" entry that the dashboard search appends when its text matches ActionSearch.
    /// </summary>
    public class MoTabViewModel : BindableObject
    {
        /// <summary>
        /// The filters are joined to the UI state and the shared hide-duplicates choice, which they read.
        /// </summary>
        public MoTabViewModel()
        {
            Filters = new MoFiltersViewModel { UIState = UIState };
            CommonFilters = new MopCommonFiltersViewModel { Filters = Filters };
            Filters.MopCommonFilters = CommonFilters;
        }

        public MoUIStateViewModel UIState { get; } = new MoUIStateViewModel();

        public MoFiltersViewModel Filters { get; private set; }

        public MopCommonFiltersViewModel CommonFilters { get; private set; }

        public MoCopyProgressViewModel CopyProgress { get; } = new MoCopyProgressViewModel();

        public MoImportExportViewModel ImportExport { get; } = new MoImportExportViewModel();

        public MoProgressViewModel Progress { get; } = new MoProgressViewModel();

        public static string ActionSearch { get; set; }

        public static string ActionName { get; set; }

        public static int ActionCount { get; set; }

        /// <summary>
        /// Raised when the music organizer collections (own music, devices) change.
        /// </summary>
        public event EventHandler CollectionsChanged;

        private MoDeviceViewModel firstDevice = null;
        public MoDeviceViewModel FirstDevice
        {
            get
            {
                return firstDevice;
            }
            set
            {
                SetAndNotify(ref firstDevice, value, "FirstDevice");
            }
        }

        private MoDeviceViewModel secondDevice = null;
        public MoDeviceViewModel SecondDevice
        {
            get
            {
                return secondDevice;
            }
            set
            {
                SetAndNotify(ref secondDevice, value, "SecondDevice");
            }
        }
    }
}
