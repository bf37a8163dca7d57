/*
 * Holds the job started by JobLimitDataModel.StartJob: its type and the two selected values passed
 * in. StopJob sets all three to null. Each setter notifies only when the assigned reference
 * differs from the stored one.
 */
namespace IxroVex.AutoRipContext
{
	public class RunningJob : ManagedInterfaces.BindableObject
	{
		private JobItemType jobType;
		public JobItemType JobType
		{
			get { return jobType; }
			set
			{
				if (jobType != value)
				{
					jobType = value;
					Notify("JobType");
				}
			}
		}

		private JobItemData jobData1;
		public JobItemData JobData1
		{
			get { return jobData1; }
			set
			{
				if (jobData1 != value)
				{
					jobData1 = value;
					Notify("JobData1");
				}
			}
		}

		private JobItemData jobData2;
		public JobItemData JobData2
		{
			get { return jobData2; }
			set
			{
				if (jobData2 != value)
				{
					jobData2 = value;
					Notify("JobData2");
				}
			}
		}
	}
}
