/*
 * Backs the job limit panel: builds the selectable job types and value lists, tracks which job is
 * running, and formats the remaining-work text. LoadResources must run first. It stores the
 * business logic used for size formatting, fills the lists from fixed token strings with the saved
 * config values preselected, and selects the saved job type; SaveToCfg writes the selections back.
 * StartJob and StopJob set RunningJob, after which UpdateJobSectionStatus derives footer
 * visibility, the button state and the recording-job flag on the RTDataModel. Progress arrives
 * through UpdateStatus, whose text depends on the running job type.
 */
using System;
using System.Collections.Generic;
using ManagedConfig;

namespace IxroVex.AutoRipContext
{
	public class JobLimitDataModel : ManagedInterfaces.BindableObject
	{
		RTDataModel radioDataModel;
		RunningJob runningJob;
		JobCurrentState jobCurrentState;

		List<JobItemData> jobTrackCountDisplayList;
		List<JobItemData> jobDataAmountDisplayList;
		List<JobItemData> jobTimeDisplayList;
		List<JobItemData> jobHoursList;
		List<JobItemType> jobTypesDisplayList;
		List<JobItemData> jobMinutestList;

		/// <summary>
		/// The type chosen in the editor, kept apart from runningJob.JobType; it decides which list
		/// JobDataDisplayList returns.
		/// </summary>
		JobItemType				currentJobTypeItem;

		AutoRip.IManagedRadioBussinessLogic managedBs;

		/// <summary>
		/// The four combinations of job running and mass ripping active, chosen by
		/// UpdateJobSectionStatus.
		/// </summary>
		public enum eJobButtonState
		{			
			noJobNoMassRiping = 0,
			noJobButMassRipping,
			jobButNoMassRipping,
			jobAndMassRipping
		}   
	

		/// <summary>
		/// Parsed by FillDataDisplayList. The spaces after the commas are harmless, because
		/// int.Parse accepts leading and trailing whitespace.
		/// </summary>
		static string trackTokens	= "5, 10, 20, 30, 50, 100, 200, 250, 300, 400, 500, 1000, 2000";
		static string dataTokens	= "1,2,3,5,20, 30, 50, 75, 100, 150, 200, 300, 500, 750, 1000, 1500, 2000, 3000, 5000, 7500, 10000, 15000, 20000, 30000";
		static string timeTokens	= "1,2,3,10, 15, 20, 30, 45, 60, 90, 120, 180, 300, 480, 720, 960, 1440";
		static string hourTokens	= "0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23";
		static string minuteTokens	= "0, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 55";


		/// <summary>
		/// The lists, managedBs and currentJobTypeItem stay null until LoadResources runs, so the
		/// members that read them need that call first.
		/// </summary>
		public JobLimitDataModel(RTDataModel rtDataModel)
		{
			radioDataModel = rtDataModel;

			jobCurrentState = new JobCurrentState();
			runningJob = new RunningJob();				
		}  

		/// <summary>
		/// The job is stored before IsJobActive is set so that SetPorgressContiousState sees an
		/// active job and turns continuous progress off. UpdateJobSectionStatus then reads
		/// IsJobRunning from the new type.
		/// </summary>
		public void StartJob(JobItemType type, JobItemData data1, JobItemData data2)
		{
			this.RunningJob.JobData1 = data1;
			this.RunningJob.JobData2 = data2;
			this.RunningJob.JobType = type;
			this.JobCurrentState.IsJobActive = true;
			SetPorgressContiousState();
			UpdateJobSectionStatus();
		}

		/// <summary>
		/// Clearing JobType makes GetRunningJobType return noLimit, so IsJobRunning becomes false.
		/// </summary>
		public void StopJob()
		{
			this.RunningJob.JobData1 = null;
			this.RunningJob.JobData2 = null;
			this.RunningJob.JobType = null;

			this.JobCurrentState.IsJobActive = false;

			// Resets progress to 0. With no running type, the text is the unlimited message if
			// mass ripping is active and empty otherwise.
			UpdateStatus(0, 0, 0);
			this.JobCurrentState.IsProgressContinous = false;
			// Recomputes the flag just cleared: since the job is now inactive, it turns true again
			// if mass ripping is still active.
			SetPorgressContiousState();
			UpdateJobSectionStatus();
		}

