/*
 * Holds what the UI shows for the current job: its status text, its progress value and whether
 * progress is shown as continuous. Each notifying setter raises Notify only when the value
 * actually changes.
 */
namespace IxroVex.AutoRipContext
{
	public class JobCurrentState : ManagedInterfaces.BindableObject
	{
		private string _jobText;
		public string JobText
		{
			get { return _jobText; }
			set
			{
				if (_jobText != value)
				{
					_jobText = value;
					Notify("JobText");
				}
			}
		}

		private long _jobProgress = 0;
		public long JobProgress
		{
			get { return _jobProgress; }
			set
			{
				if (_jobProgress != value)
				{
					_jobProgress = value;
					Notify("JobProgress");
				}
			}
		}

		/// <summary>
		/// Read by JobLimitDataModel when it decides on continuous progress. Unlike the other
		/// properties, it raises no Notify.
		/// </summary>
		public bool IsJobActive {get; set;}

		private bool _isProgressContinous = false;
		public bool IsProgressContinous
		{
			get { return _isProgressContinous; }
			set
			{
				if (_isProgressContinous != value)
				{
					_isProgressContinous = value;
					Notify("IsProgressContinous");
				}
			}
		}
	}
}
