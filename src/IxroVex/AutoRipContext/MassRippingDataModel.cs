/*
 * Exposes mass-ripping options to the view. The genre filter's text, tooltip, visibility and state
 * come from the RTDataModel's server-side filter, while button and title states follow
 * JobLimitDataModel.IsMassRippingActive. The parallel limit passes straight through to
 * RippingLimitationDataModel. Only NoParallelLimit, IsJobLimit and CurrentRippingViewTitle raise
 * notifications; the other properties are computed on each read.
 */
using System.ComponentModel;
using ManagedConfig;

namespace IxroVex.AutoRipContext
{
	public class MassRippingDataModel: ManagedInterfaces.BindableObject
	{
		RTDataModel radioDataModel;
		RippingLimitationDataModel radioRipLimitDataModel;
		public MassRippingDataModel(RTDataModel rtDataModel, RippingLimitationDataModel radioRipLimitDataModel)
		{
			radioDataModel = rtDataModel;
            this.radioRipLimitDataModel = radioRipLimitDataModel;
		}

        public string CheckBox_ServerSideText
		{
			get
			{
				// The filter is fetched on each read, and the text is empty when there is none.
				ServerSide_Filter filter = radioDataModel.GetMassRipping_GenreTrackFilter();
				if (filter != null)
				{
					return filter.Description;
				}
				return string.Empty;				
			}
		}

		public string CheckBox_Tooltip_ServerSideText
		{
			get
			{
				ServerSide_Filter filter = radioDataModel.GetMassRipping_GenreTrackFilter();
				if (filter != null)
				{
					return filter.Tooltip;
				}
				return string.Empty;
			}
		}

		bool _isGenreFilterActive = true;
		/// <summary>
		/// While mass ripping runs, the filter's IsActive is reported (false if there is no filter)
		/// and the local value is ignored. Otherwise the local value is returned, which defaults to
		/// true.
		/// </summary>
		public bool IsGenreFilterActive
		{
			get
			{
				if (radioDataModel.JobLimitDataModel.IsMassRippingActive)
				{               
					ServerSide_Filter filter = radioDataModel.GetMassRipping_GenreTrackFilter();
					if (filter != null)
					{
						return filter.IsActive;
					}
					return false;
				}
				else
				{
					return _isGenreFilterActive;
				}                
			}

			// Only stores the local value and raises no notification.
			set
			{
				if (value != _isGenreFilterActive)
				{
					_isGenreFilterActive = value;
				}
			}
		}
		/// <summary>
		/// The checkbox is editable only while mass ripping is not active.
		/// </summary>
		public bool IsGenreFilterEnabled
		{
			get
			{
				return !radioDataModel.JobLimitDataModel.IsMassRippingActive;
			}
		}

		public bool IsGenreFilterVisible
		{
			get
			{
				ServerSide_Filter filter = radioDataModel.GetMassRipping_GenreTrackFilter();
				if (filter != null)
				{
					return true;
				}
				return false;
			}
		}

		public bool IsStartTitle
		{
			get
			{
				return !JobLimitDataModel.IsMassRippingActive;
			}
		}

		/// <summary>
		/// Returns 1 while mass ripping is active and 0 otherwise.
		/// </summary>
		public int Start_AdatptLimit_Btn_State
		{
			get
			{
				if (JobLimitDataModel.IsMassRippingActive)
					return 1;
				else
					return 0;
			}
		}
       
        public bool NoParallelLimit
        {
            get
            {
                return ParallelLimitDataModel.NoLimitSelected;
            }

            // The value is stored on RippingLimitationDataModel and compared there, so setting the
            // same value again raises no notification.
            set
            {
                if (value != ParallelLimitDataModel.NoLimitSelected)
                {
                    ParallelLimitDataModel.NoLimitSelected = value;
                    Notify("NoParallelLimit");
                }
            }
        }

		bool _isJobLimit = true;
		public bool IsJobLimit
		{
			get
			{
				return _isJobLimit;
			}

			set
			{
				if (_isJobLimit != value)
				{
					_isJobLimit = value;
					Notify("IsJobLimit");
				}
			}
		}

		private string currentRippingViewTitle;
		public string CurrentRippingViewTitle
		{
			get { return currentRippingViewTitle; }
			set
			{
				if (currentRippingViewTitle != value)
				{
					currentRippingViewTitle = value;
					Notify("CurrentRippingViewTitle");
				}
			}
		}


		public JobLimitDataModel JobLimitDataModel
		{
			get { return radioDataModel.JobLimitDataModel; }
		}
		
		public RippingLimitationDataModel ParallelLimitDataModel
		{
			get { return radioRipLimitDataModel; }
		}

	}   
}