		/// <summary>
		/// Sets the bar to 0 and shows trackCount as the count so far. With no running job, that
		/// text appears only while mass ripping is active.
		/// </summary>
		public void UpdateTrackCountForUnlimitedJob(long trackCount)
		{       
			SetPorgressContiousState();
			this.JobCurrentState.JobProgress = 0;
			this.JobCurrentState.JobText = GetRemainData(trackCount, 0);
		}

		/// <summary>
		/// The first argument is the work done and the second the job total. For data and time jobs
		/// GetRemainData shows total minus done; for a track count job of 50 with 12 done, the text
		/// shows 12 and 50.
		/// </summary>
		public void UpdateStatus(long progresJobRemainData, long jobRangeRemainData, long progresJob)
		{					
			this.JobCurrentState.JobProgress = progresJob;
			this.JobCurrentState.JobText = GetRemainData(progresJobRemainData, jobRangeRemainData);
		}         		        

		public RunningJob RunningJob
		{
			get
			{
				return runningJob;
			}
		}

		public JobCurrentState JobCurrentState
		{
			get
			{                
				return jobCurrentState;
			}
		}

		public List<JobItemType> JobTypesDisplayList
		{
			get { return jobTypesDisplayList; }
		}

		/// <summary>
		/// Chooses the list by the editor's job type and returns null for any other type. It reads
		/// CurrentJobTypeItem without a null check.
		/// </summary>
		public List<JobItemData> JobDataDisplayList
		{
			get
			{
				if (CurrentJobTypeItem.JobType == JobLimit.eJobType.dataAmount)
					return jobDataAmountDisplayList;
				
				if (CurrentJobTypeItem.JobType == JobLimit.eJobType.trackCount)
					return jobTrackCountDisplayList;
				
				if (CurrentJobTypeItem.JobType == JobLimit.eJobType.timeDown)
					return jobTimeDisplayList;
				
				if (CurrentJobTypeItem.JobType == JobLimit.eJobType.endTime)
					return jobHoursList;

				return null;
			}
		}

		public List<JobItemData> JobDataMinutesList
		{
			get
			{
				return jobMinutestList;
			}
		}

		/// <summary>
		/// A new type swaps JobDataDisplayList, so the properties that depend on it are notified.
		/// The minute list's notifications are raised only when switching to endTime.
		/// </summary>
		public JobItemType CurrentJobTypeItem
		{
			get { return currentJobTypeItem; }
			set
			{
				if (value != currentJobTypeItem)
				{
					currentJobTypeItem = value;
					Notify("CurrentJobDataItem");
					Notify("JobDataDisplayList");
					if (currentJobTypeItem.JobType == JobLimit.eJobType.endTime)
					{
						Notify("CurrentJobDataMinuteItem");
						Notify("JobDataMinutesList");
					}
					Notify("IsSecondItemValueVisible");              
				}
			}
		}

		/// <summary>
		/// The selection lives in each item's IsCurrent flag rather than in a field, so every list
		/// keeps its own selection across type switches. The getter returns the first flagged item.
		/// </summary>
		public JobItemData CurrentJobDataItem
		{
			get
			{
				List<JobItemData> list = this.JobDataDisplayList;
				if (list != null)
				{
					foreach (JobItemData data in list)
					{
						if (data.IsCurrent)
							return data;
					}
				}

				return null;
			}

			// Clears every flag in the current list and then marks value, so a null value leaves
			// nothing selected. Change notifications come from the items, not from this property.
			set
			{
				List<JobItemData> list = this.JobDataDisplayList;

				if (list != null)
				{
					foreach (JobItemData data in list)
					{
						data.IsCurrent = false;
					}

					if (value != null)
						value.IsCurrent = true;
				}
			}
		}

		/// <summary>
		/// Same flag scheme for the minute list, which is paired with the hour list for an endTime
		/// job.
		/// </summary>
		public JobItemData CurrentJobDataMinuteItem
		{
			get
			{
				foreach (JobItemData data in jobMinutestList)
				{
					if (data.IsCurrent)
						return data;
				}

				return null;
			}

			set
			{
				foreach (JobItemData data in jobMinutestList)
				{
					data.IsCurrent = false;
				}

				if (value != null)
					value.IsCurrent = true;

			}
		}

