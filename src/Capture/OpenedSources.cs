using System.Collections.Generic;

namespace Capture
{
    /// <summary>
    /// Receives the source keys of the sites that are open in a browser or player.
    /// </summary>
    public class OpenedSourcesMonitorEventsListener
    {
        public delegate void OpenedSourcesMonitorStateChanged(List<string> sourceKeys);

        public event OpenedSourcesMonitorStateChanged OnOpenedSourcesMonitorStateChanged;
    }

    /// <summary>
    /// Wraps the engine's monitor of opened sources; the listener gets the changes while it is
    /// started.
    /// </summary>
    public class CaptureOpenedSourceInfo
    {
        public delegate void CaptureOpenedSourceInitialized();

        public event CaptureOpenedSourceInitialized OnCaptureOpenedSourceInitialized;

        object monitor = null;
        OpenedSourcesMonitorEventsListener listener = null;

        public void Init(object openedSourcesMonitor)
        {
            monitor = openedSourcesMonitor;
        }

        /// <summary>
        /// Marks the info as ready once a monitor was given and tells the subscribers.
        /// </summary>
        public void Activate()
        {
            if (monitor == null)
                return;

            IsInitialized = true;
            OnCaptureOpenedSourceInitialized?.Invoke();
        }

        public bool IsInitialized { get; private set; }

        public OpenedSourcesListenerState ListenerState { get; private set; } = OpenedSourcesListenerState.STOPPED;

        public void SetListener(OpenedSourcesMonitorEventsListener openedSourcesListener)
        {
            listener = openedSourcesListener;
        }

        public void StartOpenedSourcesListener()
        {
            if (listener != null)
                ListenerState = OpenedSourcesListenerState.STARTED;
        }

        public void StopOpenedSourcesListener()
        {
            ListenerState = OpenedSourcesListenerState.STOPPED;
        }
    }
}
