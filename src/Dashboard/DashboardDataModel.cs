/*
 * View model for the dashboard, built on the shared broadcast view model. It tracks whether the
 * dashboard layout or the plain list layout is active, along with the items, the selection and the
 * tile information. It listens to its own property changes, so that editing the search text shows
 * or hides the proposals web control. From the current base path, search text and tile counts it
 * builds the parameters for dashboard server requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using IxroVex;
using IxroVex.Dialogs;
using jData.broadcast;
using BroadcastView;
using BroadcastView.Behavior;
using BelsaTra.Utils;
using jData.media;
using fastJSON;
using Dialog_API;
using BelsaTra.RSControls;

namespace Dashboard
{
	public class DashboardDataModel : BroadcastViewDataModel
	{
		private bool				isDashboardMode = true;
		private ObservableCollection<ListItemBase> items = new ObservableCollection<ListItemBase>();
        private List<object>		selectedItems = new List<object>();
		private DashboardTilesInfo	tilesInfo = new DashboardTilesInfo();

		public DashboardProposalsWebCtrlDataModel ProposalsWebCtrlDataModel { get; set; }

		public DashboardDataModel()
		{
			ProposalsWebCtrlDataModel = DialogAPI.Instance.dashboardProposalsWebCtrlDataModel;
			// SearchText changes raised through the base class come back here and update the
			// proposals visibility.
			PropertyChanged += DashboardDataModel_PropertyChanged;
		}

		void DashboardDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SearchText")
				updateDashboardProposalsWebCtrlVisibility();
		}

		public override void resetSearchTextTo(string newText)
		{
		}
		public void updateCommonViewData(jData.broadcast.ListView response)
		{
			this.CurrentBasePath = response.basePath;
		}
		public void enableComputeItemsSize(bool enable, string logText)
		{
			// Does nothing while no tiles panel is attached. The flag is inverted, so enable=false
			// asks the panel not to compute item sizes.
			if (CurrentTilesItemsPanel != null)
			{
				CurrentTilesItemsPanel.setDoNOTcomputeSizeOfItems((!enable), logText);
			}
		}

		/// <summary>
		/// Dashboard mode centres the tiles, uses even tiles per row and keeps size computation on
		/// resize; list mode aligns left, wraps normally and turns that computation off. Nothing
		/// changes while no panel is attached.
		/// </summary>
		public void updatePanelLayoutParameters()
		{
			if (CurrentTilesItemsPanel != null)
			{
				HorizontalAlignment alignment = isDashboardMode ? HorizontalAlignment.Center : HorizontalAlignment.Left;
				VirtualWrapPanelWithTilesAndLines.WrapType type = isDashboardMode ? VirtualWrapPanelWithTilesAndLines.WrapType.EVEN_TILES_IN_ROW_AND_SAME_ROWS_COUNT_COLUMNS : VirtualWrapPanelWithTilesAndLines.WrapType.NORMAL;

				DisableComputeItemsSizeOnResize = !isDashboardMode;
				CurrentTilesItemsPanel.HorizontalContentAlignment = alignment;
				CurrentTilesItemsPanel.WrapMode = type;
			}
		}

		/* Dashboard always has search enabled */
		public override bool isSearchAllowed()
		{
			return true;
		}

		#region Getter/Setter
		public bool HasDashboard
		{
			get { return TormeraInfo.Instance.HasDashboard; }
		}

		public bool IsDashboardMode
		{
			get { return isDashboardMode; }
		}

		public void setDashboardMode(bool isDashboardMode)
		{
			// The mode is stored before the panel is updated, so a later call to
			// updatePanelLayoutParameters, once a panel exists, applies it.
			this.isDashboardMode = isDashboardMode;
			updatePanelLayoutParameters();
			Notify("IsDashboardMode");
		}

		public ObservableCollection<ListItemBase> Items
		{
			get { return items; }
			set
			{
				SetAndNotify(ref items, value, "Items");
			}
		}

		public List<object> SelectedItems
		{
			get { return selectedItems; }
		}
		#endregion

		#region Show/Hide Web browser
		/// <summary>
		/// The proposals are visible only while the search text is null, empty or whitespace.
		/// </summary>
		private void updateDashboardProposalsWebCtrlVisibility()
		{
				// For example, "" or "   " shows the proposals, while "abc" hides them.
				ProposalsWebCtrlDataModel.IsVisible = String.IsNullOrWhiteSpace(SearchText);
		}
		#endregion

		public DashboardTilesInfo TilesInfo
		{
			get { return tilesInfo; }
		}
		public IxroVex.TormeraServerAPI.DashboardAPIParams getAPIParams(bool dashboard)
		{
			IxroVex.TormeraServerAPI.DashboardAPIParams apiParams = new IxroVex.TormeraServerAPI.DashboardAPIParams();
			apiParams.basePath = CurrentBasePath;
			apiParams.query = SearchText;
			// The dashboard flag and TilesInfo decide how many items are requested.
			apiParams.setItemsCount(TilesInfo, dashboard);
			return apiParams;
		}

	}
}
