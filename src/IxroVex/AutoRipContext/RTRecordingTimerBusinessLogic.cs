/*
 * Keeps the list of timed recording jobs and drives it. A one-second dispatcher timer scans the
 * list: it starts jobs whose start time has arrived, stops jobs past their end, marks missed ones
 * as failed and keeps the OS from sleeping shortly before a start. Each scheduled job is mirrored
 * by a Windows Task Scheduler task, named with a fixed prefix plus the job's TaskUID, which wakes
 * the machine and launches a starter executable a few minutes early. Recurring jobs are split when
 * they fire or expire: the fired occurrence becomes a run-once record, and a copy with the next
 * date and a new UID is added and registered. The list is saved to an XML file in the local
 * app-data folder, and VerifyScheduledTasks deletes prefixed tasks that no job owns.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Win32.TaskScheduler;
using System.Linq;
using BelsaTra.Utils;
using IxroVex.Properties;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    public class RTRecordingTimerBusinessLogic
    {
        protected static string _xmlFilename = "recordingtimer.xml";
        protected static string _version = "1.0";
        protected IAutoRipConfig _autoCfg;
        protected bool bCOinitiated = false;

        // Timer
        protected DispatcherTimer _parseDispatcher = null;
        protected RTBusinessLogic _rtBusinessLogic = null;
        /// <summary>
        /// Scheduled tasks fire this long before the job's start, e.g. a 20:00 job gets a task at
        /// 19:55, so the app is already running when the dispatcher timer reaches the start.
        /// </summary>
        protected static TimeSpan m_advanceScheduledTask = new TimeSpan(0, 5, 0);
        /// <summary>
        /// ParseJobList asks to keep the OS awake while some job starts within this margin (ten
        /// minutes) from now.
        /// </summary>
        protected static TimeSpan m_wakeupMargin = new TimeSpan(0, 10, 0);
        /// <summary>
        /// Task names are this prefix plus the job's TaskUID; VerifyScheduledTasks lists tasks by
        /// this prefix, so tasks without it are ignored there.
        /// </summary>
        protected static string scheduledTaskNameBase = "Tormera_";
        protected static string splashScreenStarterINSTALL = "TormeraStarter.exe";
        protected static string splashScreenStarterDEV = "SplashScreenStarter.exe";

        //default values 
        public static TimeSpan s_defaultGapStartTime = new TimeSpan(0, 0, 1);

        /// <summary>
        /// The timer is started here, so ParseJobList begins running on the creating thread's
        /// dispatcher one second after construction, even before LoadListFromXML fills the list.
        /// </summary>
        public RTRecordingTimerBusinessLogic(IAutoRipConfig cfg, RTBusinessLogic bs)
        {
            _rtBusinessLogic = bs;
            _autoCfg = cfg;
            RecordingTimerDataModel = new RTRecordingTimerDataModel();

            _parseDispatcher = new DispatcherTimer();
            _parseDispatcher.Interval = new TimeSpan(0, 0, 1);
            _parseDispatcher.Tick += new EventHandler(OnParseTimer_Tick);
            _parseDispatcher.Start();
        }

        // Recording Timer List
        public RTRecordingTimerDataModel RecordingTimerDataModel
        {
            get;
            set;
        }

        /// <summary>
        /// Adds the job to the observable list but registers a scheduler task only for scheduled
        /// jobs; failed, stopped or running jobs are kept for display without a task.
        /// </summary>
        public void AddRecordingJob(RecordingTimerJob rc)
        {
            RecordingTimerDataModel.RecordingTimerList.Add(rc);
            if(rc.RecordingStatus == eRecordingTimerStatus.scheduled)
            {
                AddOrUpdateScheduledTask(rc, false);
            }
        }

        /// <summary>
        /// Returns false without changing anything when the stored job is running and the edit is
        /// recurring or moves the start time. Otherwise it copies the edit into the stored job and
        /// re-registers its task with update set, which deletes and recreates it.
        /// </summary>
        public bool UpdateRecordingJob(RecordingTimerJob rc, string taskUID)
        {
            RecordingTimerJob rt = RecordingTimerDataModel.GetRecordingJobByUID(taskUID);
            if(rt.IsRunning)
            {
                if (!rc.IsRunOnce)
                    return false;
                //allow to edit only the date
                if (rc.StartDateTime != rt.StartDateTime)
                    return false;
            }

            RecordingTimerDataModel.UpdateJob(rc, taskUID);

            AddOrUpdateScheduledTask(rc, true);

            return true;
        }

        /// <summary>
        /// Stops a running or starting job before removing it from the list, then deletes its
        /// scheduler task by name with the not-found error turned off, so a job that never had a
        /// task is fine.
        /// </summary>
        public void DeleteRecordingJob(RecordingTimerJob rc)
        {
            //if job is running stop it
            if (rc.RecordingStatus == eRecordingTimerStatus.running || rc.RecordingStatus == eRecordingTimerStatus.starting)
                _rtBusinessLogic.StopRecTimerJob(rc);

            RecordingTimerDataModel.RecordingTimerList.Remove(rc);

            RemoveScheduledTask(rc);
        }

        /// <summary>
        /// Deletes each job of the given list in turn, with the same stop and task removal as a
        /// single delete.
        /// </summary>
        public void DeleteRecordingJobList(List<RecordingTimerJob> lst)
        {
            foreach (RecordingTimerJob j in lst)
            {
                DeleteRecordingJob(j);
            }
        }

        /// <summary>
        /// Reads jobs from the XML file and passes the joblist version attribute to each job's
        /// FromXml. Scheduled jobs whose start has passed become failed with time_expired and are
        /// flagged for the missed-job message. Jobs saved while starting, running or stopping
        /// become stopped with an unknown code. Any exception, including a missing file, is logged
        /// and ends loading, and jobs added before it stay in the list.
        /// </summary>
        public void LoadListFromXML()
        {
            string path = _autoCfg.getAutoRipLocalAppDataFolder() + _xmlFilename;
            XmlDocument dom = new XmlDocument();
            // A null resolver keeps the loader from fetching external DTDs or entities that the
            // file refers to.
            dom.XmlResolver = null;
            try
            {
                dom.Load(path);
                string version = null;
                XmlNode jl = dom.SelectSingleNode("//joblist");
                if (jl != null)
                {
                    if (jl.Attributes != null && jl.Attributes.Count > 0)
                    {
                        version = jl.Attributes["version"].Value;
                    }
                }

                XmlNodeList nodes = dom.SelectNodes("//joblist//job");
                foreach (XmlNode node in nodes)
                {
                    RecordingTimerJob tt = new RecordingTimerJob(null);
                    tt.FromXml(node, version);
                    if (tt.RecordingStatus == eRecordingTimerStatus.scheduled && CheckIfExpired(tt))
                    {
                        // The split must come before the status change: MakeCopy copies
                        // RecordingStatus, and AddRecordingJob registers a task only for scheduled
                        // copies, so the next occurrence stays scheduled.
                        SplitRecurringJob(tt);
                        // the user didn't get the notification for finished recording
                        tt.RecordingStatus = eRecordingTimerStatus.failed;
                        tt.StopCode = eRecordingTimerStopCode.time_expired;
                        tt.ShowMissedJob = true;
                    }
                    if (tt.RecordingStatus == eRecordingTimerStatus.starting ||
                        tt.RecordingStatus == eRecordingTimerStatus.running ||
                        tt.RecordingStatus == eRecordingTimerStatus.stopping)
                    {
                        SplitRecurringJob(tt);
                        // we stopped ungracefully while this job was running
                        tt.RecordingStatus = eRecordingTimerStatus.stopped;
                        tt.StopCode = eRecordingTimerStopCode.unknown;
                    }

                    // Every job read is added, failed and stopped ones included, so they stay
                    // visible; only the scheduled ones get a scheduler task.
                    AddRecordingJob(tt);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.error, ex.Message);
            }
        }

        /// <summary>
        /// Writes the whole list under a joblist root tagged with version 1.0, and each job
        /// serialises itself through ToXml. Only the save is guarded, so a write failure is logged,
        /// not thrown.
        /// </summary>
        public void SaveListToXML()
        {
            XmlDocument dom = new XmlDocument();
            XmlElement list = dom.CreateElement("joblist");
            list.SetAttribute("version", _version);
            foreach (RecordingTimerJob job in RecordingTimerDataModel.RecordingTimerList)
            {
                job.ToXml(ref dom, ref list);
            }
            dom.AppendChild(list);
            try
            {
                string path = _autoCfg.getAutoRipLocalAppDataFolder() + _xmlFilename;
                dom.Save(path);
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.error, string.Format("Failed to save recording_file, exception {0}", e.Message));
            }
        }

        /// <summary>
        /// Sets the static default name, requests stream items for every job's StreamUID and
        /// attaches each returned item to all jobs with that UID. Being async void, it returns to
        /// its caller at the first await, and the caller does not see its exceptions.
        /// </summary>
        public async void LoadStationsName(string defaultStationName)
        {
            RecordingTimerJob.DefaultServerName = defaultStationName;
            List<string> requestedList = new List<string>();
            foreach (RecordingTimerJob tt in RecordingTimerDataModel.RecordingTimerList)
            {
                 requestedList.Add(tt.StreamUID);
            }

            List<RTStreamItem> lst = await _rtBusinessLogic.LoadStreamsForRecordingJobs(requestedList);
            if (lst != null)
            {
                foreach (RTStreamItem srv in lst)
                {
                    RecordingTimerDataModel.RecordingTimerList.Where(itm=>itm.StreamUID == srv.StreamUID).ToList().ForEach(k => k.StreamItem = srv);
                }
                //refresh the list so the view will display the stations names (this is needed only when there is no cached data)
                var tmp = RecordingTimerDataModel.RecordingTimerList;
                // Setting null and then the same list forces two change notifications; reassigning
                // the same instance alone would not notify, because the setter skips equal values.
                RecordingTimerDataModel.RecordingTimerList = null;
                RecordingTimerDataModel.RecordingTimerList = tmp;
            }
        }

        /// <summary>
        /// True when any scheduled job starts between now and 24 hours from now, both ends
        /// included.
        /// </summary>
        public bool HasJobsWithinNextTime()
        {
            TimeSpan after = new TimeSpan(24, 0, 0);
            DateTime now = DateTime.Now;

            foreach (RecordingTimerJob tt in RecordingTimerDataModel.RecordingTimerList)
            {
                if (tt.RecordingStatus == eRecordingTimerStatus.scheduled)
                {
                    if (tt.StartDateTime >= now && tt.StartDateTime <= now + after)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Returns the first job that matches both the stream UID and the status, or null.
        /// </summary>
        public RecordingTimerJob FindRecordingJob(string streamUID, eRecordingTimerStatus state)
        {
            return this.RecordingTimerDataModel.RecordingTimerList.FirstOrDefault(itm => (itm.StreamUID == streamUID) && (itm.RecordingStatus == state));
        }
        #region Helper Functions

        private static DateTime GetTimeForScheduledTask(DateTime dtStart)
        {
            return dtStart - m_advanceScheduledTask;
        }

        /// <summary>
        /// A job is expired only while it is still scheduled and once now minus one second has
        /// reached its start, e.g. a 20:00:00 start expires on any check from 20:00:01 on.
        /// </summary>
        protected bool CheckIfExpired(RecordingTimerJob job)
        {
            bool bExpired = false;

            DateTime beforeDate = DateTime.Now - s_defaultGapStartTime;

            if(beforeDate >= job.StartDateTime)
            {
                if(job.RecordingStatus == eRecordingTimerStatus.scheduled)
                {
                    bExpired = true;
                }

            }
            return bExpired;
        }
        #endregion

        #region Parsing Operation
        protected void OnParseTimer_Tick(Object sender, EventArgs e)
        {
            ParseJobList();
        }

        /// <summary>
        /// Scans a snapshot of the list, because SplitRecurringJob adds jobs and changing an
        /// ObservableCollection while enumerating it throws. For each job the checks run in this
        /// order: expiry, start window, end of duration, wake margin. Since expiry comes first, a
        /// scheduled job for 20:00:00 starts on a tick from 19:59:59 up to just before 20:00:01 and
        /// fails with time_expired after that. While RTBusinessLogic reports a critical operation,
        /// a due job is marked failed with critical_op instead of starting.
        /// </summary>
        protected void ParseJobList()
        {
            DateTime now = DateTime.Now;
            DateTime before = now - s_defaultGapStartTime;
            DateTime after = now + s_defaultGapStartTime;

            ObservableCollection<RecordingTimerJob> cpyList = new ObservableCollection<RecordingTimerJob>(RecordingTimerDataModel.RecordingTimerList);

            bool bKeepOSAwake = false;

            foreach (RecordingTimerJob tt in cpyList)
            {
                if(CheckIfExpired(tt))
                {
                    SplitRecurringJob(tt);
                    tt.RecordingStatus = eRecordingTimerStatus.failed;
                    tt.StopCode = eRecordingTimerStopCode.time_expired;
                    continue;
                }
                // Only scheduled jobs are started; a job already starting or running inside the
                // window is left as it is.
                if (before <= tt.StartDateTime && after >= tt.StartDateTime)
                {
                    if(tt.RecordingStatus == eRecordingTimerStatus.scheduled)
                    {
                        SplitRecurringJob(tt);
                        if (!_rtBusinessLogic.CriticalOperationState)
                        {
                            tt.RecordingStatus = eRecordingTimerStatus.starting;
                            _rtBusinessLogic.StartRecTimerJob(tt);
                        }
                        else
                        {
                            tt.RecordingStatus = eRecordingTimerStatus.failed;
                            tt.StopCode = eRecordingTimerStopCode.critical_op;
                        }
                     }
                }
                else if (now >= tt.StartDateTime + tt.Duration)
                {
                    // Once now reaches start plus Duration, a running or starting job is set to
                    // stopping and stopped; RipperStopped later turns it into stopped or failed.
                    if (tt.RecordingStatus == eRecordingTimerStatus.running || tt.RecordingStatus == eRecordingTimerStatus.starting)
                    {
                        tt.RecordingStatus = eRecordingTimerStatus.stopping;
                        _rtBusinessLogic.StopRecTimerJob(tt);
                    }
                }
                else if (tt.StartDateTime > now && tt.StartDateTime <= now + m_wakeupMargin)
                {
                    // Any job starting within the next ten minutes keeps the OS awake, whatever
                    // its status, as long as no earlier branch took it.
                    bKeepOSAwake = true;
                }
            }

            // The flag is recomputed on every tick, so sleep is allowed again on the first tick
            // with no job inside the margin.
            SetOSAwake(bKeepOSAwake);
        }

        /// <summary>
        /// A running job for the stream is taken first: with no TrackId it fails, otherwise it is
        /// stopped with a code mapped from stopCode. Code 10 gives connect_error, the user_request
        /// kill code gives cancelled, anything else gives unknown. If there is no running job, a
        /// stopping job (one ParseJobList ended on time) becomes stopped with finished, or failed
        /// when no track was recorded. The matched job's StopDate is set to now; when no job
        /// matches, nothing changes.
        /// </summary>
        public void RipperStopped(string streamUId, int stopCode)
        {
            //first seek a job with running state for the expected stream_id
            RecordingTimerJob tt = FindRecordingJob(streamUId, eRecordingTimerStatus.running);
            //if no job is in running state, find the job in stopping state
            if (tt != null)
            {
                if (string.IsNullOrEmpty(tt.TrackId)) //if no tracks were recorded it is a failure
                {
                    tt.RecordingStatus = eRecordingTimerStatus.failed;
                }
                else
                {
                    tt.RecordingStatus = eRecordingTimerStatus.stopped;

                    if (stopCode == 10)
                    {
                        tt.StopCode = eRecordingTimerStopCode.connect_error;
                    }
                    else if (stopCode == (int)RipperManager.eKillItemCode.user_request)
                    {
                        tt.StopCode = eRecordingTimerStopCode.cancelled;
                    }
                    else
                    {
                        tt.StopCode = eRecordingTimerStopCode.unknown;
                    }

                }
            }
            else
            {
                tt = FindRecordingJob(streamUId, eRecordingTimerStatus.stopping);
                if (tt != null)
                {
                    if (string.IsNullOrEmpty(tt.TrackId)) //if no tracks were recorded it is a failure
                    {
                        tt.RecordingStatus = eRecordingTimerStatus.failed;
                    }
                    else
                    {
                        tt.RecordingStatus = eRecordingTimerStatus.stopped;
                        tt.StopCode = eRecordingTimerStopCode.finished;
                    }
                }
            }
            if (tt != null)
            {
                tt.StopDate = DateTime.Now;
            }
        }


        /// <summary>
        /// Hands the registration to TaskUtil.Exec under a label; AddRecordingJob and
        /// UpdateRecordingJob do not use its result.
        /// </summary>
        private void AddOrUpdateScheduledTask(RecordingTimerJob rc, bool update)
        {
            TaskUtil.Exec("AddOrUpdateScheduledTaskImpl", () => AddOrUpdateScheduledTaskImpl(rc, update));
        }

        /// <summary>
        /// Without update, an existing task of the same name is kept unchanged; with update it is
        /// deleted and rebuilt, so changes to time, days or duration take effect.
        /// </summary>
        private void AddOrUpdateScheduledTaskImpl(RecordingTimerJob rc, bool update)
        {
            string taskName = scheduledTaskNameBase + rc.TaskUID;
            TaskService ts = new TaskService();
            Task ret = ts.FindTask(taskName, true);
            if (update)
            {
                ts.RootFolder.DeleteTask(taskName, false);
                ret = null;
            }
            if (null == ret)
            {
                TaskDefinition td = ts.NewTask();
                td.RegistrationInfo.Description = Resources.ScheduledTaskDescription;

                if (true == rc.IsRunOnce)
                {
                    TimeTrigger tt = new TimeTrigger();
                    tt.StartBoundary = GetTimeForScheduledTask(rc.StartDateTime);
                    // The one-off task ends at the scheduled start plus the duration plus the
                    // five-minute lead, which is the job's end: a one-hour job at 20:00 yields a
                    // task from 19:55 to 21:00.
                    tt.EndBoundary = tt.StartBoundary + rc.Duration + m_advanceScheduledTask;
                    td.Triggers.Add(tt);
                }
                else
                {
                    // The Sunday passed here is replaced by the job's DaysOfWeek below. The
                    // trigger fires weekly on those days, from five minutes before the first start
                    // until 1825 days later.
                    WeeklyTrigger wt = new WeeklyTrigger(DaysOfTheWeek.Sunday);
                    wt.StartBoundary = GetTimeForScheduledTask(rc.StartDateTime);
                    wt.EndBoundary = wt.StartBoundary + new TimeSpan(365 * 5, 0, 0, 0); //5 years
                    wt.WeeksInterval = 1;
                    wt.DaysOfWeek = rc.DaysOfWeek;
                    td.Triggers.Add(wt);
                }

                // The action runs the executable chosen by GetExePathForScheduledTask, with the
                // application directory as working directory; if no candidate exists, that path is
                // null.
                td.Actions.Add(new ExecAction(GetExePathForScheduledTask(), null, GenUtils.GetAppDir()));

                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.StopIfGoingOnBatteries = false;

                // WakeToRun lets the task wake the computer. The battery settings keep it from
                // being blocked or stopped on battery power, and a zero execution limit means it
                // has no time limit.
                td.Settings.WakeToRun = true;
                td.Settings.ExecutionTimeLimit = TimeSpan.Zero;
                td.Settings.AllowHardTerminate = false;
                // Expired tasks, such as a finished one-off trigger, are removed by Task Scheduler
                // ten days after they expire.
                td.Settings.DeleteExpiredTaskAfter = new TimeSpan(10, 0, 0, 0);
                td.Settings.Hidden = false;

                ts.RootFolder.RegisterTaskDefinition(taskName, td);
            }
        }

        /// <summary>
        /// Returns the first file present in the app directory, checking in order the installed
        /// starter, the development starter and the running executable's own name. Falling back to
        /// the last one logs a warning, because that executable does not put the machine back to
        /// sleep. Returns null when none exists.
        /// </summary>
        private string GetExePathForScheduledTask()
        {
            string check;

            string[] serviceNames = { splashScreenStarterINSTALL, splashScreenStarterDEV, Path.GetFileName(GenUtils.GetAppPath()) };

            for (int i = 0; i < serviceNames.Length; ++i)
            {
                check = Path.Combine(GenUtils.GetAppDir(), serviceNames[i]);
                if (File.Exists(check))
                {
                    if (i == serviceNames.Length - 1)
                    {
                        // this should occur only in production. If we detect TORMERA.exe that means we've failed to find tormeraSTARTER.exe
                        // if we do start tormera.exe instead of tormeraSTARTER.exe, we'll not able to put the machine to sleep again
                        Logger.Instance().WriteLog(LogLevels.warning, "Scheduled task got TORMERA.exe instead of tormeraSTARTER.exe; this will prevent go-back-to-sleep!!");
                    }

                    return check;
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes the job's task by name; the false argument suppresses the error when no such
        /// task exists.
        /// </summary>
        private void RemoveScheduledTask(RecordingTimerJob rc)
        {
            TaskService ts = new TaskService();
            ts.RootFolder.DeleteTask(scheduledTaskNameBase + rc.TaskUID, false);
        }

        #endregion

        #region Splitters
        /// <summary>
        /// Run-once jobs are left alone. For a recurring job, a copy is advanced with
        /// SkipToNextDate until its start is more than one second in the future; if SkipToNextDate
        /// returns false, the method returns with nothing changed. Otherwise the copy gets a new
        /// TaskUID and the original becomes run-once, with UserStartDate set to its own start. The
        /// original's task is removed, and the copy is added, which registers a new task when the
        /// copy is scheduled.
        /// </summary>
        private void SplitRecurringJob(RecordingTimerJob oldJob)
        {
            if (oldJob.IsRunOnce)
            {
                return;
            }

            RecordingTimerJob rcNew = RTRecordingTimerDataModel.MakeCopy(oldJob);
            DateTime dtNowCutoff = DateTime.Now + s_defaultGapStartTime;

            while (true)
            {
                if (!rcNew.SkipToNextDate())
                {
                    return;
                }
                if (rcNew.StartDateTime > dtNowCutoff)
                {
                    break; // found it!
                }
            }

            // A fresh UID is needed because MakeCopy kept the original's and the task name is
            // built from it; RemoveScheduledTask below still uses the old job's unchanged UID.
            rcNew.RebuildTaskUID();

            // change oldJob start date to the old start date (it is used for display)
            DateTime dtStart = oldJob.StartDateTime;
            oldJob.UserStartDate = dtStart;

            oldJob.IsRunOnce = true;

            // remove our 'single job', and set the next date for the recurring job

            RemoveScheduledTask(oldJob);

            AddRecordingJob(rcNew);
        }

        #endregion

        #region Manage scheduled tasks

        /// <summary>
        /// Lists every task whose name starts with the prefix and deletes, one at a time, those not
        /// named after the TaskUID of some job in the list. FindAllTasks and DeleteTask log their
        /// own errors. The message box therefore appears only for exceptions raised elsewhere in
        /// this method, and it uses the main window's title when there is one.
        /// </summary>
        internal async void VerifyScheduledTasks()
        {
            try
            {
                List<string> tasksToDel = new List<string>();

                // find scheduled task with jobs which are no longer in our list
                List<Task> foundTasks = await FindAllTasks();
                foreach (Task tsk in foundTasks)
                {
                    string taskName = tsk.Name;

                    bool found = false;

                    foreach (RecordingTimerJob job in RecordingTimerDataModel.RecordingTimerList)
                    {
                        if (taskName == scheduledTaskNameBase + job.TaskUID)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found) tasksToDel.Add(taskName);
                }

                // delete old/unused tasks
                foreach (string nameToDel in tasksToDel)
                {
                    await DeleteTask(nameToDel);
                }
            }
            catch (Exception)
            {
                System.Windows.Application app = System.Windows.Application.Current;
                string windowTitle = "";
                if (app != null && app.MainWindow != null) windowTitle = app.MainWindow.Title;
                MessageBox.Show(Resources.TaskSchedulerException, windowTitle);
            }
        }

        private System.Threading.Tasks.Task<List<Task>> FindAllTasks()
        {
            return TaskUtil.Exec("FindAllTasks", () =>
            {
                List<Task> tasks = new List<Task>();
                try
                {
                    TaskService ts = new TaskService();
                    // The regex anchors the prefix at the start of the task name, and the true
                    // argument searches subfolders as well.
                    tasks = ts.FindAllTasks(new System.Text.RegularExpressions.Regex("^" + scheduledTaskNameBase), true).ToList();
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.error, "FindAllTasks failed with: " + ex);
                }
                return tasks;
            });
        }

        private System.Threading.Tasks.Task DeleteTask(string nameToDel)
        {
            return TaskUtil.Exec("DeleteTask", () =>
            {
                try
                {
                    TaskService ts = new TaskService();
                    ts.RootFolder.DeleteTask(nameToDel, false);
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.error, "DeleteTask failed with: " + ex);
                }
            });
        }

        #endregion

        #region Go-back-to-Sleep Functions

        /// <summary>
        /// Last state sent to PowerManagement; SetOSAwake compares against it, so preventSleep is
        /// called only when the wanted state changes, not on every tick.
        /// </summary>
        private bool isOSSetAwake = false;

        private void SetOSAwake(bool shouldKeepOSAwake)
        {
            if (isOSSetAwake.CompareTo(shouldKeepOSAwake) != 0)
            {
                isOSSetAwake = shouldKeepOSAwake;
                PowerManagement.Instance.preventSleep(shouldKeepOSAwake, "RecordingJobs");
            }
        }
        #endregion

    }

}
