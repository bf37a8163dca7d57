using ManagedInterfaces;

namespace MOP
{
    /// <summary>
    /// UI state of the music organizer: which tab is shown.
    /// </summary>
    public class MoUIStateViewModel : BindableObject
    {
        private MoTab moTab = MoTab.TabMusic;
        public MoTab MoTab
        {
            get
            {
                return moTab;
            }
            set
            {
                SetAndNotify(ref moTab, value, "MoTab");
            }
        }
    }
}
