namespace MOP
{
    /// <summary>
    /// What other tabs use of the music organizer tab business logic.
    /// </summary>
    public interface IMoTabBusinessLogic
    {
        MoTabViewModel getViewModel();

        /// <summary>
        /// Plays a local file in the music organizer player; false if it could not be played.
        /// </summary>
        bool playPath(string path);
    }
}
