/*
 * Six int settings of the last job limit. The private constructor registers each with 0, and every
 * property reads or writes its USER.JobLimit key through Config.Instance when used, keeping no
 * copy in the class.
 */
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// The last chosen recording job limit: its type and the value of each limit kind. Values live in the settings
    /// store under USER.JobLimit; the defaults are registered when Instance is created.
    /// </summary>
    public class JobLimitConfig
    {
        public static JobLimitConfig Instance { get; } = new JobLimitConfig();

        public const string key_JobType = "USER.JobLimit.JobType";
        public const string key_JobTrackCount = "USER.JobLimit.JobTrackCount";
        public const string key_JobData = "USER.JobLimit.JobData";
        public const string key_JobEndTime = "USER.JobLimit.JobEndTime";
        public const string key_JobTimeHour = "USER.JobLimit.JobTimeHour";
        public const string key_JobTimeMinutes = "USER.JobLimit.JobTimeMinutes";

        private JobLimitConfig()
        {
            // JobType is stored as a plain int. If it holds an eJobType value, the 0 default reads
            // as noLimit, which relies on that enum's numbering from 0 to 4 staying fixed.
            Config.Instance.Register(key_JobType, 0);
            Config.Instance.Register(key_JobTrackCount, 0);
            Config.Instance.Register(key_JobData, 0);
            Config.Instance.Register(key_JobEndTime, 0);
            Config.Instance.Register(key_JobTimeHour, 0);
            Config.Instance.Register(key_JobTimeMinutes, 0);
        }

        public int JobType
        {
            get { return Config.Instance.GetInt(key_JobType); }
            set { Config.Instance.Set(key_JobType, value); }
        }

        public int JobTrackCount
        {
            get { return Config.Instance.GetInt(key_JobTrackCount); }
            set { Config.Instance.Set(key_JobTrackCount, value); }
        }

        public int JobData
        {
            get { return Config.Instance.GetInt(key_JobData); }
            set { Config.Instance.Set(key_JobData, value); }
        }

        /// <summary>
        /// JobEndTime, JobTimeHour and JobTimeMinutes are three independent keys; setting one
        /// leaves the others as they were.
        /// </summary>
        public int JobEndTime
        {
            get { return Config.Instance.GetInt(key_JobEndTime); }
            set { Config.Instance.Set(key_JobEndTime, value); }
        }

        /// <summary>
        /// No range is enforced on the hour or the minutes, so a value such as 25 or 90 is stored
        /// as given.
        /// </summary>
        public int JobTimeHour
        {
            get { return Config.Instance.GetInt(key_JobTimeHour); }
            set { Config.Instance.Set(key_JobTimeHour, value); }
        }

        public int JobTimeMinutes
        {
            get { return Config.Instance.GetInt(key_JobTimeMinutes); }
            set { Config.Instance.Set(key_JobTimeMinutes, value); }
        }
    }
}
