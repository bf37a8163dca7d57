/*
 * Shows the program's dialogs from a CDialogDescription. ShowDialog checks the description and
 * refuses while a window is still open, flashing that window instead. It records the custom action
 * list and then dispatches on dialog_type to the buy-now, custom, license or bubble builder.
 * Custom and buy-now windows go through ShowModalOrModeless, which records the open window.
 * AfterDialogClose clears it and runs the update or action queued by
 * SetAfterCloseAction_UpdateTormera or SetAfterCloseActionID. Custom windows can be held back
 * until user activity through the delay handler. SizeAndPositionWindow turns DialogSize and
 * DialogPos into a window rectangle and applies it later through the dispatcher.
 */
using System;
using System.Windows;
using ManagedInterfaces;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;
using IxroVex;
using IxroVex.Utils;
namespace Dialog_API {
internal class DialogManager {
	#region EVENTS
	#endregion



	#region METHODS - Private
	#endregion



	#region METHODS - Public
	#endregion



	#region CONSTRUCTOR

	#endregion



	#region FIELDS
	/// <summary>
	/// Supplies the license manager, the dialog launcher and the delay handler used by every
	/// builder.
	/// </summary>
	DialogAPIData	data;
	#endregion



	#region PROPERTIES
	#endregion



	#region METHODS

	/// <summary>
	/// Set by ShowModalOrModeless and cleared by AfterDialogClose. While it is non-null, ShowDialog
	/// rejects new dialogs.
	/// </summary>
	Window	wndCurrentlyShowing = null;		//		only the last one
	/// <summary>
	/// Replaced on every ShowDialog call. It stays null when the description has no Custom area,
	/// and then GetActionObjectByID finds nothing.
	/// </summary>
	System.Collections.Generic.List<DialogAction>	listKnownCustomActions = null;	//	when we need to lookup ID-value

	/// <summary>
	/// Filled through SetAfterCloseActionID and consumed once by AfterDialogClose.
	/// </summary>
	ActionIDObject	lastAskedCustomAction = null;		//		used when we close a dialog after an Action

	/// <summary>
	/// Checked before lastAskedCustomAction in AfterDialogClose. While it is set, the pending
	/// custom action is not run.
	/// </summary>
	bool updateTormeraRequested = false;

	internal DialogManager ( DialogAPIData data )
	{
		this.data	= data;
	}

	//	false - dialog not displayed ( wrong info, already opened other, etc. )
	internal bool ShowDialog ( CDialogDescription dialogInfo, EnumTormeraFeatures feature ) {
		using ( new ScopedTraceNET("DialogManager.ShowDialog") ) {
			// Both checks are needed because every builder reads General without checking it.
			if ( dialogInfo == null || dialogInfo.General == null ) {
				Logger.Instance().DialogAPILog ( LogLevels.Error, "DialogDescription or it's General area is null. Cannot show the dialog." );
				return	false;
			}
	
			//	already showing a dialog
			if ( wndCurrentlyShowing != null ) {
				Logger.Instance().DialogAPILog ( LogLevels.Warning, "Another dialog is being displayed, so we won't show this one." );
				// Brings the blocking window forward and flashes it at idle priority, so the
				// refusal is visible to the user.
				HandleWindowFlashing ( wndCurrentlyShowing );
				return	false;
			}
	
			if ( dialogInfo.Custom != null )
				listKnownCustomActions	= dialogInfo.Custom.Actions;
			else
				listKnownCustomActions	= null;
	
			//	let dialogs decide for themself how they will be shown : don't pass a window reference, instead return a bool to show/not show a dialog
			switch ( ( eDialog_Type ) dialogInfo.General.dialog_type ) {
			case eDialog_Type.buynow:
				return	ShowTheBuyNow ( dialogInfo, feature );
			case eDialog_Type.custom_dialog:
				return	ShowTheCustomDialog ( dialogInfo );
			case eDialog_Type.enter_license:
				return	ShowTheUpdateLicenseDialog ( dialogInfo );
			case eDialog_Type.bubble:
				return	ShowTheBubble ( dialogInfo );
			default:
				Logger.Instance().DialogAPILog ( LogLevels.Warning, "Dialog type was not initialized, no dialog will be shown." );
				return	false;
			}
		}
	}

