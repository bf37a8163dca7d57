using System.Threading.Tasks;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Follows the tasks started during program start: each registered task is written to the
    /// log when it finishes, with its final state (a failed startup task is not lost silently).
    /// </summary>
    public class StartupTaskManager
    {
        public static StartupTaskManager Instance { get; } = new StartupTaskManager();

        public void Register(Task task)
        {
            Register("startup task", task);
        }

        public void Register(string name, Task task)
        {
            if (task == null)
            {
                return;
            }
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Logger.Instance().WriteLog(LogLevels.Error, string.Format("Startup task {0} failed: {1}", name, t.Exception.GetBaseException()));
                }
                else
                {
                    Logger.Instance().WriteLog(LogLevels.Debug, string.Format("Startup task {0} finished: {1}", name, t.Status));
                }
            });
        }
    }
}
