using System;
using System.Threading;
using log4net;
using Microsoft.Win32;
using BelsaTra.Utils;

namespace IxroVex.Utils
{
    /// <summary>
    /// This monitor determines if another subsystem is not responding (for example,
    /// due to a deadlock). Monitoring is achieved by sending periodic requests 
    /// for heartbeat to a secondary thread, which acknowledges with a pulse.
    /// If no pulse is received within specified amount of time, the monitor logs
    /// a warning. Repeated warnings or absence of a pulse for an extended period
    /// could be reported as a crash log.
    /// 
    /// DebugSettings can be used to adjust parameters below:
    /// 
    ///  ThreadPingMonitor.RequestIntervalMillis =
    ///      If set, wait this amount before sending another request.
    ///      
    ///  ThreadPingMonitor.ResponseWarningMillis =
    ///      If set and response time exceeds given amount, log a warning.
    ///      
    ///  ThreadPingMonitor.ResponseTimeoutMillis =
    ///      If set and does not receive response within given amount, logs an error
    ///      and shows a not-responding dialog.
    ///      
    ///  ThreadPingMonitor.ReportStatsIntervalMillis
    ///      Report statistics for the monitor no more frequently that this value, unless
    ///      it is a special event, for example, when the process is shutting down.
    ///      
    /// </summary>
    public class ThreadPingMonitor
    {
        // For identification in logs
        private readonly string id;
        
        private ILog logger;

        // Signaled when a pulse is received from monitored system.
        private AutoResetEvent pingEvent;

        // Signaled when stopping monitor
        private AutoResetEvent stopEvent;

        // Thread that monitors the heartbeat signal
        private Thread thread;

        // If this much time has elapsed since the pulse was sent,
        // begin a new monitoring cycle by sending another pulse.
        private readonly int RequestIntervalMillis;

        // If pulse did not arrive in at least this much time, report a warning.
        private readonly int ResponseWarningMillis;

        // If pulse did not arrive in this much time, report an error and show the hang dialog.
        private readonly int ResponseTimeoutMillis;

        // Minimum interval between stats reports
        private readonly int ReportStatsIntervalMillis;

        // Crash if a ping timeout is detected (for testing)
        private readonly bool ForceCrashOnTimeout;

        // Minimum time to keep the hang dialog open once a hang is detected
        private readonly int MinTimeToKeepHangDialogOpenMillis;

        // This flag controls whether monitoring is enabled in general.
        // It can be disabled via debug_settings.txt or registry setting.
        // By default it's enabled.
        private readonly bool Disable;


        // Number of times ping was unexpectedly delayed.
        private int PingWarnings;

        // Number of times ping was missing in errror.
        private int PingTimeouts;

        // Total time under unexpected delay. Aggregated for both warnings and errors.
        private long TotalMillisNotResponsive;

        // When monitor was started.
        private DateTime StartTime;

        // When stats were previously reported.
        private DateTime TimeOfLastReport;

        // Value of 'TotalMillisNotResponsive' during last report. Reporting is skipped if the value
        // hasn't changed since last report.
        private long PreviousTotalMillisNotResponsive;

        // Used to inform the user of the ping error.
        private TormeraNotRespondingDialogHelper dialogHelper;

        // Used to alert the monitor that we don't hear from the watched thread.
        EventWaitHandle pingErrorEvent;

        /// <summary>
        /// This event is triggered every time a ping gets submitted. This
        /// is done periodically, every couple of seconds. The monitored system
        /// is responsible for responding with a call to Ping() method.
        /// </summary>
        public event Action OnPingRequested;

        /// <summary>
        /// On a rare occasion, we could get a warning (but not an error)
        /// that ping does take a surprising amount of time. This might indicate
        /// that system is hanging unexpectedly. This event fires in such cases.
        /// </summary>
        public event Action OnPingWarning;

