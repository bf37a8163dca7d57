using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Runs work on the UI thread. The UI thread is the one of the WPF application; without an
    /// application (tools, tests) work runs inline and Dispatcher is the dispatcher of the thread
    /// that first asked for it.
    /// </summary>
    public static class UIDispatcher
    {
        private static Dispatcher captured;

        public static Dispatcher Dispatcher
        {
            get
            {
                Dispatcher dispatcher = ApplicationDispatcher();
                if (dispatcher != null)
                {
                    return dispatcher;
                }
                if (captured == null)
                {
                    captured = Dispatcher.CurrentDispatcher;
                }
                return captured;
            }
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void Invoke(Action action)
        {
            Dispatcher dispatcher = ApplicationDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Queues the action on the UI thread, even when called from it.
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            Dispatcher dispatcher = ApplicationDispatcher();
            if (dispatcher == null)
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Runs the action at once on the UI thread, or queues it there from any other thread.
        /// </summary>
        public static void BeginInvokeIfNecessary(Action action)
        {
            Dispatcher dispatcher = ApplicationDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        private static Dispatcher ApplicationDispatcher()
        {
            try
            {
                return CurrentApplicationDispatcher();
            }
            catch (FileNotFoundException)
            {
                // No WPF on this runtime.
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher CurrentApplicationDispatcher()
        {
            Application application = Application.Current;
            return application == null ? null : application.Dispatcher;
        }
    }
}
