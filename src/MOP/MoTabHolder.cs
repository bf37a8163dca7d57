using ManagedInterfaces;

namespace MOP
{
    /// <summary>
    /// Global access to the music organizer: the kernel side object (set by the main window from
    /// ITormeraInterfaces.getMusicOrganizerManaged) and the tab business logic (null while the
    /// music organizer tab is not created).
    /// </summary>
    public static class MoTabHolder
    {
        public static MusicOrganizerManagedBase MusicOrganizerManaged { get; set; }

        public static IMoTabBusinessLogic MoTabBusinessLogic { get; set; }
    }
}