	private void HandleWindowFlashing ( Window wnd ) {
		UIDispatcher.Dispatcher.BeginInvoke ( System.Windows.Threading.DispatcherPriority.ApplicationIdle,
			
			(Action) delegate {
			GUIUtils.PopWindowToFront ( wnd );
			GUIUtils.FlashWindow ( wnd );
			}

			);
	}

	private bool ShowTheUpdateLicenseDialog ( CDialogDescription dialogInfo ) {
		DialogPos pos = null;
		if ( dialogInfo.License != null )
			pos = dialogInfo.License.pos;

		var ELDP = new ManagedInterfaces.LicenseEditDialogParams ( this.data._LicenseManager );
		ELDP.showModal				= dialogInfo.General.modal;
		ELDP.captionOverride		= dialogInfo.General.caption;
		ELDP.contentOveride			= dialogInfo.General.content;
		ELDP.dialogAPIPosistioningData = pos;
		ELDP.actionAfterDialogClosing	= AfterDialogClose;

		data._LicenseManager.openEditLicenseDlg ( ELDP );

		// Returns false after handing the dialog to the license manager. Its closing still reaches
		// AfterDialogClose through actionAfterDialogClosing.
		return	false;
	}

	private bool ShowTheCustomDialog ( CDialogDescription dialogInfo ) {
		if ( dialogInfo.Custom == null ) {
			Logger.Instance().DialogAPILog ( LogLevels.Warning, "Custom dialog type, but the Custom area is missing - nothing will be shown." );
			return	false;
		}

		// The frameless flag is derived from style here, and the same style value drives
		// WindowStyle further down.
		IGenericDialogAPIWnd	dlg = data.dialogLauncher.LaunchGenericDialogAPIWnd ( dialogInfo.Custom.size, dialogInfo.Custom.pos, dialogInfo.Custom.style == ( int ) eDialogStyle_Type.Frameless );
		dlg.SetLicenseManager ( data._LicenseManager );
		Window	dlgWnd = dlg.GetTheWindow();

		if ( dialogInfo.Custom.pos != null && dialogInfo.Custom.pos.type != ( int ) eDialogPos_Type.Arbitrary ) {		//	so the window is not shown in a wrong place with the chrome correction
			// Keeps the window off-screen until the deferred positioning moves it. Arbitrary
			// positions skip this because nothing moves them afterwards.
			dlgWnd.Top		= -5000;
		}

		GUIUtils.SetWindowOwner_MainWnd ( dlgWnd );


		try {
			if ( string.IsNullOrEmpty (dialogInfo.General.caption)==false )
				dlg.SetCaption ( dialogInfo.General.caption );

			if ( string.IsNullOrEmpty (dialogInfo.Custom.closebtnlbl)==false )
				dlg.SetCloseButtonText ( dialogInfo.Custom.closebtnlbl );

			//	showing borders? header and footer?
			Visibility header = Visibility.Collapsed, footer = Visibility.Collapsed;

			// Styles outside these three cases keep the window's own WindowStyle, with header and
			// footer collapsed. Frameless shows the header only when a close-button label exists.
			switch ( ( eDialogStyle_Type ) dialogInfo.Custom.style ) {
				case eDialogStyle_Type.Frameless:
					dlgWnd.WindowStyle = WindowStyle.None;
					header	= string.IsNullOrEmpty (dialogInfo.Custom.closebtnlbl)==true? Visibility.Collapsed: Visibility.Visible;
					footer	= Visibility.Collapsed;
					break;
				case eDialogStyle_Type.HeaderOnly:
					dlgWnd.WindowStyle = WindowStyle.SingleBorderWindow;
					header	= Visibility.Collapsed;
					footer	= Visibility.Collapsed;
					break;
				case eDialogStyle_Type.HeaderAndFooter:
					dlgWnd.WindowStyle = WindowStyle.SingleBorderWindow;
					header	= Visibility.Visible;
					footer	= Visibility.Visible;
					break;
			}

			dlg.SetChildVisibilities ( header, footer );
		} catch ( Exception ex ) {
			// Setup errors are only logged, and the window is still given content and shown.
			Logger.Instance().DialogAPILog ( LogLevels.Error, "DialogInfo incorrectly filled, Window was not inited. " + ex.Message );
		}

		try {
			// General.content is used as the page address for the embedded browser.
			dlg.SetWebBrowserURL ( dialogInfo.General.content );
		} catch ( Exception ex ) {
			Logger.Instance().DialogAPILog ( LogLevels.Error, "DialogInfo crashed reading contenturl. " + ex.Message );
		}

		DialogTimingStay	stayDetails = null;
		if ( dialogInfo.Custom.timing != null )
			stayDetails = dialogInfo.Custom.timing.stay;

		dlg.SetDialogTiming( stayDetails );

		//	delay timing
		if ( data.delayHandler != null && data.delayHandler.isInited == true && dialogInfo.Custom.timing != null && dialogInfo.Custom.timing.show_after == 1 ) {
			// Only one deferred window is held. A second deferred custom dialog overwrites these
			// fields before the first has shown.
			this.windowForDelayedShow	= dlgWnd;
			this.isModalDelayedShow		= dialogInfo.General.modal;

			data.delayHandler.NotifyAfterActivity ( ShowWindowAfterActivity, true );
		} else {
			ShowModalOrModeless ( dlgWnd, dialogInfo.General.modal );
		}

		// Returns true even when the window is deferred and not yet visible.
		return true;
	}