        /// <summary>
        /// If ping did not arrive for the amount of time that far extends what
        /// is expected, we have an error: something went wrong.
        /// </summary>
        public event Action OnPingError;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Identifier of the monitored system, for debugging</param>
        public ThreadPingMonitor(String id)
        {
            this.id = id;
            logger = LogManager.GetLogger("ThreadPingMonitor");

            pingEvent = new AutoResetEvent(false);
            stopEvent = new AutoResetEvent(false);

            // Load parameters
            RequestIntervalMillis = DebugSettings.GetInt("ThreadPingMonitor.RequestIntervalMillis", 5000);
            // Defaults: request every 5000 ms, warn after 500 ms, time out after 30000 ms, report
            // stats at most every 10000 ms.
            ResponseWarningMillis = DebugSettings.GetInt("ThreadPingMonitor.ResponseWarningMillis", 5 * 100);
            ResponseTimeoutMillis = DebugSettings.GetInt("ThreadPingMonitor.ResponseTimeoutMillis", 30 * 1000);
            ReportStatsIntervalMillis = DebugSettings.GetInt("ThreadPingMonitor.ReportStatsIntervalMillis", 10 * 1000);
            ForceCrashOnTimeout = DebugSettings.GetInt("ThreadPingMonitor.ForceCrashOnTimeout", 0) == 1;
            MinTimeToKeepHangDialogOpenMillis = DebugSettings.GetInt("ThreadPingMonitor.MinTimeToKeepHangDialogOpenMillis", 0);

            // -1 means the debug setting is absent; only then is the registry value consulted, so
            // a file setting of 0 overrides the registry.
            int disablePingThreadMonitor = DebugSettings.GetInt("ThreadPingMonitor.Disable", -1);
            if (disablePingThreadMonitor != -1)
            {
                Disable = (disablePingThreadMonitor == 1);
                if (Disable)
                {
                    logger.WarnFormat("Disabled via debug_settings.txt");
                }
            }
            else
            {
                if ((String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BelsaTra\DebugSettings", "DisableThreadPingMonitor", null) == "1")
                {
                    Disable = true;
                    logger.WarnFormat("Disabled via registry.");
                }
            }
            
            try
            {
                // A named global event lets another process learn about ping errors; if creating
                // it fails, monitoring still runs without it.
                pingErrorEvent = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\TormeraPingError");
            }
            catch (Exception e)
            {
                logger.Warn("Failed to create pingErrorEvent: " + e.Message);
            }
        }

        /// <summary>
        /// Called by monitored thread to indicate that it is responsive.
        /// </summary>
        public void Ping()
        {
            pingEvent.Set();
        }

        /// <summary>
        /// Starts the monitoring thread.
        /// </summary>
        public void Start()
        {
            if (Disable)
            {
                return;
            }

            // Out-of-range settings stop the monitor from starting rather than running with them;
            // the stats interval must be at least 5000 ms.
            if (RequestIntervalMillis <= 0 || ResponseWarningMillis <= 0 ||
                ResponseTimeoutMillis < 10 || ReportStatsIntervalMillis < (5 * 1000))
            {
                logger.WarnFormat("Ignoring start request (invalid values for {0})", this);
                return;
            }

            logger.InfoFormat("Starting ({0})", this);
            lock (this)
            {
                // Only one monitoring thread may exist; a second Start call is logged and ignored.
                if (thread == null)
                {
                    thread = new Thread(Run);
                    thread.Start();
                    StartTime = DateTime.Now;
                }
                else
                {
                    logger.Error("invalid call to Start()");
                }
            }
        }

        /// <summary>
        /// Stops the monitoring thread. No more events are fired.
        /// </summary>
        public void Stop()
        {
            logger.Info("Stopping");

            lock (this)
            {
                // Signalled before joining so the thread leaves either of its waits and Join can
                // return.
                stopEvent.Set();
                if (thread != null)
                {
                    try
                    {
                        thread.Join();
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }
                    thread = null;
                }
            }

            // Closing with a minimum of 0 ms always lets a shown hang dialog be closed on
            // shutdown.
            if (dialogHelper != null)
            {
                dialogHelper.Close(0);
            }
        }

        private void Run()
        {
            DoRun();
            logger.Info("Monitor thread finished");
        }

        void DoRun()
        {
            // The order matters: WaitAny returns index 0 for a ping and 1 for a stop, which the
            // switch relies on.
            WaitHandle[] waitHandle = { pingEvent, stopEvent };
            for(;;)
            {
                // Before we wait, tell the monitored system to ping
                if (OnPingRequested != null)
                {
                    OnPingRequested();
                }

                DateTime timeBeforeWait = DateTime.Now;

                // Waits up to ResponseTimeoutMillis; with the defaults, a pulse after 800 ms
                // counts as a warning and no pulse after 30000 ms counts as a timeout.
                int waitResult = WaitHandle.WaitAny(waitHandle, ResponseTimeoutMillis);
                switch (waitResult)
                {
                    case 0: ProcessPing(timeBeforeWait); break;
                    case 1: return; // requested stop
                    case WaitHandle.WaitTimeout: ProcessFailure(); break;
                }

                ReportStats(false);
                
                // The pause between cycles also watches for stop, so Stop never has to wait out
                // the full interval.
                if (stopEvent.WaitOne(RequestIntervalMillis))
                    return; // requested stop
            }
        }

        void ProcessPing(DateTime timeBeforeWait)
        {
            DateTime timeAfterWait = DateTime.Now;

            TimeSpan diff = timeAfterWait - timeBeforeWait;

            String line = String.Format("Receiving ping from {0} took {1} milliseconds",
                id, (int)diff.TotalMilliseconds);

            if (diff.CompareTo(TimeSpan.FromMilliseconds(ResponseWarningMillis)) > 0)
            {
                PingWarnings++;
                // Only delays above the warning threshold count toward the total; for example, a
                // 1200 ms reply adds 1200.
                TotalMillisNotResponsive += (int)diff.TotalMilliseconds;
                logger.Warn(line);

                if (OnPingWarning != null)
                {
                    OnPingWarning();
                }
            }

            if (dialogHelper != null)
            {
                // A ping shows the thread has recovered, so the dialog is closed; the helper is
                // kept if the close was refused, so it can be tried again on the next ping.
                if (dialogHelper.Close(MinTimeToKeepHangDialogOpenMillis))
                {
                    dialogHelper = null;
                }
            }
        }

        void SetPingErrorEvent()
        {
            if (pingErrorEvent != null)
            {
                pingErrorEvent.Set();
            }
        }

        void ProcessFailure()
        {
            PingTimeouts++;
            // A timeout counts as the full timeout length, since the real delay is not known yet.
            TotalMillisNotResponsive += ResponseTimeoutMillis;

            string line = String.Format("Did not receive ping from {0} for {1} ms",
                id, ResponseTimeoutMillis);
            logger.Error(line);
            
            SetPingErrorEvent();
            ReportStats(false);

            if (OnPingError != null)
            {
                OnPingError();
            }

            if (ForceCrashOnTimeout)
            {
                logger.Fatal("Forcing crash due to ping timeout");
                throw new Exception(string.Format("PING timeout of {0} ({1})", id, this));
            }

            // A new dialog is shown only when none is open, so repeated timeouts during one hang
            // do not stack dialogs.
            if (dialogHelper == null || dialogHelper.WasClosed())
            {
                dialogHelper = new TormeraNotRespondingDialogHelper();
            }
        }

        void ReportStats(bool force)
        {
            DateTime timeBeforeWait = DateTime.Now;
            TimeSpan timeSinceLastReport = timeBeforeWait - TimeOfLastReport;
            // TimeOfLastReport starts at its default value, so the first call always reports.
            if (force || timeSinceLastReport.TotalMilliseconds >= ReportStatsIntervalMillis)
            {
                long totalMillis = (int)(timeBeforeWait - StartTime).TotalMilliseconds;
                logger.DebugFormat("{0} PingWarnings={1} PingTimeouts={2} TotalMillisNotResponsive={3} TotalMillis={4}",
                    this, PingWarnings, PingTimeouts, TotalMillisNotResponsive, totalMillis);

                // User data events are sent only when the unresponsive total changed since the
                // last one sent.
                if (PreviousTotalMillisNotResponsive != TotalMillisNotResponsive)
                {
                    UserDataEvents.PingThreadMonitorStats(
                        PingWarnings,
                        PingTimeouts,
                        TotalMillisNotResponsive, 
                        totalMillis,
                        RequestIntervalMillis,
                        ResponseWarningMillis,
                        ResponseTimeoutMillis);

                    PreviousTotalMillisNotResponsive = TotalMillisNotResponsive;
                }

                TimeOfLastReport = timeBeforeWait;
            }
        }

        // For debugging logs
        public override String ToString()
        {
            return String.Format("Id={0} params={1}/{2}/{3}/{4}/{5}",
                id,
                RequestIntervalMillis,
                ResponseWarningMillis,
                ResponseTimeoutMillis,
                ForceCrashOnTimeout,
                ReportStatsIntervalMillis);
        }
    }
}