		/// <summary>
		/// Only endTime needs the second picker, for minutes.
		/// </summary>
		public bool IsSecondItemValueVisible
		{
			get
			{
				if (CurrentJobTypeItem.JobType == JobLimit.eJobType.endTime)
					return true;

				return false;
			}
		}


		/// <summary>
		/// Returns 1 while a job is running and 0 otherwise.
		/// </summary>
		public int Start_Abort_Btn_State
		{
			get
			{
				if (IsJobRunning)
					return 1;
				else
					return 0;
			}
		}

		/// <summary>
		/// Progress is continuous only when mass ripping runs with no active job; an active job
		/// gets measured progress instead.
		/// </summary>
		void SetPorgressContiousState()
		{            
			if (isMassRippingActive && !jobCurrentState.IsJobActive)
			{
				this.JobCurrentState.IsProgressContinous = true;	
			}
			else
			{
				this.JobCurrentState.IsProgressContinous = false;
			}          
		}        

		/// <summary>
		/// The setter also notifies Create_ChangeJob_BtnState, although that stored value changes
		/// only in UpdateJobSectionStatus.
		/// </summary>
		bool isMassRippingActive = false;
		public bool IsMassRippingActive
		{
			get
			{
				return isMassRippingActive;
			}

			set
			{
				if (value != isMassRippingActive)
				{
					isMassRippingActive = value;
					Notify("IsMassRippingActive");
					Notify("Create_ChangeJob_BtnState");
					SetPorgressContiousState();
				}
			}
		}
       	

		/// <summary>
		/// Rebuilds lst from the tokens, one item per value with its formatted text. The item equal
		/// to iDefaultValue is marked current, or the first item if none matches. With hourTokens
		/// and a default of 7, that gives 24 items with "7" current; with a default of 99, "0" is
		/// current.
		/// </summary>
		void FillDataDisplayList(List<JobItemData> lst, string listTokens, JobLimit.eJobType iJobType, int iDefaultValue)
		{
			lst.Clear();
			// RemoveEmptyEntries drops empty pieces such as one after a trailing comma. A
			// non-numeric token makes int.Parse throw FormatException.
			string[] tokens = listTokens.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			var enumerator = tokens.GetEnumerator();
			bool foundDefault = false;
			while (enumerator.MoveNext())
			{
				string strValue = enumerator.Current as string;
				int iValue = int.Parse(strValue);
				string strDisplayValue = null;
				// endTime and trackCount show the plain number; any other type leaves the text
				// null.
				switch (iJobType)
				{
						case JobLimit.eJobType.dataAmount:
						strDisplayValue = TranslatableStrings.Instance.getFormattedAmountLimit(iValue, false);
						break;

						case JobLimit.eJobType.endTime:
						strDisplayValue = iValue.ToString();
						break;

						case JobLimit.eJobType.timeDown:
						strDisplayValue = TranslatableStrings.Instance.getFormattedTimeSpan(iValue);
						break;

						case JobLimit.eJobType.trackCount:
						strDisplayValue = iValue.ToString();
						break;
				}

				JobItemData item = new JobItemData(strDisplayValue, iValue);

				if (iValue == iDefaultValue)
				{
					item.IsCurrent = true;
					foundDefault = true;
				}
				lst.Add(item);
			}

			// default not found
			if (!foundDefault && lst.Count > 0)
			{
				// Ensures a non-empty list always has one selected entry.
				lst[0].IsCurrent = true;
			}
		}

		/// <summary>
		/// Scales the value by 1024 before formatting, so 5 becomes 5120. This needs managedBs,
		/// which is set by LoadResources.
		/// </summary>
		string FormatmemorySize(long value)
		{
			long lValue = value * 1024;
			return managedBs.FormatFileSizeLowPrecision(lValue);
		}