	private Window		windowForDelayedShow	= null;
	private bool		isModalDelayedShow		= true;
	/// <summary>
	/// Callback passed to the delay handler, which stops its own timer afterwards because autoStop
	/// is true.
	/// </summary>
	private void ShowWindowAfterActivity ( ) {
		ShowModalOrModeless ( windowForDelayedShow, isModalDelayedShow );
	}

	private bool ShowTheBubble ( CDialogDescription dialogInfo ) {
		if ( dialogInfo.Bubble == null ) {
			Logger.Instance().DialogAPILog ( LogLevels.Warning, "Bubble 'dialog' type, but the Bubble area is missing - nothing will be shown." );
			return	false;
		}

		int		durationMS				= 0;
		string	nextActionID			= null;
		string	nextActionFromWhereID	= null;

		// Duration is used only when stay.type is non-zero. Otherwise 0 is passed to LaunchBubble.
		if ( dialogInfo.Bubble.timing != null && dialogInfo.Bubble.timing.stay != null && dialogInfo.Bubble.timing.stay.type != 0 )
			durationMS						= dialogInfo.Bubble.timing.stay.duration;

		if ( dialogInfo.Bubble.Action != null && dialogInfo.Bubble.Action.Next_ActionID != null ) {
			nextActionID					= dialogInfo.Bubble.Action.Next_ActionID.uid;
			nextActionFromWhereID			= dialogInfo.Bubble.Action.Next_ActionID.source;
		}

		// Bubbles never go through ShowModalOrModeless, so they do not set wndCurrentlyShowing and
		// do not block later dialogs.
		data.dialogLauncher.LaunchBubble ( dialogInfo.General.caption, dialogInfo.General.content, durationMS, nextActionID, nextActionFromWhereID );

		return	true;
	}

	void	AfterDialogClose ( ) {
		// Cleared before the queued work runs, so an action that opens another dialog is not
		// refused.
		wndCurrentlyShowing		= null;

		// Runs the queued work on the UI thread, because this method is also reached from the
		// license dialog's closing callback.
		UIDispatcher.Invoke ( delegate ( ) {
			// see BuyNowDlg.BtnDownloadNow_Click for more details
			if ( updateTormeraRequested ) {
				// CloseTormera is queued with BeginInvoke so it runs after this delegate returns.
				// The flag is reset whether or not the update started.
				if ( EasyUpdateHelper.Instance.RunUpdate ( ) )
					UIDispatcher.Dispatcher.BeginInvoke ( (Action) delegate ( ) { data.dialogLauncher.CloseTormera();}  );
				else
					Logger.Instance().DialogAPILog ( LogLevels.Error, "Failed to start easy update" );
				updateTormeraRequested = false;
			} else if ( lastAskedCustomAction != null ) {
				ActionIDObject	a		= lastAskedCustomAction;
				lastAskedCustomAction	= null;

				DialogAPI.Instance.ExecuteAction ( a );
			}
		 } );
	}

	/// <summary>
	/// Hooked only on modeless windows. Modal windows call AfterDialogClose directly after
	/// ShowDialog returns.
	/// </summary>
	private void modelessDlgClosing(object sender, System.ComponentModel.CancelEventArgs e)
	{
		AfterDialogClose ( );
	}

