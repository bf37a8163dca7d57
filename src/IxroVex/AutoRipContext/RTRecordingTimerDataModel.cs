/*
 * Holds the observable list of recording jobs behind the bindings, and raises a change notice when
 * the list is replaced or a job is updated. Besides lookup by TaskUID and in-place update, it
 * offers static helpers to create and copy jobs and to round dates, times and durations to whole
 * minutes.
 */
using ManagedInterfaces;
using System;
using System.Collections.ObjectModel;

namespace IxroVex.AutoRipContext
{
    public class RTRecordingTimerDataModel : BindableObject
    {
        protected ObservableCollection<RecordingTimerJob> _recordingTimerList = null;


        public RTRecordingTimerDataModel()
        {
            _recordingTimerList   = new ObservableCollection<RecordingTimerJob>();
        }

        #region Bindings
        public RecordingTimerJob CurrentRecordingTimerJob
        {
            get; set;
        }

        public string SelectedUID
        {
            get; set;
        }

        /// <summary>
        /// Notifies only when a different instance is assigned; additions and removals inside the
        /// collection are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<RecordingTimerJob> RecordingTimerList
        {
            get { return _recordingTimerList; }
            set
            {
                if (value != _recordingTimerList)
                {
                    _recordingTimerList = value;
                    Notify("RecordingTimerList");
                }
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Copies only the comment and schedule fields onto the stored job with that UID; its
        /// stream, status and TaskUID stay as they are. The UID must belong to a listed job,
        /// because the lookup returns null otherwise.
        /// </summary>
        public void UpdateJob(RecordingTimerJob rc, string uid)
        {
            RecordingTimerJob rt = GetRecordingJobByUID(uid);

            rt.Comment = rc.Comment;
            rt.IsRunOnce = rc.IsRunOnce;
            rt.DaysOfWeek = rc.DaysOfWeek;
            rt.Duration = rc.Duration;
            rt.UserStartTime = rc.UserStartTime;
            rt.UserEndTime = rc.UserEndTime;
            rt.UserStartDate = rc.UserStartDate;
            rt.StartDateTime = rc.StartDateTime;
            Notify("RecordingTimerList");
        }



        /// <summary>
        /// Creates a job with a fresh UID for the given stream and sets it to scheduled, so
        /// AddRecordingJob registers its task.
        /// </summary>
        public static RecordingTimerJob CreateTempRecordingJob(RTStreamItem streamItem)
        {
            RecordingTimerJob  rc = new RecordingTimerJob(RecordingTimerJob.CreateNewTaskUID());
            rc.StreamItem = streamItem;
            rc.StreamUID = streamItem.StreamUID;
            // we need to set the state so that the AddScheduledTask to work
            rc.RecordingStatus = eRecordingTimerStatus.scheduled ;
            return rc;
        }

       

        /// <summary>
        /// The copy keeps the source's TaskUID, so a caller that adds it as a separate job must
        /// give it a new one, as SplitRecurringJob does with RebuildTaskUID.
        /// </summary>
        public static RecordingTimerJob MakeCopy(RecordingTimerJob rc)
        {
            RecordingTimerJob rcNew = new RecordingTimerJob(rc.TaskUID);
            rcNew.StreamItem = rc.StreamItem;
            rcNew.StreamUID = rc.StreamUID;

            rcNew.RecordingStatus = rc.RecordingStatus;
            rcNew.StopCode = rc.StopCode;
            rcNew.Comment = rc.Comment;
            rcNew.TrackId = rc.TrackId;
            rcNew.StopDate = rc.StopDate;

            rcNew.IsRunOnce = rc.IsRunOnce;
            rcNew.DaysOfWeek = rc.DaysOfWeek;
            rcNew.Duration = rc.Duration;

            rcNew.UserStartTime = rc.UserStartTime;
            rcNew.UserEndTime = rc.UserEndTime;
            rcNew.UserStartDate = rc.UserStartDate;
            rcNew.StartDateTime = rc.StartDateTime;

            return rcNew;
        }

        /*set hours, minutes, seconds and miliseconds to 0*/
        public static DateTime GetCurrentDateTimeNoHours()
        {
            DateTime dt = DateTime.Now;
            // Subtracts the time-of-day parts, e.g. 14:35:20.250 becomes 00:00 on the same day.
            dt = dt.Subtract(new TimeSpan(0, dt.Hour, dt.Minute, dt.Second, dt.Millisecond));
            return dt;
        }

        public static DateTime GetCurrentDateTimeNoSec()
        {
            DateTime dt = DateTime.Now;
            return RoundDateTime(dt);
        }

        /// <summary>
        /// Rounds up to the next whole minute when seconds are left over, dropping milliseconds:
        /// 1:20:30 becomes 1:21:00, and 0:59:30 becomes 1:00:00 because the constructor carries 60
        /// minutes into an hour.
        /// </summary>
        public static TimeSpan RoundTimeSpan(TimeSpan ts)
        {
            if (ts.Seconds > 0)
                return new TimeSpan(ts.Days, ts.Hours, ts.Minutes + 1, 0, 0);
            return ts;
        }

        public static DateTime RoundDateTime(DateTime dt)
        {
            // Truncates seconds and milliseconds: 14:35:20 becomes 14:35:00.
            dt = dt.Subtract(new TimeSpan(0, 0, 0, dt.Second, dt.Millisecond));
            return dt;
        }

        //the default start time is the next full hour that is at least 10 minutes away
        public static DateTime GetDefaultStartTime()
        {
            // E.g. at 14:35 the next full hour, 15:00, is 25 minutes away and is returned; at
            // 14:52 it is only 8 minutes away, so 16:00 is returned.
            DateTime dt = GetCurrentDateTimeNoSec();
            DateTime res = dt.AddHours(1);
            res = res.Subtract(new TimeSpan(0, dt.Minute, dt.Second));
            if (res.Subtract(dt).TotalMinutes >= 10)
                return res;
            res = res.AddHours(1);
            return res;
        }

        /// <summary>
        /// Returns the duration in minutes rounded up, using whole seconds: 120 s gives 2, 121 s
        /// gives 3, and a fraction of a second is dropped first.
        /// </summary>
        public static int RoundMinutes(TimeSpan ds)
        {
            int result = 0;

            double timespan = ds.TotalSeconds;
            int remainder = (int)timespan % 60;
            int division = (int)timespan / 60;
            if (remainder > 0)
            {
                result = division + 1;
            }
            else
            {
                result = division;
            }
            return result;
        }

        /// <summary>
        /// Rounded total minutes less the hours part: 1:20:30 gives 81 - 60 = 21.
        /// </summary>
        public static int GetMinutesComponent(TimeSpan ds)
        {
            int minutes = RoundMinutes(ds);
            minutes = minutes - 60 * ds.Hours;
            return minutes;
        }

        /// <summary>
        /// Puts each missed job (failed with time_expired and flagged) on its own tab-indented line
        /// and clears its flag, so each is reported once; returns an empty string when there are
        /// none.
        /// </summary>
        public string FailedJobsMessage()
        {
            string message = string.Empty;
            foreach (RecordingTimerJob j in RecordingTimerList)
            {
                if (j.ShowMissedJob && j.RecordingStatus == eRecordingTimerStatus.failed && j.StopCode == eRecordingTimerStopCode.time_expired)
                {
                    message += "\t - " + j.GetFailedJobText() + "\n";
                    j.ShowMissedJob = false;
                }
            }
            return message;
        }

        /// <summary>
        /// Returns the first job whose TaskUID equals uid, or null for an empty uid or when nothing
        /// matches.
        /// </summary>
        public RecordingTimerJob GetRecordingJobByUID(string uid)
        {
            if (string.IsNullOrEmpty(uid))
                return null;
            foreach (RecordingTimerJob rc in RecordingTimerList)
            {
                if (rc.TaskUID.Equals(uid))
                    return rc;
            }
            return null;
        }
        #endregion

    }
}
