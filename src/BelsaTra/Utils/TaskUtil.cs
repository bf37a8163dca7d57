using System;
using System.Threading.Tasks;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Runs named work on the thread pool. A failure is written to the log under the task's name
    /// and stays in the returned task.
    /// </summary>
    public static class TaskUtil
    {
        public static Task Exec(string name, Action action)
        {
            return Task.Run(action).ContinueWith(t => LogFailure(name, t), TaskContinuationOptions.ExecuteSynchronously).Unwrap();
        }

        public static Task<T> Exec<T>(string name, Func<T> func)
        {
            return Task.Run(func).ContinueWith(t => LogFailure(name, t), TaskContinuationOptions.ExecuteSynchronously).Unwrap();
        }

        /// <summary>
        /// Runs the asynchronous work on the thread pool and blocks until it has finished, so
        /// the caller's synchronization context cannot deadlock it. Exceptions are rethrown.
        /// </summary>
        public static void ExecSync(string name, Func<Task> func)
        {
            Exec(name, () => func().GetAwaiter().GetResult()).GetAwaiter().GetResult();
        }

        public static T ExecSync<T>(string name, Func<Task<T>> func)
        {
            return Exec(name, () => func().GetAwaiter().GetResult()).GetAwaiter().GetResult();
        }

        private static Task LogFailure(string name, Task task)
        {
            if (task.IsFaulted)
            {
                Logger.Instance().WriteLog(LogLevels.Error, string.Format("Task {0} failed: {1}", name, task.Exception.GetBaseException()));
            }
            return task;
        }

        private static Task<T> LogFailure<T>(string name, Task<T> task)
        {
            LogFailure(name, (Task)task);
            return task;
        }
    }
}