	private bool ShowTheBuyNow ( CDialogDescription dialogInfo, EnumTormeraFeatures feature ) {
		BuyNowContent	buyNowContent;
		// For buy-now, General.content is the source passed to GetBuyNowXML. A download or parse
		// failure still shows the dialog, with ErrorCode set.
		buyNowContent = new BuyNowContent ( this.data._LicenseManager.getActiveTormeraView() );

		// try to download The MessageDataXML
		string xml = ServerCommunicationHelper.GetBuyNowXML ( dialogInfo.General.content );
		if ( string.IsNullOrEmpty( xml ) )
			buyNowContent.ErrorCode = " (ERROR: download failure)";
		else {
			try {
				buyNowContent.ParseXML( xml ); 
			} catch ( Exception ex ) {
				Logger.Instance().DialogAPILog ( LogLevels.Error, "error while parsing BuyNow XML: "+ex.Message );
				buyNowContent.ErrorCode = " (ERROR: invalid format)";
			}
		}

		buyNowContent.AdjustBuyNowReasonText ( feature, data._LicenseManager );

		try {
			// A content that asks for a web-page redirect is not shown, and false is returned.
			if ( buyNowContent.WebPageRedirectUri == null ) {				
				BuyNowDlg dlg = new BuyNowDlg ( buyNowContent, data._LicenseManager );
				GUIUtils.SetWindowOwner_MainWnd ( dlg );

				// A caption from the description replaces the custom close-button text. That text
				// is applied only when no caption is given and the feature is known.
				if ( string.IsNullOrEmpty (dialogInfo.General.caption)==false )
					dlg.Title = dialogInfo.General.caption;
				else {
					if ( feature != EnumTormeraFeatures.UNKNOWN ) {
						string	customCloseButtonText	= buyNowContent.GetBuyNowCloseButtonText ( feature );

						if ( string.IsNullOrEmpty ( customCloseButtonText ) == false )
							dlg.btnClose.Content	= customCloseButtonText;
					}
				}

				//	display the custom dialog position for buynow dialogs
				if ( dialogInfo.Buynow != null ) {
					if ( dialogInfo.Buynow.pos != null && dialogInfo.Buynow.pos.type != ( int ) eDialogPos_Type.Arbitrary ) {		//	so the window is not shown in a wrong place with the chrome correction
						dlg.Top		= -5000;
					}
					dlg.customDialogPos		= dialogInfo.Buynow.pos;
				}

				ShowModalOrModeless( dlg, dialogInfo.General.modal );

				return	true;
			}
			Logger.Instance().DialogAPILog ( LogLevels.Error, "Failed to show a buyNow dialog. BuyNowContent.WebPageRedirectUri is set but not supported anymore" );
			return	false;
		}
		catch ( Exception ex ) {
			Logger.Instance().DialogAPILog ( LogLevels.Error, "Failed to show a buyNow dialog. Exception info: " + ex.Message );
			return	false;
		}
	}

	/// <summary>
	/// Same buy-now window without the download: the special offer is cleared, dialogInfo may be
	/// null, and the window is modal unless General says otherwise.
	/// </summary>
	internal bool ShowFixedDialog ( CDialogDescription dialogInfo, EnumTormeraFeatures feature ) {
		using ( new ScopedTraceNET ( "DialogManager.ShowFixedDialog" ) ) {
			BuyNowContent	buyNowContent;
			buyNowContent = new BuyNowContent ( this.data._LicenseManager.getActiveTormeraView() );

			buyNowContent.AdjustBuyNowReasonText ( feature, data._LicenseManager );
			buyNowContent.ClearSpecialOffer ( );

			try {
				BuyNowDlg dlg = new BuyNowDlg ( buyNowContent, data._LicenseManager );
				GUIUtils.SetWindowOwner_MainWnd ( dlg );

				if ( feature != EnumTormeraFeatures.UNKNOWN ) {
					string	customCloseButtonText	= buyNowContent.GetBuyNowCloseButtonText ( feature );

					if ( string.IsNullOrEmpty ( customCloseButtonText ) == false )
						dlg.btnClose.Content	= customCloseButtonText;
				}

				//	display the custom dialog position for buynow dialogs
				if ( dialogInfo != null && dialogInfo.Buynow != null ) {
					if ( dialogInfo.Buynow.pos != null && dialogInfo.Buynow.pos.type != ( int ) eDialogPos_Type.Arbitrary ) {		//	so the window is not shown in a wrong place with the chrome correction
						dlg.Top		= -5000;
					}
					dlg.customDialogPos		= dialogInfo.Buynow.pos;
				}

				bool		dialogIsModal	= true;
				if ( dialogInfo != null && dialogInfo.General != null )
					dialogIsModal		= dialogInfo.General.modal;

				ShowModalOrModeless( dlg, dialogIsModal );

				return	true;
			}
			catch ( Exception ex ) {
				Logger.Instance().DialogAPILog ( LogLevels.Error, "Exception in ShowFixedDialog: " + ex.Message );
			}
			return	false;
		}
	}

