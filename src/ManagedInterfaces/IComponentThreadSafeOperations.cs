namespace ManagedInterfaces
{
    public interface IComponentThreadSafeOperations
    {
        /// <summary>
        /// Runs on a worker thread, not on the UI thread.
        /// </summary>
        void InitOrUpdateComponentDataOnMyThread();
    }
}