		/// <summary>
		/// The text follows the running job type, not the editor selection. noLimit shows the
		/// unlimited message only while mass ripping is active, data and time jobs show total minus
		/// done, and trackCount shows done and total.
		/// </summary>
		string GetRemainData(long jobProgress, long progressRange)
		{
			string strJobText = string.Empty;

			if (GetRunningJobType() == JobLimit.eJobType.noLimit)
			{
				if (IsMassRippingActive)
				{
					strJobText = string.Format(BelsaTra.Utils.GUIUtils.GetStringResource("IDS_JOB_UNLIMITED"), jobProgress);
				}				
			}
			else if (GetRunningJobType() == JobLimit.eJobType.dataAmount)
			{	
				strJobText = string.Format(BelsaTra.Utils.GUIUtils.GetStringResource("IDS_JOB_AMOUNTDATA"), FormatmemorySize(progressRange - jobProgress));				
			}
			else if (GetRunningJobType() == JobLimit.eJobType.endTime || GetRunningJobType() == JobLimit.eJobType.timeDown)
			{
				// The difference is taken as whole seconds, so 3725 gives 1:02:05 and 125 gives
				// 2:05.
				TimeSpan span = new TimeSpan(0, 0, 0,(int)(progressRange - jobProgress));
				long days = span.Days;
				// Days are folded into hours, so 90000 seconds shows as 25:00:00 rather than
				// wrapping at a day.
				long hours = span.Hours + days * 24;
				long minutes = span.Minutes;
				long seconds = span.Seconds;

				string strEndTime;
				if (hours > 0)
				{
					strEndTime = string.Format("{0}:{1:D2}:{2:D2}", hours, minutes, seconds);
				}
				else
				{
					strEndTime = string.Format("{0}:{1:D2}", minutes, seconds);
				}

				strJobText = string.Format(BelsaTra.Utils.GUIUtils.GetStringResource("IDS_JOB_ENDTIME"), strEndTime);
			}			
			else if (GetRunningJobType() == JobLimit.eJobType.trackCount)
			{												
				strJobText = string.Format(BelsaTra.Utils.GUIUtils.GetStringResource("IDS_JOB_TRACK"), jobProgress, progressRange);
			}

			return strJobText;
		}

		
		/// <summary>
		/// Writes the editor's type and, for each list, the first selected value. A list with no
		/// selected item leaves its config value untouched.
		/// </summary>
		public void SaveToCfg()
		{
			JobLimitConfig.Instance.JobType = (int)CurrentJobTypeItem.JobType;

			foreach (JobItemData data in jobTrackCountDisplayList)
			{
				if (data.IsCurrent)
				{
					JobLimitConfig.Instance.JobTrackCount = data.ItemValue;
					break;
				}
			}

			foreach (JobItemData data in jobDataAmountDisplayList)
			{
				if (data.IsCurrent)
				{
					JobLimitConfig.Instance.JobData = data.ItemValue;
					break;
				}
			}

			foreach (JobItemData data in jobTimeDisplayList)
			{
				if (data.IsCurrent)
				{
					JobLimitConfig.Instance.JobEndTime = data.ItemValue;
					break;
				}
			}

			foreach (JobItemData data in jobHoursList)
			{
				if (data.IsCurrent)
				{
					JobLimitConfig.Instance.JobTimeHour = data.ItemValue;
					break;
				}
			}

			foreach (JobItemData data in jobMinutestList)
			{
				if (data.IsCurrent)
				{
					JobLimitConfig.Instance.JobTimeMinutes = data.ItemValue;
					break;
				}
			}
		}