	#region POSITIONING
	/// <summary>
	/// Starts from the window's current rectangle. Size is applied first. CoverTormera and
	/// FullScreen return early and skip positioning. CenterTormera and CenterDesktop return before
	/// the final SetWindowPosition, because centering does its own placement.
	/// </summary>
	public void	SizeAndPositionWindow ( Window dlg, DialogSize size, DialogPos pos, bool isFrameless ) {
		var		futureRect		= ChromeCorrectionHelper.GetWndRect ( dlg );

		//	size first
		if ( size != null ) {
			switch ( ( eDialogSize_Type ) size.type ) {
			case eDialogSize_Type.FixedSize:
				dlg.ResizeMode	= ResizeMode.NoResize;

				futureRect.Width	= size.dimension_x;
				futureRect.Height	= size.dimension_y;
				break;
			case eDialogSize_Type.Resizeable:
				if ( isFrameless )
					dlg.ResizeMode	= ResizeMode.CanResizeWithGrip;
				else
					dlg.ResizeMode	= ResizeMode.CanResize;

				futureRect.Width	= size.dimension_x;
				futureRect.Height	= size.dimension_y;
				break;
			// Covers the main window's size, or the startup size when no main window exists, and
			// centers on it at idle priority.
			case eDialogSize_Type.CoverTormera:
				dlg.ResizeMode	= ResizeMode.NoResize;

				//	resize, center, done!
				UIDispatcher.Dispatcher.BeginInvoke (
									System.Windows.Threading.DispatcherPriority.ApplicationIdle,
									(Action) delegate {
										Window		mainWnd	= null;
										if ( System.Windows.Application.Current != null  ) {
											mainWnd			= System.Windows.Application.Current.MainWindow;
										}

										Size	sizeToCoverTo;
										if ( mainWnd != null )
											sizeToCoverTo	= ChromeCorrectionHelper.GetWndRect ( mainWnd ).Size;
										else
											sizeToCoverTo	= MainWndStatus.Instance.MainWndStartupSize;

										ChromeCorrectionHelper.CenterWindowOnWindow ( dlg, mainWnd, sizeToCoverTo );
										}
										);

				return;
			case eDialogSize_Type.FullScreen:
				dlg.ResizeMode	= ResizeMode.NoResize;

			 UIDispatcher.Dispatcher.BeginInvoke (
					System.Windows.Threading.DispatcherPriority.ApplicationIdle,
					(Action) delegate {
						ChromeCorrectionHelper.SetWindowPosition ( dlg, GUIUtils.GetMyWorkArea ( dlg ) );
						}
					);
				return;
			}
		}

		//	positioning
		if ( pos != null ) {
			// Framed windows are moved in by SystemParameters.BorderWidth.
			double		borders		= 0;
			if ( dlg.WindowStyle != WindowStyle.None )
				borders				= SystemParameters.BorderWidth;

			// Stays empty when no main window exists, so RelativeTormera then measures from 0,0.
			var			mainWndRect	= new Rect (0, 0, 0, 0);

			if ( Application.Current != null && Application.Current.MainWindow != null ) {
				mainWndRect		= ChromeCorrectionHelper.GetWndRect ( Application.Current.MainWindow );
			}

			var			workArea	= GUIUtils.GetMyWorkArea ( dlg );
			switch ( ( eDialogPos_Type ) pos.type ) {
			case eDialogPos_Type.Arbitrary:
				dlg.WindowStartupLocation	= WindowStartupLocation.Manual;
				break;
			case eDialogPos_Type.CenterTormera:			//	will center on MainWindow
				UIDispatcher.BeginInvoke (
									delegate ( ) {
										Window	mainWnd	= null;
										if ( Application.Current != null )
											mainWnd			= Application.Current.MainWindow;

										ChromeCorrectionHelper.CenterWindowOnWindow ( dlg, mainWnd, futureRect.Size );
										}
										);
				return;		//	no future window transition - because of ChromeApplyFix
			case eDialogPos_Type.RelativeTormera:
				dlg.WindowStartupLocation	= WindowStartupLocation.Manual;
				futureRect.X		= mainWndRect.Left + pos.dist_x + borders;
				futureRect.Y		= mainWndRect.Top + pos.dist_y + borders;
				break;
			case eDialogPos_Type.RelativeDesktopTopLeft:
				dlg.WindowStartupLocation	= WindowStartupLocation.Manual;
				futureRect.X		= workArea.Left + pos.dist_x + borders;
				futureRect.Y		= workArea.Top + pos.dist_y + borders;
				break;
			case eDialogPos_Type.RelativeDesktopBottomRight:
				dlg.WindowStartupLocation	= WindowStartupLocation.Manual;
				//		"-1" makes the window position to a pixel
				futureRect.X		= workArea.Right - 1 - pos.dist_x - futureRect.Width - borders;
				futureRect.Y		= workArea.Bottom - 1 - pos.dist_y - futureRect.Height - borders;
				break;
			case eDialogPos_Type.CenterDesktop:
				UIDispatcher.BeginInvoke (
									delegate ( ) {
										ChromeCorrectionHelper.CenterWindowOnWindow ( dlg, null, futureRect.Size );
										}
										);
				return;		//	no future window transition - because of ChromeApplyFix
			}
		}

		// Applied through the dispatcher, so the rectangle is used after the calling code has
		// finished setting up the window.
		UIDispatcher.BeginInvoke ( delegate ( ) {
			ChromeCorrectionHelper.SetWindowPosition ( dlg, futureRect );
			} );
	}
	#endregion

