using System;
using System.Runtime.InteropServices;
using log4net;
using System.Timers;
using System.Windows;

namespace IxroVex.Utils
{
    /// <summary>
    /// Can be used to detect if the user has done anything with the mouse or keyboard
    /// (well, not exactly, but close enough) for a given amount of time.
    /// 
    /// This class is a singleton. Instantiation is prohibited so that a static reference
    /// is always kept for the timer, on which it relies.
    /// </summary>
    public class UserActivityDetector
    {
        private static ILog logger = LogManager.GetLogger("UserActivityDetector"); 

        /// <summary>
        /// Delegate for any events that monitor user activity
        /// </summary>
        public delegate void UserActivityHandler();

        /// <summary>
        /// This static instance keeps the timer referenced for the life of the process.
        /// </summary>
        public static UserActivityDetector Instance = new UserActivityDetector();

        const String USER32_LIB = "User32.dll";

        /// <summary>
        /// This is how you get the last input time.
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms646302(v=vs.85).aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport(USER32_LIB)]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        private Timer timer;

        // Value of last input time when event was fired last time
        private long? previousInputTime;

        public event UserActivityHandler OnUserActivity;

        private UserActivityDetector()
        {
            timer = new Timer();
            // Polls every 100 ms, so activity is reported up to about 100 ms late.
            timer.Interval = 100;
            timer.Elapsed += OnTimer;
            timer.Start();
        }

        /// <summary>
        /// Called on timer event. If user input has been seen since the
        /// previous time, calls an event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTimer(Object sender, EventArgs e)
        {
            long lastInputTime = GetLastInputTime();
            // The first tick only records a baseline, so input from before the detector started
            // does not fire the event.
            if (previousInputTime == null)
            {
                previousInputTime = lastInputTime;
            }
            else
            {
                // dwTime is the tick count of the last input; only a newer value fires the event,
                // so each input burst fires it once per tick.
                if (unchecked((int)((uint)lastInputTime - (uint)previousInputTime.Value)) > 0)
                {
                    previousInputTime = lastInputTime;

                    // Fire event
                    if (OnUserActivity != null)
                    {
                        OnUserActivity();
                    }
                }
            }
        }

        /// <summary>
        /// Performs the GetLastInputInfo call.
        /// </summary>
        /// <returns></returns>
        private static long GetLastInputTime()
        {
            LASTINPUTINFO plii = new LASTINPUTINFO();
            // cbSize must hold the struct size before the call.
            plii.cbSize = (uint)Marshal.SizeOf(plii);
            if (!GetLastInputInfo(ref plii))
            {
                logger.Warn("Failed to GetLastInputInfo");
            }
            // On failure dwTime stays 0, which is usually not newer than the baseline, so no event
            // fires.
            return plii.dwTime;
        }
    }
}
