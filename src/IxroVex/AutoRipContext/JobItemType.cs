/*
 * Pairs a display label with the job type it selects, as listed in JobLimitDataModel's job type
 * choices.
 */
namespace IxroVex.AutoRipContext
{
	public class JobItemType
	{        		
		public JobItemType(string str, JobLimit.eJobType  typ)
		{
			JobText = str;
			JobType = typ;
		}

		public string JobText { get; set; }

		public JobLimit.eJobType JobType { get; set; }        
	}
}