	/// <summary>
	/// Records the window first so that ShowDialog rejects overlapping calls. A modal window blocks
	/// here and then runs the close handling. A modeless one runs it from its Closing event.
	/// </summary>
	void ShowModalOrModeless ( Window dlg, bool modal ) {
		wndCurrentlyShowing		= dlg;

		dlg.ShowInTaskbar	= true;

		if ( modal ) {
			dlg.ShowDialog();
			AfterDialogClose();
		} else {
			dlg.Closing		+= modelessDlgClosing;

			dlg.Show();
		}
	}

	/// <summary>
	/// Looks up the first action whose uid equals ID in the list saved by the last ShowDialog. It
	/// returns null when there is no list or no match.
	/// </summary>
	internal	ActionIDObject GetActionObjectByID ( string ID ) {
		if ( listKnownCustomActions == null )
			return	null;

		foreach ( var el in listKnownCustomActions ) {
			if ( el != null && el.Next_ActionID != null ) {
				if ( el.Next_ActionID.uid.Equals ( ID ) )
					return	el.Next_ActionID;
			}
		}

		return	null;
	}

	internal	void	SetAfterCloseActionID ( string actionID ) {
		// An unknown ID stores null and so clears any earlier pending action.
		lastAskedCustomAction	= GetActionObjectByID ( actionID );
	}

	internal	void	SetAfterCloseAction_UpdateTormera ( ) {
		updateTormeraRequested	= true;
	}

	//	displays a pre-buyNow dialog
	internal	void	ShowPreBuyDialog ( preBuyNowFeatures preBuyFeature, out bool shouldCallBuyNow ) {
		FeatureTexts	texts;
		texts					= new FeatureTexts ( data._LicenseManager.getActiveTormeraView() );

		string		landingPageCaption, landingPageDisclaimer, dialogCaption, dialogContent, checkboxText, buyNowReason, buyNowCloseButtonText;
		texts.GetPreBuyNowTexts ( preBuyFeature, out landingPageCaption, out landingPageDisclaimer, out dialogCaption, out dialogContent, out checkboxText, out buyNowReason, out buyNowCloseButtonText );

		shouldCallBuyNow		= data.dialogLauncher.LaunchPreBuyNowDialog ( landingPageCaption, landingPageDisclaimer, dialogCaption, dialogContent, checkboxText, buyNowReason, buyNowCloseButtonText );
	}
	#endregion
}
}
