/*
 * Serves as the bindable base for capture data models. It holds the active capture session, the
 * filtered item list, the catalog of capture sites and methods received from a server, and which
 * site or method was picked last. Server data enters through setSessionInformations, which resets
 * per-method help texts to resource defaults, overlays non-empty server texts, rebuilds the site
 * list and then raises OnSessionInformationsReceived. StartCaptureSession reuses an equal active
 * session, or stops everything and asks the subclass for a session of the requested method.
 * Subclasses supply the session objects, filtering, the report-problem URL and the start, stop and
 * cleanup behaviour.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace Capture
{
	
	
	public abstract class CommonAudioVideoDataModel : BindableObject
	{
		#region Subclassing

		/// <summary>
		/// Raised at the end of setSessionInformations, after the disclaimer, the method texts and
		/// the sites have all been updated.
		/// </summary>
		public delegate void SessionInformationsReceived();
		public event SessionInformationsReceived OnSessionInformationsReceived;

		#endregion

		#region Construct / Clean

		protected ICaptureDataModel captureDataModel;

		/// <summary>
		/// Starts with nothing selected. IsRunningInParallels is sampled once here, and afterwards
		/// only subclasses can change it.
		/// </summary>
		public CommonAudioVideoDataModel(ICaptureDataModel captureDataModel)
		{
			this.captureDataModel = captureDataModel;

			// Initialize
			LastSelectedSiteHintSourceKey = string.Empty;
			LastSelectedSessionId = string.Empty;
			LastSelectedSessionType = CaptureSessionMethod.None;
			WhatWasSelectedLast = LastSelected.None;
			IsRunningInParallels = MachineConfiguration.isRunningInParallels();
		}

		public abstract void StartOperations();
		public abstract void StopOperations();
		public abstract void Cleanup();
		public abstract void StopAll();

		#endregion

		/// <summary>
		/// Returns true when an equal session is already active, and nothing is restarted in that
		/// case. Otherwise it returns the new session's own start result. It returns false for a
		/// null sessionInfo or when GetCaptureSession yields null. A differing active session is
		/// stopped with StopAll before the new one is looked up.
		/// </summary>
		public bool StartCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
		{
			bool isCurrentSessionTheSame = false;
			// Session info is not state object, so we need to compare it on some specific properties
			if (sessionInfo != null)
			{
				if (ActiveSession != null)
				{
					// We don't need to start it again, already there!
					var currentSessionInfo = ActiveSession.CurrentSessionInfo;
					if (currentSessionInfo.Equals(sessionInfo))
						isCurrentSessionTheSame = true;
					else
						StopAll();
				}

				if (!isCurrentSessionTheSame)
				{
					var session = GetCaptureSession(sessionInfo.Method);
					if (session != null)
						return session.startCaptureSession(sessionInfo, runConfigurationWizard);
				}
			}

			return isCurrentSessionTheSame;
		}

		/// <summary>
		/// Does nothing when no session is active.
		/// </summary>
		public void StopCaptureSession()
		{
			if (ActiveSession != null)
				ActiveSession.stopCaptureSession();
		}

		public abstract CaptureSession GetCaptureSession(CaptureSessionMethod method);

		// Current Session
		CaptureSession activeSession = null;
		public CaptureSession ActiveSession
		{
			get { return activeSession; }
			set { SetAndNotify(ref activeSession, value); }
		}

		#region Handle Items Filtering

		public CaptureStatusDataModel StatusDataModel { get; protected set; }

		protected ObservableCollection<CapturedItem> filteredItems = new ObservableCollection<CapturedItem>();
		public ObservableCollection<CapturedItem> FilteredItems
		{
			get { return filteredItems; }
			protected set { SetAndNotify(ref filteredItems, value); }
		}

		// Flag to determine whether a placeholder should be show when there's no filtered item
		bool isFilteredItemsMoreThenZero = false;
		public bool IsFilteredItemsMoreThenZero
		{
			get { return isFilteredItemsMoreThenZero; }
			set { SetAndNotify(ref isFilteredItemsMoreThenZero, value); }
		}

		/// <summary>
		/// Reads the backing field, so it reflects whatever collection FilteredItems currently
		/// holds. The flag is not tied to collection changes and only refreshes when this is
		/// called, so callers must call it after altering or replacing the items.
		/// </summary>
		public void CheckForItemsExisting()
		{
			IsFilteredItemsMoreThenZero = filteredItems.Count > 0;
		}

		bool isNormalView = false;
		public bool IsNormalView
		{
			get { return isNormalView; }
			set { SetAndNotify(ref isNormalView, value); }
		}

		public abstract void ApplyCurrentFilters();
		public abstract void SetFilterText(string filterText);
		#endregion

		string searchUrl = string.Empty;
		public string SearchUrl
		{
			get { return searchUrl; }
			set { SetAndNotify(ref searchUrl, value); }
		}

		public bool IsRunningInParallels { get; protected set; }

		// All sites are saved here
		List<SiteSessionInfo> allSites = new List<SiteSessionInfo>();
		/// <summary>
		/// Returns the field itself, so changes made by callers show up in FindSite. Those changes
		/// are lost at the next setSessionInformations, which clears this list.
		/// </summary>
		public List<SiteSessionInfo> getAllSites()
		{
			return allSites;
		}

		/// <summary>
		/// Linear scan that returns the first site whose SiteSourceKey equals sourceKey, or null
		/// when none matches or the list is empty.
		/// </summary>
		public SiteSessionInfo FindSite(string sourceKey)
		{
			// Get the desired session
			foreach (SiteSessionInfo site in allSites)
			{
				if (site.SiteSourceKey.Equals(sourceKey))
					return site;
			}

			return null;
		}

		/// <summary>
		/// The order matters. Defaults are reset before server texts are applied, so a method
		/// absent from this server data falls back to resources instead of keeping older server
		/// text. Sites are built afterwards, so setDefaultMethodDataIfNeeded receives the updated
		/// method info.
		/// </summary>
		protected void setSessionInformations(Server_CaptureSessionsData serverData)
		{
			#region Disclaimer
			// Disclaimer
			SiteDisclaimer = serverData.Server_Disclaimer;
			#endregion

			#region Default methods
			// Fill up default data for all methods
			fillUpDefaultDataForAllMethods();
			// Apply data from server if any
			foreach (Server_CaptureMethodData data in serverData.Server_Methods)
			{
				CaptureSessionInfo info = CaptureSessionInfo.getMethodSessionInfo(data.Method);
				if (info != null)
				{
					fillUpMethodInfos_FromServer(info, data);
				}
			}
			#endregion

			#region Sites
			// Sites from any earlier call are discarded, not merged.
			allSites.Clear();
			foreach (Server_CaptureSiteData data in serverData.Server_Sites)
			{
				SiteSessionInfo info = new SiteSessionInfo(data);
				// Check for default information of it's session method
				info.setDefaultMethodDataIfNeeded(CaptureSessionInfo.getMethodSessionInfo(data.Method));
				allSites.Add(info);
			}
			#endregion

			// Raised last so that handlers see the complete new state.
			if (OnSessionInformationsReceived != null)
				OnSessionInformationsReceived();
		}

		SiteHintsDisclaimer siteDisclaimer = null;
		public SiteHintsDisclaimer SiteDisclaimer
		{
			get { return siteDisclaimer; }
			set { SetAndNotify(ref siteDisclaimer, value); }
		}

		/// <summary>
		/// Copies only non-empty server strings and keeps the defaults otherwise. Text1 maps to
		/// Instructions, and HelpSection1 to 3 map to tips and tricks, not detected and failed, in
		/// that order.
		/// </summary>
		void fillUpMethodInfos_FromServer(CaptureSessionInfo info, Server_CaptureMethodData serverData)
		{
			if (!string.IsNullOrEmpty(serverData.Text1))
				info.Instructions = serverData.Text1;
			if (!string.IsNullOrEmpty(serverData.HelpSection1))
				info.HelpSection_TipsAndTricks = serverData.HelpSection1;
			if (!string.IsNullOrEmpty(serverData.HelpSection2))
				info.HelpSection_NotDetected = serverData.HelpSection2;
			if (!string.IsNullOrEmpty(serverData.HelpSection3))
				info.HelpSection_Failed = serverData.HelpSection3;
		}
		
		/// <summary>
		/// Walks every value of CaptureSessionMethod and skips those for which getMethodSessionInfo
		/// returns null.
		/// </summary>
		void fillUpDefaultDataForAllMethods()
		{
			foreach (CaptureSessionMethod method in Enum.GetValues(typeof(CaptureSessionMethod)))
			{
				CaptureSessionInfo info = CaptureSessionInfo.getMethodSessionInfo(method);
				if (info != null)
				{
					info.Instructions = string.Empty;	// empty for every method, since it is Website specific stuff
					info.HelpSection_TipsAndTricks = GUIUtils.GetStringResource("SaveVideoDefaultSourceData_HelpSection_TipsAndTricks");
					info.HelpSection_NotDetected = GUIUtils.GetStringResource("SaveVideoDefaultSourceData_HelpSection_NotDetected");
					info.HelpSection_Failed = GUIUtils.GetStringResource("SaveVideoDefaultSourceData_HelpSection_Failed");
				}
			}
		}

		#region GiveFeedback

		public abstract string getReportProblemUrl();

		/// <summary>
		/// Opens the URL with Process.Start. Any exception, including one from getReportProblemUrl,
		/// is logged at PROD level and swallowed, so callers get no failure signal.
		/// </summary>
		public void giveFeedback()
		{
			try
			{
				var url = getReportProblemUrl();
				Process.Start(url);
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.PROD, "Error in CommonAudioVideoDataModel.giveFeedback()" + ex.Message);
			}
		}
		#endregion

		#region Last Selected Session

		public string LastSelectedSiteHintSourceKey { get; protected set; }

		public string LastSelectedSessionId { get; set; } 

		public CaptureSessionMethod LastSelectedSessionType { get; protected set; }

		public LastSelected WhatWasSelectedLast { get; protected set; }

		protected CaptureSessionInfo lastCaptureSession = null;
		public CaptureSessionInfo LastCaptureSession
		{
			get { return lastCaptureSession; }
			private set { SetAndNotify(ref lastCaptureSession, value); }
		}

		/// <summary>
		/// A null sessionInfo clears the site name, key, method and kind. Otherwise the kind is
		/// Method or Site according to IsMethod. LastCaptureSession is assigned last, so its change
		/// notification arrives after the other fields hold the new values. LastSelectedSessionId
		/// is left unchanged in both branches.
		/// </summary>
		public virtual void setLastSelectedSession(CaptureSessionInfo sessionInfo)
		{
			if (sessionInfo == null)
			{
				LastCapturedSiteName = string.Empty;
				LastSelectedSiteHintSourceKey = string.Empty;
				LastSelectedSessionType = CaptureSessionMethod.None;
				WhatWasSelectedLast = LastSelected.None;
			}
			else
			{
				LastCapturedSiteName = sessionInfo.SiteName;
				LastSelectedSiteHintSourceKey = sessionInfo.SiteSourceKey;
				LastSelectedSessionType = sessionInfo.Method;
				WhatWasSelectedLast = sessionInfo.IsMethod ? LastSelected.Method : LastSelected.Site;
			}

			// Last capture session
			LastCaptureSession = sessionInfo;
		}

		/// <summary>
		/// Resolves the stored selection against current data, for example after
		/// setSessionInformations has replaced the sites. A Site whose key is no longer in the list
		/// resolves to null, and the whole selection is then cleared. The same happens when nothing
		/// was selected.
		/// </summary>
		protected void setLastSelectedSession()
		{
			CaptureSessionInfo info = null;
			if (WhatWasSelectedLast == LastSelected.Method)
			{
				info = CaptureSessionInfo.getMethodSessionInfo(LastSelectedSessionType);
			}
			else if (WhatWasSelectedLast == LastSelected.Site)
			{
				info = FindSite(LastSelectedSiteHintSourceKey);
			}

			setLastSelectedSession(info);
		}
		#endregion

		#region Public properties

		bool isFeatureEnabled = false;
		public bool IsFeatureEnabled
		{
			get { return isFeatureEnabled; }
			protected set { SetAndNotify(ref isFeatureEnabled, value); }
		}

		bool isFeatureStarted = false;
		public virtual bool IsFeatureStarted
		{
			get { return isFeatureStarted; }
			set { SetAndNotify(ref isFeatureStarted, value); }
		}

		FeatureState featureState = FeatureState.None;
		public FeatureState FeatureState
		{
			get { return featureState; }
			set { SetAndNotify(ref featureState, value); }
		}

		#endregion

		#region Misc

		bool hasVisibleItems = false;
		public bool HasVisibleItems
		{
			get { return hasVisibleItems; }
			set { SetAndNotify(ref hasVisibleItems, value); }
		}

		string lastCapturedSiteName = string.Empty;
		// Last Site Info
		public string LastCapturedSiteName
		{
			get { return lastCapturedSiteName; }
			set { SetAndNotify(ref lastCapturedSiteName, value); }
		}
		#endregion

		public ICbUpdate CbUpdate
		{
			get { return cbUpdate; }
			set { SetAndNotify(ref cbUpdate, value); }
		}
		ICbUpdate cbUpdate = null;
	}
}
