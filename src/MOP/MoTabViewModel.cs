using System;
using ManagedInterfaces;

namespace MOP
{
    /// <summary>
    /// State of the music organizer tab as seen by other tabs: the two connected devices and the
    /// collection change notification. The static Action* members describe the "search in my
    /// music" entry that the dashboard search appends when its text matches ActionSearch.
    /// </summary>
    public class MoTabViewModel : BindableObject
    {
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
