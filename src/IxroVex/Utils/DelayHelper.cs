using System;
using System.Windows.Threading;

namespace IxroVex.Utils
{
    /// <summary>
    /// Runs an action once after a delay on the UI dispatcher.
    /// </summary>
    public static class DelayHelper
    {
        public static void Delay(double seconds, Action action)
        {
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, BelsaTra.Utils.UIDispatcher.Dispatcher);
            timer.Interval = TimeSpan.FromSeconds(seconds);
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}