		/// <summary>
		/// The lists are filled before CurrentJobTypeItem is set, because that setter notifies
		/// properties that read them. If the saved type matches no entry, CurrentJobTypeItem stays
		/// null.
		/// </summary>
		public void LoadResources(AutoRip.IManagedRadioBussinessLogic managedBs)
		{
			this.managedBs = managedBs;

			jobTypesDisplayList = new List<JobItemType>();
			jobTypesDisplayList.Add(new JobItemType(BelsaTra.Utils.GUIUtils.GetStringResource("IDS_JOB_DATA_LIMIT"), JobLimit.eJobType.dataAmount));
			jobTypesDisplayList.Add(new JobItemType(BelsaTra.Utils.GUIUtils.GetStringResource("IDS_JOB_COUNTDOWN"), JobLimit.eJobType.timeDown));
			jobTypesDisplayList.Add(new JobItemType(BelsaTra.Utils.GUIUtils.GetStringResource("IDS_JOB_END_TIME"), JobLimit.eJobType.endTime));
			jobTypesDisplayList.Add(new JobItemType(BelsaTra.Utils.GUIUtils.GetStringResource("IDS_JOB_TRACK_COUNT"), JobLimit.eJobType.trackCount));


			jobTrackCountDisplayList = new List<JobItemData>();
			FillDataDisplayList(jobTrackCountDisplayList, trackTokens, JobLimit.eJobType.trackCount, JobLimitConfig.Instance.JobTrackCount);

			jobDataAmountDisplayList = new List<JobItemData>();
			FillDataDisplayList(jobDataAmountDisplayList, dataTokens, JobLimit.eJobType.dataAmount, JobLimitConfig.Instance.JobData);

			jobTimeDisplayList = new List<JobItemData>();
			FillDataDisplayList(jobTimeDisplayList, timeTokens, JobLimit.eJobType.timeDown, JobLimitConfig.Instance.JobEndTime);

			jobHoursList = new List<JobItemData>();
			FillDataDisplayList(jobHoursList, hourTokens, JobLimit.eJobType.endTime, JobLimitConfig.Instance.JobTimeHour);

			jobMinutestList = new List<JobItemData>();
			// Minutes use the endTime formatting, so they show as plain numbers.
			FillDataDisplayList(jobMinutestList, minuteTokens, JobLimit.eJobType.endTime, JobLimitConfig.Instance.JobTimeMinutes);

			int iValue = JobLimitConfig.Instance.JobType;
			foreach (JobItemType item in jobTypesDisplayList)
			{
				if (iValue == (int)item.JobType)
				{
					CurrentJobTypeItem = item;
					break;
				}
			}
		}

		public bool IsJobRunning
		{
			get
			{                
				return GetRunningJobType() != JobLimit.eJobType.noLimit;
			}
		}

		/// <summary>
		/// Returns noLimit whenever no job type is set, that is, before StartJob and after StopJob.
		/// </summary>
		public JobLimit.eJobType GetRunningJobType()
		{
			if (runningJob != null && runningJob.JobType != null)
			{
				return runningJob.JobType.JobType;
			}
			return JobLimit.eJobType.noLimit;
		}        

		eJobButtonState create_ChangeJob_BtnState;
		public eJobButtonState Create_ChangeJob_BtnState
		{
			get
			{
				return create_ChangeJob_BtnState;
			}

			set
			{
				if (value != create_ChangeJob_BtnState)
				{
					create_ChangeJob_BtnState = value;
					Notify("Create_ChangeJob_BtnState");
				}
			}
		}

		bool isRadioFooterVisible = false;
		public bool IsRadioFooterVisible
		{
			get
			{
				return isRadioFooterVisible;
			}

			set
			{
				if (value != isRadioFooterVisible)
				{
					isRadioFooterVisible = value;
					Notify("IsRadioFooterVisible");
				}
			}
		}

		/// <summary>
		/// IsJobBtnVisible is computed and has no setter, so this method is the way to raise its
		/// change notification.
		/// </summary>
		public void Notify_IsJobBtnVisible()
		{
			Notify("IsJobBtnVisible");
		}

		/// <summary>
		/// Hidden only when the single station view is visible and no job is running.
		/// </summary>
		public bool IsJobBtnVisible
		{
			get
			{
				if (!radioDataModel.RipDataContext.IsSingleStationViewVisible)
				{
					return true;
				}
				else if (radioDataModel.RipDataContext.IsSingleStationViewVisible && IsJobRunning)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Run after a job starts or stops. The footer shows for a job or for mass ripping, and the
		/// recording-job setter shows only when no job is running.
		/// </summary>
		public void UpdateJobSectionStatus()
		{
			// The non-short-circuit | evaluates both sides; the result is the same as with ||.
			IsRadioFooterVisible = IsJobRunning | IsMassRippingActive;
			Notify_IsJobBtnVisible();
			radioDataModel.RipDataContext.IsSetRecordingJobVisible = !IsJobRunning;

			if (IsJobRunning)
			{
				if (IsMassRippingActive)
				{
					Create_ChangeJob_BtnState = eJobButtonState.jobAndMassRipping;
				}
				else
				{
					Create_ChangeJob_BtnState = eJobButtonState.jobButNoMassRipping;
				}
			}
			else
			{
				if (IsMassRippingActive)
				{
					Create_ChangeJob_BtnState = eJobButtonState.noJobButMassRipping;
				}
				else
				{
					Create_ChangeJob_BtnState = eJobButtonState.noJobNoMassRiping;
				}
			}
		
		}
	}
}
