/*
 * Holds one scheduled recording of a stream as a bindable model: its status, stop code, start date
 * and time, end time, duration and, for recurring jobs, the selected weekdays and next start.
 * Property setters keep linked time values in step, so changing the start or end time recomputes
 * the duration, and changing the duration moves the end time. Each such change also raises
 * notifications for derived properties such as StartDateTime and IsDataCorrect. FromXml fills
 * backing fields directly without those cascades and then rebuilds the derived values, while ToXml
 * writes the same fields back as child elements. Recurring jobs keep their next start in a
 * separate field that FixStartDateForRecurring and SkipToNextDate move forward day by day to a
 * selected weekday.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using ManagedInterfaces;
using IxroVex.Utils;
using Microsoft.Win32.TaskScheduler;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Each time of day is held twice: as a TimeSpan used for storage and calculation, and as a
    /// DateTime on the current day for editing; the setter of each pair updates the other.
    /// </summary>
    public class RecordingTimerJob : BindableObject
    {
        private string comment;
        private eRecordingTimerStatus recordingStatus;
        private eRecordingTimerStopCode stopCode;
        /// <summary>
        /// Duration kept as a time of day on 1 January 1970, e.g. 1 h 30 min is 01:30:00; only its
        /// hour, minute and second are ever read back.
        /// </summary>
        private DateTime duration_DateTime;
        /// <summary>
        /// A non-empty value makes IsPartialSuccess true and gives stopped jobs without a listed
        /// stop code the same icon as cancelled ones.
        /// </summary>
        private string trackId;
        private string streamUID;

        // recurring
        private DateTime userStartTime_DateTime;
        /// <summary>
        /// Start time as an offset from midnight; written to XML as whole minutes.
        /// </summary>
        private TimeSpan  userStartTime;
        private DateTime userEndTime_DateTime;
        /// <summary>
        /// End time as an offset from midnight; it may be earlier than the start, meaning the
        /// recording crosses midnight.
        /// </summary>
        private TimeSpan userEndTime;

        /// <summary>
        /// One hour (zero days, one hour); the gap between start and end for a new job.
        /// </summary>
        public static TimeSpan _defaultRecDuration = new TimeSpan(0, 1, 0, 0);


        // server info
        private RTStreamItem streamItem = null;

        // start time
        private DateTime userStartDate = RTRecordingTimerDataModel.GetDefaultStartTime();
        // end time
        private DateTime stopDate = new DateTime(year1, month1, day1);
        // duration
        private TimeSpan duration = _defaultRecDuration;

        /// <summary>
        /// Field initializers run before this body, so SetDefaultDayOfWeek reads the default
        /// recurring start. Setting start and then end through the DateTime properties runs the
        /// UserStartTime and UserEndTime cascades, so the duration is derived from the one-hour
        /// gap, including when that gap crosses midnight. No recurring start fix happens because
        /// isRunOnce starts as true.
        /// </summary>
        public RecordingTimerJob(string taskuid)
        {
            ShowMissedJob = false;
            TaskUID = taskuid;
            SetDefaultDayOfWeek();
             DateTime dtSYSDEFAULT = RTRecordingTimerDataModel.GetDefaultStartTime();
             UserStartTime_DateTime = dtSYSDEFAULT;
             UserEndTime_DateTime = dtSYSDEFAULT + _defaultRecDuration;
         }

        public CachedServerImage CachedLogoImage { get; private set; }

        public RTStreamItem StreamItem
        {
            get
            {
                return streamItem;
            }
            set
            {
                // Reference comparison keeps the cached logo when the same item is assigned again;
                // no change notification is raised for StreamItem or CachedLogoImage.
                if (streamItem != value)
                {
                    streamItem = value;
                    CachedLogoImage = new CachedServerImage(streamItem.Logo);
                }
            }
        }

        public bool ShowMissedJob
        {
            get;
            set;
        }

        public string ServerName
        {
            get
            {
                // Falls back to the shared DefaultServerName, initially empty, when no stream is
                // attached.
                if(StreamItem == null)
                   return DefaultServerName;
                return StreamItem.StreamName;
            }
        }
        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                if (value != comment)
                {
                    comment = value;
                    Notify("Comment");
                }
            }
        }
        public eRecordingTimerStatus RecordingStatus
        {
            get
            {
                return recordingStatus;
            }
            set
            {
                // IsDataCorrect skips its checks while the job is starting, running or stopping,
                // so a status change can flip its result.
                if (SetAndNotify(ref recordingStatus, value, "RecordingStatus"))
                {
                    Notify("IsDataCorrect"); // running => not editable => data must be correct
                }
            }
        }
        public eRecordingTimerStopCode StopCode
        {
            get
            {
                return stopCode;
            }
            set
            {
                SetAndNotify(ref stopCode, value, "StopCode");
            }
        }
        public DateTime UserStartDate
        {
            get
            {
                return userStartDate;
            }
            set
            {
                // StartDateTime for run-once jobs is built from this date, hence the extra
                // notifications.
                if (SetAndNotify(ref userStartDate, value, "UserStartDate"))
                {
                    Notify("StartDateTime");
                    Notify("IsDataCorrect"); // running => not editable => data must be correct
                }
            }
        }
        public DateTime StopDate
        {
            get
            {
                return stopDate;
            }
            set
            {
                // Compared with StartDateTime in RecordedJobLength; stored in XML as seconds since
                // 1970.
                SetAndNotify(ref stopDate, value, "StopDate");
            }
        }

        public DateTime Duration_DateTime
        {
            get
            {
                return duration_DateTime;
            }
            set
            {
                // Only the time-of-day part of the new value counts: 01:30:00 on any date moves
                // the end to start plus 1 h 30 min. Setting the end runs the UserEndTime cascade,
                // which recomputes duration from the rounded start and end minutes; the line after
                // then overwrites duration with the exact hours, minutes and seconds given here.
                if (SetAndNotify(ref duration_DateTime, value, "Duration_DateTime"))
                {
                    // when we set the duration, we also recompute the end date/time
                    UserEndTime_DateTime = UserStartTime_DateTime + new TimeSpan(Duration_DateTime.Hour, Duration_DateTime.Minute, Duration_DateTime.Second);
                    duration = new TimeSpan(Duration_DateTime.Hour, Duration_DateTime.Minute, Duration_DateTime.Second);
                    Notify("StartDateTime");
                    Notify("IsDataCorrect"); // running => not editable => data must be correct
                }
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
            set
            {
                // Sets only the TimeSpan; the end time and Duration_DateTime are left unchanged,
                // unlike the Duration_DateTime setter.
                SetAndNotify(ref duration, value, "Duration");
            }
        }

        public string TrackId
        {
            get
            {
                return trackId;
            }
            set
            {
                SetAndNotify(ref trackId, value, "TrackId");
            }
        }

        public bool IsPartialSuccess
        {
            get
            {
                // Any non-empty track id counts, whatever the status.
                if (!String.IsNullOrEmpty(TrackId))
                    return true;
                else
                    return false;
            }
        }

        public int RecordedJobLength
        {
            get
            {
                // Only stopped jobs report a length: the span from StartDateTime to the stop date,
                // rounded to minutes by RoundMinutes. A stop date before the start, such as the
                // 1970 initial value, gives 0.
                if (recordingStatus == eRecordingTimerStatus.stopped)
                {
                    DateTime dtStart = StartDateTime;
                    if (stopDate < dtStart)
                        return 0;
                    TimeSpan tsDuration = stopDate - dtStart;
                    return RTRecordingTimerDataModel.RoundMinutes(tsDuration);
                }
                return 0;
            }
        }

        /// <summary>
        /// returns the duration in minutes - which is stored in a timespan
        /// </summary>
        public int DurationMinutes
        {
            get
            {
                // Uses the same rounding as RecordedJobLength, so planned and recorded minutes can
                // be compared directly.
                return RTRecordingTimerDataModel.RoundMinutes(Duration);
            }
        }

        public string StreamUID
        {
            get
            {
                return streamUID;
            }
            set
            {
                // Plain field write without notification; FromXml and ToXml read and write it as
                // the stream id element.
                streamUID = value;
            }
        }
        public bool IsEditable
        {
            get
            {
                // Scheduled jobs are always editable; among active jobs only run-once ones are.
                return IsScheduled || (IsRunning && IsRunOnce);
            }
        }
        public bool IsScheduled
        {
            get
            {
                bool isScheduled = RecordingStatus == eRecordingTimerStatus.scheduled;
                return isScheduled;
            }
        }
        public bool IsRunning
        {
            get
            {
                // Starting, running and stopping all count as active; IsDataCorrect and IsEditable
                // depend on this grouping.
                return (RecordingStatus == eRecordingTimerStatus.stopping || RecordingStatus == eRecordingTimerStatus.starting || RecordingStatus == eRecordingTimerStatus.running);
            }
        }

        public bool HasToolTip
        {
            get
            {
                // Stop codes not listed under each status, and every status other than stopped and
                // failed, fall through to false.
                if (RecordingStatus == eRecordingTimerStatus.stopped)
                {
                    switch (StopCode)
                    {
                        case eRecordingTimerStopCode.finished:
                        case eRecordingTimerStopCode.cancelled:
                        case eRecordingTimerStopCode.critical_op:
                        case eRecordingTimerStopCode.bandwidth_limit:
                        case eRecordingTimerStopCode.connect_error:
                            return true;
                    }
                }
                if (RecordingStatus == eRecordingTimerStatus.failed)
                {
                    switch (StopCode)
                    {
                        case eRecordingTimerStopCode.time_expired:
                        case eRecordingTimerStopCode.server_running:
                        case eRecordingTimerStopCode.connect_error:
                        case eRecordingTimerStopCode.bandwidth_limit:
                        case eRecordingTimerStopCode.critical_op:
                            return true;
                    }
                }
                return false;
            }
        }
        public int RecordingStatusToIconIndex
        {
            get
            {
                // Index 0 for scheduled or any unlisted status, 1 for every active state, 2
                // finished, 3 failed with time_expired, 4 cancelled or stopped with a track id, 5
                // other failures and other stops without a track id.
                switch (RecordingStatus)
                {
                    case eRecordingTimerStatus.scheduled: return 0;
                    case eRecordingTimerStatus.starting: return 1;
                    case eRecordingTimerStatus.running: return 1;
                    case eRecordingTimerStatus.stopping: return 1;
                    case eRecordingTimerStatus.failed:
                        switch (StopCode)
                        {
                            case eRecordingTimerStopCode.time_expired: return 3;
                            default: return 5;
                        }
                    case eRecordingTimerStatus.stopped:
                        switch (StopCode)
                        {
                            case eRecordingTimerStopCode.finished: return 2;
                            case eRecordingTimerStopCode.cancelled: return 4;
                            default:
                                // Stopped for another reason: a recorded track id gives the same
                                // index as cancelled, otherwise the same as a failure.
                                if (!String.IsNullOrEmpty(TrackId))
                                    return 4;
                                else
                                    return 5;
                        }
                    default: return 0;
                }
            }
        }

        #region serialization

        /// <summary>
        /// Element names for the job XML; FromXml matches child names against them exactly, case
        /// included.
        /// </summary>
        public static string s_elemJob = "job";
        private static string s_elemComment = "comment";
        private static string s_elemStatus = "status";
        private static string s_elemStreamId = "streamid";
        private static string s_elemTrackId = "trackid";
        private static string s_elemStopCode = "stopcode";
        private static string s_elemStopTime = "stopTime";
        private static string s_elemTaskUid = "taskuid";
        private static string s_elemRunOnce = "runonce";
        private static string s_elemDaysOfWeek = "daysofweek";
        private static string s_elemDuration = "duration";
        private static string s_elemUStartTime = "ustarttime";
        private static string s_elemUEndTime = "uendtime";
        private static string s_elemUStartDate = "ustartdate";
        private static string s_elemStartRecurring = "startrecurring";

        /// <summary>
        /// Reference date 1 January 1970 for the seconds values in XML and for the date part of
        /// duration_DateTime; also the initial stop date.
        /// </summary>
        public static int year1 = 1970;
        public static int month1 = 1;
        public static int day1 = 1;

        protected double DateTimeToSeconds(DateTime dt)
        {
            // Plain tick difference with no time-zone conversion: 2 January 1970 00:00 gives
            // 86400, and earlier dates give negative values.
            return (dt - new DateTime(year1, month1, day1)).TotalSeconds;
        }

        public void FromXml(XmlNode xnode, string version)
        {
            // Writes backing fields directly, so no notifications fire and no setter cascade runs;
            // derived DateTime values are rebuilt after the loop. Unknown child elements are
            // ignored, and malformed numbers, booleans or enum names make the Parse calls throw.
            foreach (XmlNode xn in xnode.ChildNodes)
            {
                if (xn.Name == s_elemComment)
                {
                    comment = xn.InnerText;
                }
                else if (xn.Name == s_elemStatus)
                {
                    recordingStatus = (eRecordingTimerStatus)Int32.Parse(xn.InnerText);
                }
                else if (xn.Name == s_elemStreamId)
                {
                    streamUID = xn.InnerText;
                }
                else if (xn.Name == s_elemTrackId)
                {
                    trackId = xn.InnerText;
                }
                else if (xn.Name == s_elemStopCode)
                {
                    stopCode = (eRecordingTimerStopCode)Int32.Parse(xn.InnerText);
                }
                else if (xn.Name == s_elemStopTime)
                {
                    double seconds = Double.Parse(xn.InnerText);
                    // An empty version means the stop time is an OLE Automation date value (days
                    // with a fractional time) even though it is read into seconds; any other
                    // version means seconds since 1970, the form ToXml writes.
                    if (String.IsNullOrEmpty(version))
                    {
                        stopDate = DateTime.FromOADate(seconds);
                    }
                    else
                    {
                        DateTime dtStart = new DateTime(year1, month1, day1);
                        stopDate = dtStart.AddSeconds(seconds);
                    }
                }
                else if (xn.Name == s_elemTaskUid)
                {
                    TaskUID = xn.InnerText;
                }
                else if (xn.Name == s_elemRunOnce)
                {
                    // Written by bool.ToString as True or False, which Boolean.Parse accepts.
                    isRunOnce = Boolean.Parse(xn.InnerText);
                }
                else if (xn.Name == s_elemDaysOfWeek)
                {
                    // ToXml writes the flags with ToString, giving names such as "Monday, Friday"
                    // that Enum.Parse reads back.
                    daysOfWeek = (DaysOfTheWeek)Enum.Parse(typeof(DaysOfTheWeek), xn.InnerText);
                }
                else if (xn.Name == s_elemDuration)
                {
                    // Duration, start and end are whole minutes: 90 becomes 1 h 30 min, 1439
                    // becomes 23:59.
                    duration = new TimeSpan(0, Int32.Parse(xn.InnerText), 0);
                }
                else if (xn.Name == s_elemUStartTime)
                {
                    userStartTime = new TimeSpan(0, Int32.Parse(xn.InnerText), 0);
                }
                else if (xn.Name == s_elemUEndTime)
                {
                    userEndTime = new TimeSpan(0, Int32.Parse(xn.InnerText), 0);
                }
                else if (xn.Name == s_elemUStartDate)
                {
                    double seconds = Double.Parse(xn.InnerText);
                    DateTime dtStart = new DateTime(year1, month1, day1);
                    userStartDate = dtStart.AddSeconds(seconds);
                }
                else if (xn.Name == s_elemStartRecurring)
                {
                    double seconds = Double.Parse(xn.InnerText);
                    DateTime dtStart = new DateTime(year1, month1, day1);
                    _dtStartForRecurring = dtStart.AddSeconds(seconds);
                }
            }
            // no taskId? generate a unique id
            if (String.IsNullOrEmpty(TaskUID))
            {
                // The id is built from the current UTC time down to 100-nanosecond digits; pausing
                // first keeps ids generated for consecutive jobs in one load from matching.
                System.Threading.Thread.Sleep(1);
                TaskUID = CreateNewTaskUID();
            }
            // The times shown and edited follow the loaded ones.
            userStartTime_DateTime = RTRecordingTimerDataModel.GetCurrentDateTimeNoHours().Add(userStartTime);
            userEndTime_DateTime = RTRecordingTimerDataModel.GetCurrentDateTimeNoHours().Add(userEndTime);
            // Duration becomes a time of day on the reference date, e.g. 90 minutes gives 01:30,
            // the form the Duration_DateTime setter reads.
            duration_DateTime = new DateTime(year1, month1, day1).Add(duration);
            // in case the day of week is not set we must reset this
            if (!IsRunOnce)
            {
                // A recurring job with no weekdays gets the weekday of its loaded or default
                // recurring start; going through the DaysOfWeek setter also runs
                // FixStartDateForRecurring.
                if (DaysOfWeek <= 0)
                    SetDefaultDayOfWeek();
            }
        }
        /// <summary>
        /// Appends one job element under the given list node with one child per field, using the
        /// names FromXml reads; neither ref parameter is reassigned. Times and duration are cut to
        /// whole minutes by the int cast, so 90.5 minutes is stored as 90, and dates become seconds
        /// since 1970.
        /// </summary>
        public void ToXml(ref XmlDocument xmlDocument, ref XmlElement xmlJobListNode)
        {
            // here in every server node we will add the node for every job associated with a particular stream
            XmlElement xmlNodeH = xmlDocument.CreateElement(s_elemJob);
            xmlJobListNode.AppendChild(xmlNodeH);
            XmlElement xmlElement;

            xmlElement = xmlDocument.CreateElement(s_elemComment);
            xmlElement.InnerText = comment;
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemStatus);
            xmlElement.InnerText = String.Format("{0}", (Int32)recordingStatus);
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemStreamId);
            xmlElement.InnerText = streamUID;
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemTrackId);
            xmlElement.InnerText = trackId;
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemStopCode);
            xmlElement.InnerText = String.Format("{0}", (Int32)stopCode);
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemStopTime);
            // Always the seconds-since-1970 form, so a file read back needs a non-empty version
            // for FromXml to decode it the same way.
            xmlElement.InnerText = String.Format("{0}", DateTimeToSeconds(stopDate));
            xmlNodeH.AppendChild(xmlElement);

            // the job UID which we generate and which we do not show to the user
            xmlElement = xmlDocument.CreateElement(s_elemTaskUid);
            xmlElement.InnerText = TaskUID;
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemRunOnce);
            xmlElement.InnerText = IsRunOnce.ToString();
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemDaysOfWeek);
            xmlElement.InnerText = DaysOfWeek.ToString();
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemDuration);
            xmlElement.InnerText = String.Format("{0}", (Int32)this.Duration.TotalMinutes);
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemUStartTime);
            xmlElement.InnerText = String.Format("{0}", (Int32)this.UserStartTime.TotalMinutes);
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemUEndTime);
            xmlElement.InnerText = String.Format("{0}", (Int32)this.UserEndTime.TotalMinutes);
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemUStartDate);
            xmlElement.InnerText = String.Format("{0}", DateTimeToSeconds(userStartDate));
            xmlNodeH.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement(s_elemStartRecurring);
            // Written for run-once jobs too, although StartDateTime ignores it for them.
            xmlElement.InnerText = String.Format("{0}", DateTimeToSeconds(_dtStartForRecurring));
            xmlNodeH.AppendChild(xmlElement);

        }

        #endregion

        #region tooltip
        // on hasTooltip show tooltip where job failed
        public string GetFailedJobText()
        {
            // server name + comment maximum 50 characters, otherwise comment cut off
            string serverPart = ServerName;
            // The parts are trimmed only when their lengths add up to more than 100; each part may
            // then use 50 characters plus whatever the other leaves unused, with "..." taking
            // three of them.
            int serverPartLength = serverPart.Length;
            // A null comment counts as length 0 and adds nothing to the result.
            int commentPartLength = Comment == null ? 0 : Comment.Length;
            string commentPart = Comment;
            int maxLength = 50;

            // Neither part over 50 means the sum cannot pass 100, so whenever this block runs one
            // of the three branches applies.
            if (serverPartLength + commentPartLength > 100)
            {
                // both too long?
                if (serverPartLength > maxLength && commentPartLength > maxLength)
                {
                    // Both over 50: each keeps its first 47 characters plus "...", e.g. lengths 80
                    // and 60 both become 50.
                    serverPart = serverPart.Substring(0, maxLength - "...".Length);
                    serverPart += "...";
                    commentPart = commentPart.Substring(0, maxLength - "...".Length);
                    commentPart += "...";
                }
                // server part too long only
                else if (serverPartLength > maxLength && commentPartLength <= maxLength)
                {
                    // Server 80, comment 30: the server keeps 50 + 20 - 3 = 67 characters plus
                    // "...", so the two total 100.
                    serverPart = serverPart.Substring(0, maxLength + (maxLength - commentPartLength) - "...".Length);
                    serverPart += "...";
                }
                // comment part too long only
                else if (commentPartLength > maxLength && serverPartLength <= maxLength)
                {
                    // Server 20, comment 90: the comment keeps 50 + 30 - 3 = 77 characters plus
                    // "...".
                    commentPart = commentPart.Substring(0, maxLength + (maxLength - serverPartLength) - "...".Length);
                    commentPart += "...";
                }
            }

            // A non-empty comment is wrapped as a leading space and parentheses, e.g. "Radio
            // (News)".
            if (!String.IsNullOrEmpty(commentPart))
            {
                commentPart = String.Format(" ({0})", commentPart);
            }

            string result = serverPart + commentPart;
            return result;
        }

        #endregion

        #region jobUID

        /// <summary>
        /// a global job id
        /// </summary>
        public string TaskUID
        {
            // Set only inside this class: by the constructor, by FromXml, or regenerated through
            // CreateNewTaskUID.
            get;
            private set;
        }

        public static string CreateNewTaskUID()
        {
            var dtnow = DateTime.UtcNow;
            // Digits only, from the four-digit year down to seven fraction digits of the second,
            // 21 characters in all, so ids sort by creation time.
            var result = dtnow.ToString("yyyyMMddHHmmssfffffff");
            return result;
        }

        #endregion

        #region recurrency stuff

        public DateTime UserStartTime_DateTime
        {
            get
            {
                return userStartTime_DateTime;
            }
            set
            {
                // The date part of the value is dropped; the UserStartTime setter then rebinds the
                // stored DateTime to today.
                if (SetAndNotify(ref userStartTime_DateTime, value, "UserStartTime_DateTime"))
                {
                    UserStartTime = new TimeSpan(userStartTime_DateTime.Hour,userStartTime_DateTime.Minute,userStartTime_DateTime.Second);
                }
            }
        }

        /// <summary>
        /// task start time
        /// </summary>
        public System.TimeSpan UserStartTime
        {
            get
            {
                return userStartTime;
            }
            set
            {
                // Order matters: the duration is adapted first because FixStartDateForRecurring
                // calls IsDataCorrect, which checks the duration. The DateTime copy is written to
                // its field directly, so no UserStartTime_DateTime notification comes from here.
                if (SetAndNotify(ref userStartTime, value, "UserStartTime"))
                {
                    // keep UserStartTime_DateTime up to date
                    userStartTime_DateTime = RTRecordingTimerDataModel.GetCurrentDateTimeNoHours().Add(userStartTime);
                    // if we changed the start time, we adapt duration
                    AdaptDurationByTimes();
                    // fix date if changed
                    FixStartDateForRecurring();
                    Notify("StartDateTime");
                    Notify("IsDataCorrect"); // running => not editable => data must be correct
                }
            }
        }

        public DateTime UserEndTime_DateTime
        {
            get
            {
                return userEndTime_DateTime;
            }
            set
            {
                if (SetAndNotify(ref userEndTime_DateTime, value, "UserEndTime_DateTime"))
                {
                    UserEndTime = new TimeSpan(userEndTime_DateTime.Hour, userEndTime_DateTime.Minute, userEndTime_DateTime.Second);
                }
            }
        }

        /// <summary>
        /// task stop time
        /// </summary>
        public System.TimeSpan UserEndTime
        {
            get
            {
                return userEndTime;
            }
            set
            {
                // Unlike the start time, the end time does not move the recurring start, which
                // depends only on start time and weekdays.
                if (SetAndNotify(ref userEndTime, value, "UserEndTime"))
                {
                    // keep UserEndTime_DateTime up to date
                    userEndTime_DateTime = RTRecordingTimerDataModel.GetCurrentDateTimeNoHours().Add(userEndTime);
                    // we changed the end time => adapt duration
                    AdaptDurationByTimes();
                    Notify("StartDateTime");
                    Notify("IsDataCorrect"); // running => not editable => data must be correct
                    Notify("UserEndTime_DateTime");
                }
            }
        }

        /// <summary>
        /// Weekday flags from the task scheduler library; 0 means no day, which IsDataCorrect
        /// rejects for recurring jobs.
        /// </summary>
        private DaysOfTheWeek daysOfWeek = 0;

        public DaysOfTheWeek DaysOfWeek
        {
            get
            {
                return daysOfWeek;    
            }
            set
            {
                // Each RunsX property is derived from these flags, so all seven are notified on
                // any change.
                if (SetAndNotify(ref daysOfWeek, value, "DaysOfWeek"))
                {
                    FixStartDateForRecurring();
                    Notify("StartDateTime");
                    Notify("IsDataCorrect"); // running => not editable => data must be correct
                    Notify("RunsMonday");
                    Notify("RunsTuesday");
                    Notify("RunsWednesday");
                    Notify("RunsThursday");
                    Notify("RunsFriday");
                    Notify("RunsSaturday");
                    Notify("RunsSunday");
                }
            }
        }

        private void SetDefaultDayOfWeek()
        {
            // Picks the single weekday of the current recurring start; called by the constructor
            // and by FromXml when a recurring job has no weekdays.
            switch (_dtStartForRecurring.DayOfWeek)
            {
                case System.DayOfWeek.Monday: DaysOfWeek = DaysOfTheWeek.Monday; break;
                case System.DayOfWeek.Tuesday: DaysOfWeek = DaysOfTheWeek.Tuesday; break;
                case System.DayOfWeek.Wednesday: DaysOfWeek = DaysOfTheWeek.Wednesday; break;
                case System.DayOfWeek.Thursday: DaysOfWeek = DaysOfTheWeek.Thursday; break;
                case System.DayOfWeek.Friday: DaysOfWeek = DaysOfTheWeek.Friday; break;
                case System.DayOfWeek.Saturday: DaysOfWeek = DaysOfTheWeek.Saturday; break;
                case System.DayOfWeek.Sunday: DaysOfWeek = DaysOfTheWeek.Sunday; break;
            }
        }

        /// <summary>
        /// New jobs are run-once until changed.
        /// </summary>
        private bool isRunOnce = true;
        public bool IsRunOnce
        {
            get { return isRunOnce; }
            set
            {
                // StartDateTime switches between the run-once date and the recurring start, so it
                // is notified whenever the mode changes.
                if (SetAndNotify(ref isRunOnce, value, "IsRunOnce"))
                {
                    Notify("StartDateTime");
                    FixStartDateForRecurring();
                    Notify("IsDataCorrect"); // running => not editable => data must be correct
                }
            }
        }

        public bool IsDayOfWeekSelected(DaysOfTheWeek day)
        {
            // All bits of day must be set, so Monday|Friday is true only when both are selected.
            return ((DaysOfWeek & day) == day);
        }
        public void SelectDayOfWeek(DaysOfTheWeek day, bool on)
        {
            // Goes through the DaysOfWeek setter so the weekday notifications and the recurring
            // start fix run.
            if (on)
            {
                DaysOfWeek |= day;
            }
            else
            {
                DaysOfWeek &= ~day;
            }
        }

        public bool RunsMonday
        {
            get
            {
                return IsDayOfWeekSelected(DaysOfTheWeek.Monday);
            }
            set
            {
                SelectDayOfWeek(DaysOfTheWeek.Monday, value);
            }
        }
        public bool RunsTuesday
        {
            get
            {
                return IsDayOfWeekSelected(DaysOfTheWeek.Tuesday);
            }
            set
            {
                SelectDayOfWeek(DaysOfTheWeek.Tuesday, value);
            }
        }
        public bool RunsWednesday
        {
            get
            {
                return IsDayOfWeekSelected(DaysOfTheWeek.Wednesday);
            }
            set
            {
                SelectDayOfWeek(DaysOfTheWeek.Wednesday, value);
            }
        }
        public bool RunsThursday
        {
            get
            {
                return IsDayOfWeekSelected(DaysOfTheWeek.Thursday);
            }
            set
            {
                SelectDayOfWeek(DaysOfTheWeek.Thursday, value);
            }
        }
        public bool RunsFriday
        {
            get
            {
                return IsDayOfWeekSelected(DaysOfTheWeek.Friday);
            }
            set
            {
                SelectDayOfWeek(DaysOfTheWeek.Friday, value);
            }
        }
        public bool RunsSaturday
        {
            get
            {
                return IsDayOfWeekSelected(DaysOfTheWeek.Saturday);
            }
            set
            {
                SelectDayOfWeek(DaysOfTheWeek.Saturday, value);
            }
        }
        public bool RunsSunday
        {
            get
            {
                return IsDayOfWeekSelected(DaysOfTheWeek.Sunday);
            }
            set
            {
                SelectDayOfWeek(DaysOfTheWeek.Sunday, value);
            }
        }

        /// <summary>
        /// Active jobs are always reported correct. Otherwise the duration must be at least 59
        /// seconds and under 24 hours, so equal start and end times (duration 0) fail; a run-once
        /// start must be later than now with seconds dropped; a recurring job needs at least one
        /// weekday. A recurring start in the past is not checked.
        /// </summary>
        public bool IsDataCorrect
        {
            get
            {
                // no data check while recording
                if (!IsRunning)
                {
                    // does the duration make sense?
                    if (Duration.TotalSeconds < 59 || Duration.TotalSeconds >= (24 * 3600))
                        return false;
                    // does the start date make sense - is it at least in the future?
                    if (IsRunOnce && (StartDateTime <= RTRecordingTimerDataModel.GetCurrentDateTimeNoSec())) // now means => becomes failed 
                    {
                        return false;
                    }
                    if (!IsRunOnce)
                    {
                        // we did not check this in fixStartDate since this will not be called for for single-shot
                        bool hasDow = false;
                        // Enum.GetValues yields the seven System.DayOfWeek values; the loop stops
                        // at the first selected one.
                        foreach (DayOfWeek dow in Enum.GetValues(typeof(DayOfWeek)))
                        {
                            if (RunsInDayOfWeek(dow))
                            {
                                hasDow = true;
                                break;
                            }
                        }
                        if (!hasDow)
                            return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Moves the recurring start forward by whole days, keeping its time of day, to the next
        /// selected weekday strictly after it: from a Friday with Monday and Wednesday selected it
        /// lands on the following Monday, and a job selecting only that weekday moves seven days.
        /// It relies on at least one selected day, which IsDataCorrect requires for recurring jobs.
        /// </summary>
        public bool SkipToNextDate()
        {
            if (IsRunOnce)
                return false;

            DateTime dtIter = _dtStartForRecurring;
            while (true)
            {
                dtIter += new TimeSpan(1, 0, 0, 0);
                if (RunsInDayOfWeek(dtIter.DayOfWeek))
                {
                    _dtStartForRecurring = dtIter;
                    return true;
                }
            }
        }

        public void RebuildTaskUID()
        {
            TaskUID = CreateNewTaskUID();   // new id => scheduler knows its a new job
        }

        public bool RunsInDayOfWeek(DayOfWeek dow)
        {
            switch (dow)
            {
                // Maps System.DayOfWeek onto the library's flags through the RunsX properties.
                case System.DayOfWeek.Monday: return RunsMonday; 
                case System.DayOfWeek.Tuesday: return RunsTuesday;
                case System.DayOfWeek.Wednesday: return RunsWednesday;
                case System.DayOfWeek.Thursday: return RunsThursday;
                case System.DayOfWeek.Friday: return RunsFriday;
                case System.DayOfWeek.Saturday: return RunsSaturday;
                case System.DayOfWeek.Sunday: return RunsSunday;
            }
            // Reached only for values outside the seven named days.
            return false;
        }

        /// <summary>
        /// Next start of a recurring job; initialized before any constructor body runs, so
        /// SetDefaultDayOfWeek in the constructor reads this default.
        /// </summary>
        private DateTime _dtStartForRecurring = RTRecordingTimerDataModel.GetDefaultStartTime();

        public DateTime StartDateTime
        {
            get
            {
                // Run-once: the date of UserStartDate plus the start time rounded to minutes, e.g.
                // a start of 20:15 gives that day at 20:15; any time of day stored in
                // UserStartDate is dropped.
                if (IsRunOnce)
                    return new DateTime(userStartDate.Year, userStartDate.Month, userStartDate.Day).AddMinutes(RTRecordingTimerDataModel.RoundMinutes(userStartTime));
                else
                    return _dtStartForRecurring;
            }
            set
            {
                // Changes only the recurring start, which run-once jobs ignore, and raises no
                // notification.
                _dtStartForRecurring = value;
            }
        }

        private void AdaptDurationByTimes()
        {
            // Both times become minutes after midnight on the reference date, rounded by
            // RoundMinutes.
            DateTime recStart = new DateTime(year1, month1, day1).AddMinutes(RTRecordingTimerDataModel.RoundMinutes(userStartTime));
            DateTime recEnd = new DateTime(year1, month1, day1).AddMinutes(RTRecordingTimerDataModel.RoundMinutes(userEndTime));
            // An end earlier than the start means the recording crosses midnight: 23:00 to 01:00
            // moves the end a day on and gives 120 minutes, stored as 02:00 and 2 h.
            if (recEnd < recStart)
                recEnd += new TimeSpan(1, 0, 0, 0);
            TimeSpan tsDuration = new TimeSpan(0, RTRecordingTimerDataModel.RoundMinutes(recEnd - recStart), 0);
            // Only hours and minutes are kept; equal start and end yield 0. Fields are written
            // directly, so Duration_DateTime is notified but Duration is not.
            duration_DateTime = new DateTime(year1, month1, day1, tsDuration.Hours, tsDuration.Minutes, 0);
            duration = new TimeSpan(duration_DateTime.Hour, duration_DateTime.Minute, duration_DateTime.Second);
            Notify("Duration_DateTime");
        }

        public void FixStartDateForRecurring()
        {
            // Run-once jobs keep their start as entered, and invalid data, including no weekday
            // selected, is left alone; that check also guarantees the loop below finds a selected
            // day.
            if (IsRunOnce || !IsDataCorrect)
                return;

            // alter start date so that it is somewhere in the future
            DateTime nowTime = DateTime.Now;
            // Starts from today at the rounded start time and walks forward a day at a time. E.g.
            // a 09:00 Tuesday-and-Thursday job fixed on Tuesday at 10:00 keeps today's 09:00 only
            // if it lies within the start gap of now; otherwise Wednesday is skipped and Thursday
            // 09:00 is taken.
            DateTime dtStartForRecurring = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day).AddMinutes(RTRecordingTimerDataModel.RoundMinutes(userStartTime));
            while (true)
            {
                // DateTime.Now is read again on each pass; subtracting the business logic's start
                // gap lets a start slightly in the past still count.
                if (dtStartForRecurring > DateTime.Now - RTRecordingTimerBusinessLogic.s_defaultGapStartTime && RunsInDayOfWeek(dtStartForRecurring.DayOfWeek) )
                    break;
                dtStartForRecurring += new TimeSpan(1, 0, 0, 0);
            }

            _dtStartForRecurring = dtStartForRecurring;
        }

        #endregion

        // server name which might be printed when no server data present
        public static string DefaultServerName = String.Empty;
   }
}
