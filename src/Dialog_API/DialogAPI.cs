/*
 * Reports client state to a server, keeps the update block the server sends back, and turns it
 * into dialogs, button states, context menu entries and web control data. Reporting runs either
 * synchronously through ReportToServer or on a background thread started by
 * BeginReportingToServerAsync. Both paths go through StartReporting, which stores the block in
 * data while the isInReporting flag makes the readers return empty results until FinishReporting
 * clears it. UI work is routed through UIDispatcher. DialogSessionData records which dialogs
 * already appeared at startup and at exit, so that the additional dialog is skipped when another
 * window was already shown there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using ManagedInterfaces;

using BelsaTra.Utils;
using BelsaTra.ArtistBrowser;
using BelsaTra.BaseServices.DebugUtils;
using IxroVex;
using jData;

using fastJSON;

namespace Dialog_API
{
  /// <summary>
  /// Used through the static Instance singleton. Call InitializeDialogAPI first: public methods
  /// that check data only log and return while it is null.
  /// </summary>
  public class DialogAPI
  {
    #region variables
    /// <summary>
    /// Null until InitializeDialogAPI runs, and every null check in this class treats null as "not
    /// initialized". Holds the license manager, launcher and the last updateBlock received from the
    /// server.
    /// </summary>
    DialogAPIData data = null;
    /// <summary>
    /// Set only by BeginReportingToServerAsync and cleared by ThreadRun when StartReporting has
    /// returned. FinishReporting polls it to wait for the background report, and AbortAllRequests
    /// reads it to tell whether an asynchronous call is in flight.
    /// </summary>
    Thread reportingThread = null;
    
    /// <summary>
    /// While true, updateBlock may be half written, so GetBuyNowButtonData, GetUpdateButtonData and
    /// PickAndShowDialog return empty or false instead of reading it.
    /// </summary>
    bool isInReporting = false;
    /// <summary>
    /// Created from data, and replaced whenever data is replaced, so the dialog manager and the
    /// startup and exit flags always belong to the current data.
    /// </summary>
    DialogSessionData sessionData = null;
    #endregion

    #region public data and methods
    public static DialogAPI Instance
    {
      get;
      private set;
    }

    /// <summary>
    /// Runs once, at type initialization, so Instance exists before any caller can reach it.
    /// Buy-now context entries are allowed by default.
    /// </summary>
    static DialogAPI()
    {
      Instance = new DialogAPI();
      Instance.CanShowBuyNowContext = true;
    }

    /// <summary>
    /// Builds a fresh data object and session, which also drops any earlier updateBlock and dialog
    /// flags. Only the footer, dashboard and apps-tab models are registered with InternetStatus
    /// here; the music zoom model is not.
    /// </summary>
    public void InitializeDialogAPI(ILicenseManager license, string screenResolution, string tormeraHash, IDialogLauncher dialogLauncher)
    {
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "InitializeDialogAPI");
      data = new DialogAPIData();
      data._LicenseManager = license;
      data.screenResolution = screenResolution;
      data.tormeraHash = tormeraHash;
      data.dialogLauncher = dialogLauncher;
      sessionData = new DialogSessionData(data);

      IxroVex.InternetStatus.Instance.addInternetDependingTab(mainWndFooterWebCtrlDataModel);
      IxroVex.InternetStatus.Instance.addInternetDependingTab(dashboardProposalsWebCtrlDataModel);
      IxroVex.InternetStatus.Instance.addInternetDependingTab(tormeraAppsTabWebCtrlDataModel);
    }

    /// <summary>
    /// Needs a prior InitializeDialogAPI, because it copies resolution, hash and launcher from the
    /// current data. Only the license manager changes. updateBlock is not carried over, and a new
    /// DialogSessionData resets every startup and exit flag.
    /// </summary>
    public void initializeTestingToolSession(ILicenseManager licenseManager)
    {
      DialogAPIData newData = new DialogAPIData();
      newData._LicenseManager = licenseManager;
      newData.screenResolution = data.screenResolution;
      newData.tormeraHash = data.tormeraHash;
      newData.dialogLauncher = data.dialogLauncher;

      data = newData;
      sessionData = new DialogSessionData(data);
    }

    public void setTraySeesClient(bool traySeesClient)
    {
      // Writes into data without a null check, so it may only be called after InitializeDialogAPI.
      data.traySeesClient = traySeesClient;
    }

    /// <summary>
    /// Synchronous path. StartReporting(…, true) sets isInReporting itself and performs the server
    /// call on this thread. Because reportingThread stays null, FinishReporting's wait loop ends at
    /// once.
    /// </summary>
    public void ReportToServer(ciReason mainReason)
    {
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "ReportToServer. Reason: " + mainReason.ToString());
      if (InternetStatus.Instance.NoInternetAvailable)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
        return;
      }
      if (data == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "Reporting before init. Ignored.");
        return;
      }

      // On failure StartReporting has already reset isInReporting, so FinishReporting is skipped;
      // calling it would only log "already processed".
      if (!StartReporting(mainReason, true))
        return;

      FinishReporting();
    }

    /// <summary>
    /// Starts the report on a background thread. If handleAfterAsyncReporting is true,
    /// FinishReporting then blocks this caller until that thread ends. If it is false, the caller
    /// must call FinishReporting later, or isInReporting stays set and the readers keep returning
    /// empty data.
    /// </summary>
    public void BeginReportingToServerAsync(ciReason mainReason, bool handleAfterAsyncReporting)
    {
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "BeginReportingToServerAsync. Reason: " + mainReason.ToString());
      if (InternetStatus.Instance.NoInternetAvailable)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
        return;
      }
      // Set as soon as the internet check passes, even before the init check below. SetStartupOver
      // acts only when this flag is set.
      hadNetInStartupPhase = true;
      if (data == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "Reporting before init. Ignored.");
        return;
      }
      if (isInReporting)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "Already in Reporting, ignoring this call.");
        return;
      }
      // The flag is set here, on the calling thread, before the thread starts. ThreadRun therefore
      // passes false so StartReporting does not reject its own call as a duplicate.
      isInReporting = true;
      try
      {
        reportingThread = new Thread(new ParameterizedThreadStart(ThreadRun));
        // A background thread does not keep the process alive, so a report still in progress at
        // exit does not block shutdown.
        reportingThread.IsBackground = true;
        reportingThread.Start(mainReason);
      }
      catch (Exception ex)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "Failed creating the thread: " + ex.Message);
      }
      if (handleAfterAsyncReporting)
      {
        Logger.Instance().DialogAPILog(LogLevels.logINFO, "HandleAfterAsyncReporting");
        FinishReporting();
      }
    }

    // will be called by Application, when user tried to use unavailable feature
    public void featureUnavailable(EnumTormeraFeatures feature)
    {
      string featureName = feature.ToString(); // Don't use ToUpper() here, because it probably destroys the () part of names.
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "FeatureUnavailable: " + featureName); 
      if (InternetStatus.Instance.NoInternetAvailable)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
        return;
      }
      if (data == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "FeatureUnavailable before init. Ignored.");
        return;
      }
      // The whole sequence runs inside UIDispatcher.Invoke: build the request, call
      // "restrictedfeature", parse the block and show a dialog. Priority is Buynow, then Update,
      // then AdditionalDlg; only the first with a DialogDescription is shown. If the server
      // returns both Buynow and Update descriptions, only the buy-now dialog appears. The returned
      // block is not stored in data.
      Action StartThrowUnavailable = delegate
      {
        try
        {
          RestrictedFeatureData send_data = new RestrictedFeatureData();
          send_data.feature = (int)feature;
          send_data.featurename = featureName;
          // The client info is always built with ciReason.normalStartup, whatever the current
          // phase.
          send_data.ClientInfo = new CClientInfo(ciReason.normalStartup, data);
          String inputJson = JSON.Instance.ToJSON(send_data, false);
          String returnJson = ServerCommunicationHelper.doAPICall("restrictedfeature", inputJson);
          UpdateBlock retObject = JSON.Instance.ToObject<UpdateBlock>(returnJson);
          // Thrown into the catch below, so a bad response is only logged and no dialog appears.
          if (retObject == null) throw new Exception("JSON failed to unpack data (FeatureUnavailable)!");
          if (retObject.Buynow != null && retObject.Buynow.DialogDescription != null)
          {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "FeatureUnavailable shows a BuyNow.");
            sessionData.dlgManager.ShowDialog(retObject.Buynow.DialogDescription, feature);
            return;
          }
          if (retObject.Update != null && retObject.Update.DialogDescription != null)
          {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "FeatureUnavailable shows an Update.");
            sessionData.dlgManager.ShowDialog(retObject.Update.DialogDescription, feature);
            return;
          }
          if (retObject.AdditionalDlg != null && retObject.AdditionalDlg.DialogDescription != null)
          {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "FeatureUnavailable shows an Additional.");
            sessionData.dlgManager.ShowDialog(retObject.AdditionalDlg.DialogDescription, feature);
            return;
          }
          Logger.Instance().DialogAPILog(LogLevels.logERROR, "FeatureUnavailable shows NOTHING?!");
        }
        catch (Exception ex)
        {
          Logger.Instance().DialogAPILog(LogLevels.logERROR, "Error reporting (Feature Unavailable) to server: " + ex.Message);
        }
      };
      UIDispatcher.Invoke(StartThrowUnavailable);
    }

    /// <summary>
    /// Returns an empty BuyNowButtonData when not initialized or while a report is in progress.
    /// retValue is read after Invoke returns, so the code relies on the delegate having run by
    /// then.
    /// </summary>
    public BuyNowButtonData GetBuyNowButtonData()
    {
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetBuyNowButtonData");

      BuyNowButtonData retValue = new BuyNowButtonData();
      if (data == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "GetBuyNowButtonData before init. Returns empty.");
        return retValue;
      }

      Action getBuyNowDataCode = delegate
      {
        if (isInReporting)
        {
          Logger.Instance().DialogAPILog(LogLevels.logERROR, "Data is dirty. Returns empty.");
          return;
        }
        // Once StartReporting has run, AdjustBuyNowByLicense has created both updateBlock and
        // Buynow. This branch is therefore reached only before any report.
        if (data.updateBlock == null || data.updateBlock.Buynow == null)
        {
          // After a normal startup a missing Buynow is not expected, and the caller gets the empty
          // default object.
          if (hadNormalStartup) // normal API breathing, no update block from server.
          {
            Logger.Instance().DialogAPILog(LogLevels.logERROR, "Logic error, this should not happen.");
            return;
          }
          // MWnd visibility is depending on the correct Status. No status is to be interpreted as VISIBLE with no text.
          BuyNowButtonData tmpdata = new BuyNowButtonData();
          tmpdata.caption = null;
          tmpdata.tooltip = null;
          // -1 marks "no state from the server". adjustBuyNowStateByLicense then derives the state
          // from the license alone.
          tmpdata.state = adjustBuyNowStateByLicense((EnumBuyNowButtonStateType)(-1));
          // The placeholder button is always disabled. The server-driven branch below instead
          // enables the button whenever internet is available.
          tmpdata.isEnabled = false;
          retValue = tmpdata;
          return;
        }

        BuyNowButtonData tmpdata2 = new BuyNowButtonData();
        tmpdata2.caption = data.updateBlock.Buynow.BuynowButtonText;
        tmpdata2.tooltip = data.updateBlock.Buynow.BuynowButtonTooltip;
        tmpdata2.state = adjustBuyNowStateByLicense((EnumBuyNowButtonStateType)data.updateBlock.Buynow.BuynowButtonState);
        tmpdata2.isEnabled = !InternetStatus.Instance.NoInternetAvailable;
        Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetBuyNowButtonData: cap: " + tmpdata2.caption + " / tt: " + tmpdata2.tooltip + " / state:" + tmpdata2.state.ToString());
        retValue = tmpdata2;
      };
      UIDispatcher.Invoke(getBuyNowDataCode);
      return retValue;
    }

    /// <summary>
    /// Server states other than -1 pass through unchanged. For -1, the result comes from the best
    /// licensed level for musicStoreDownload. Example: level1, with a limitation that is not
    /// unbounded, gives waitForUserBuy. An unbounded limitation gives waitForUserUnavailable
    /// whatever the level.
    /// </summary>
    private EnumBuyNowButtonStateType adjustBuyNowStateByLicense(EnumBuyNowButtonStateType currentState)
    {
      if (currentState != (EnumBuyNowButtonStateType)(-1))
        return currentState;

      FeatLvl featLvl = IxroVex.FeatureLimitations.Instance.getBestFeatureLevel(
        EnumTormeraFeatures.musicStoreDownload, data._LicenseManager.getLicensedProducts());
      FeatureLimitationType musicStoreState = 
        IxroVex.FeatureLimitations.Instance.getFeatureLimitation(EnumTormeraFeatures.musicStoreDownload, featLvl);
      if (FeatureLimitationType.unbounded == musicStoreState)
      {
        return EnumBuyNowButtonStateType.waitForUserUnavailable;
      }
      switch (featLvl)
      {
        case FeatLvl.level1:
        case FeatLvl.level2:
          return EnumBuyNowButtonStateType.waitForUserBuy;;
        case FeatLvl.unlimited:
          return EnumBuyNowButtonStateType.waitForUserUnavailable;
        // Any level not listed (level0 and the other unpaid levels) asks the user to upgrade.
        default: // level0, and all other unpaid levels
          return EnumBuyNowButtonStateType.waitForUserUpgrade;;
      }
    }

    /// <summary>
    /// Same guards as GetBuyNowButtonData, except that no placeholder is built: a missing Update
    /// block always yields the empty default object.
    /// </summary>
    public UpdateButtonData GetUpdateButtonData()
    {
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetUpdateButtonData");

      UpdateButtonData retValue = new UpdateButtonData();
      if (data == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "GetUpdateButtonData before init. Returns empty.");
        return retValue;
      }
      Action getUpdDataCode = delegate
      {
        if (isInReporting)
        {
          Logger.Instance().DialogAPILog(LogLevels.logERROR, "Data is dirty. Returns empty.");
          return;
        }
        if (data.updateBlock == null || data.updateBlock.Update == null)
        {
          Logger.Instance().DialogAPILog(LogLevels.logERROR, "GetUpdateButtonData called too early or the server response was wrong. Returns empty.");
          return;
        }
        eUpdateAvailableResults updButtonState = (eUpdateAvailableResults)data.updateBlock.Update.UpdateButtonState;
        UpdateButtonData tmpdata = new UpdateButtonData();
        // The button is visible only for EmergencyUpdate and FreeUpdate. Every other state,
        // including unknown values cast from the server's int, hides it.
        tmpdata.IsVisible = (
          updButtonState == eUpdateAvailableResults.EmergencyUpdate ||
          updButtonState == eUpdateAvailableResults.FreeUpdate
          );
        tmpdata.Caption = data.updateBlock.Update.UpdateButtonText;
        tmpdata.Tooltip = data.updateBlock.Update.UpdateButtonTooltip;
        Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetUpdateButtonData: cap: " + tmpdata.Caption + " / tt: " + tmpdata.Tooltip + " / vis: " + tmpdata.IsVisible.ToString());

        retValue = tmpdata;
      };
      UIDispatcher.Invoke(getUpdDataCode);
      return retValue;
    }

    /// <summary>
    /// Switches the buy-now page between its normal and restricted variant by editing the file name
    /// in content. Example: "buy.htm" becomes "buy_restricted.htm", and the reverse call restores
    /// "buy.htm". The Contains check prevents a second call from producing
    /// "buy_restricted_restricted.htm". Replace acts on every ".htm" occurrence in content.
    /// </summary>
    private void applyMusicRecorderHack(bool isEllemexRestrictedFeature)
    {
      DialogDescriptionGeneral descrCurr = data.getBuyNowDialogDescription();
      if (descrCurr != null && !String.IsNullOrEmpty(descrCurr.content))
      {
        if (isEllemexRestrictedFeature)
        {
          if (!descrCurr.content.Contains("_restricted.htm"))
            descrCurr.content = descrCurr.content.Replace(".htm", "_restricted.htm");
        }
        else
        {
          descrCurr.content = descrCurr.content.Replace("_restricted.htm", ".htm");
        }
      }
    }

    /// <summary>
    /// The file name is rewritten only in the music recorder product view. The dialog is always
    /// opened for musicStoreDownload, and ShowBuyNowDialog applies its internet and init checks
    /// after that rewrite.
    /// </summary>
    public void openBuyNowDialog(bool isEllemexRestrictedFeature = false)
    {
      if (TormeraInfo.Instance.IsTormeraMusicRecorderView) // if it's tormera music recorder product view, don't use the server and don't care. 
        applyMusicRecorderHack(isEllemexRestrictedFeature);

      ShowBuyNowDialog(EnumTormeraFeatures.musicStoreDownload);
    }

    public void ShowBuyNowDialog(EnumTormeraFeatures feature)
    {
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "ShowBuyNowDialog");
      if (InternetStatus.Instance.NoInternetAvailable)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
        return;
      }
      if (data == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "ShowBuyNowDialog before init. Ignored.");
        return;
      }
      Action buyNowCode = delegate 
      {
        // The session rule runs first, so a buy-now dialog blocked by an emergency update at start
        // never reaches PickAndShowDialog. The flags below are set only if a dialog was actually
        // shown.
        if (sessionData.showBuyNowDialog() && PickAndShowDialog(ePickDialog.pickBuyNow, feature))
        {
          // These flags later make showAdditionalDialog skip the additional dialog in the same
          // phase.
          if (!sessionData.isStartupTrioOver)
            sessionData.hadBuyNowAtStart = true;
          if (sessionData.hasUpdateBlockForEnd)
            sessionData.hadBuyNowAtEnd = true;
        }
      };
       UIDispatcher.Invoke(buyNowCode);
    }

    public void ShowUpdateDialog()
    {
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "ShowUpdateDialog");
      if (InternetStatus.Instance.NoInternetAvailable)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
        return;
      }
      if (data == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "ShowUpdateDialog before init. Ignored.");
        return;
      }
      Action updateCode = delegate
      {
        PickAndShowDialog(ePickDialog.pickUpdate);
      };
      UIDispatcher.Invoke(updateCode);
    }

    /// <summary>
    /// Ends the startup phase only if a report was attempted with internet up. Without one,
    /// onInternetIsBack still treats the next connection as the startup.
    /// </summary>
    public void SetStartupOver()
    {
      if (hadNetInStartupPhase)
      {
        hadNormalStartup = true;
        sessionData.isStartupTrioOver = true;
      }
    }

    public void ShowAdditionalDialog()
    {
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "ShowAdditionalDialog");
      if (InternetStatus.Instance.NoInternetAvailable)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
        return;
      }
      if (data == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "ShowAdditionalDialog before init. Ignored.");
        return;
      }
      Action updateCode = delegate
      {
        // Skipped when a buy-now or emergency update already appeared in the startup phase, or
        // when a buy-now appeared for the exit block.
        if (!sessionData.showAdditionalDialog())
          return;

        PickAndShowDialog(ePickDialog.pickAdditional);
      };
      UIDispatcher.Invoke(updateCode);
    }

    /// <summary>
    /// Acts only while reportingThread is set, that is during an asynchronous report. Synchronous
    /// reports started by ReportToServer are not aborted here.
    /// </summary>
    public void AbortAllRequests()
    {
      if (reportingThread != null)
      {
        Logger.Instance().TormeraNotifierLog(LogLevels.logINFO, "Aborting all requests...");
        ServerCommunicationHelper.abortAPICall();
      }
    }

    /// <summary>
    /// If internet returns before any normal startup, the delayed startup sequence runs here in
    /// order: synchronous report, start dialog, additional dialog, then the startup-over flag. The
    /// order matters: the report must finish first so the dialogs read the new block. Otherwise
    /// only the buttons are refreshed.
    /// </summary>
    public void onInternetIsBack(Action actionShowAppStartDialog)
    {
      if (!hadNormalStartup)
      {
        ReportToServer(ciReason.normalStartup);
        // setShowMain() is called from the startup delegate. Updates the SplashWindow (again) and opens MWnd.
        actionShowAppStartDialog();
        
        ShowAdditionalDialog(); // Continue after first Buynow at startup. If another one is available then is now comes in.
        SetStartupOver();
        hadNormalStartup = true;
      }
      else
      {
        actionRefreshButtons?.Invoke();
      }
    }

    /// <summary>
    /// Blocks until the pre-buy dialog on the UI thread returns. The answer is passed back through
    /// a local variable, because an out parameter cannot be captured by the delegate.
    /// </summary>
    public void ShowPreBuyDialog(preBuyNowFeatures preFeature, out bool shouldCallBuyNow)
    {
      // ensure that if you click on 'buy music' buttons in lots of successive countainers, you always buy for the current one.
      lock (lockerPRE)
      {
        // The static lock serializes callers from all threads, so a second click waits until the
        // first dialog has been answered.
        bool userWantsBuyNow = false;
        UIDispatcher.Invoke(
          delegate ()
          {
            sessionData.dlgManager.ShowPreBuyDialog(preFeature, out userWantsBuyNow);
          });
        shouldCallBuyNow = userWantsBuyNow;
      };
    }
    #endregion

    #region private stuff
    /// <summary>
    /// Returns true only when the dialog manager reports that it showed a dialog. Shutdown, ICE
    /// shutdown, missing init or an ongoing report make it return false without showing anything.
    /// The feature defaults to -1 when no feature applies.
    /// </summary>
    private bool PickAndShowDialog(ePickDialog pickDlgType, EnumTormeraFeatures feature = (EnumTormeraFeatures)(-1))
    {
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "PickAndShowDialog: " + pickDlgType.ToString());
      if (isWindowsShuttingDown)
      {
        Logger.Instance().DialogAPILog(LogLevels.logWARNING, "Windows is shutting down. Call of PickAndShowDialog ignored.");
        return false;
      }
      if (TormeraStatus.Instance.IsShutDownByICE)
      {
        Logger.Instance().DialogAPILog(LogLevels.logWARNING, "Tormera is shutdown by ICE. Call of PickAndShowDialog ignored.");
        return false;
      }
      if (data == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "PickAndShowDialog before init. Ignored.");
        return false;
      }
      if (isInReporting)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "Data is dirty. Call of PickAndShowDialog ignored.");
        return false;
      }
      // A missing block or missing section leaves ddesc null, and the null is still passed on to
      // the dialog manager.
      CDialogDescription ddesc = null;
      if (data.updateBlock != null)
      {
        switch (pickDlgType)
        {
          case ePickDialog.pickUpdate:
            if (data.updateBlock.Update != null) ddesc = data.updateBlock.Update.DialogDescription;
            break;
          case ePickDialog.pickBuyNow:
            if (data.updateBlock.Buynow != null) ddesc = data.updateBlock.Buynow.DialogDescription;
            break;
          case ePickDialog.pickAdditional:
            if (data.updateBlock.AdditionalDlg != null) ddesc = data.updateBlock.AdditionalDlg.DialogDescription;
            break;
        }
      }
      // here we're in a dirty place. the pickAndShowDialog and ShowPreBuyDialog around it should be unified.
      if (ddesc == null && pickDlgType == ePickDialog.pickBuyNow &&  !sessionData.isUpdateBlockDownloaded)
        return sessionData.dlgManager.ShowFixedDialog(ddesc, feature);
  
      return sessionData.dlgManager.ShowDialog(ddesc, feature);
    }

    /// <summary>
    /// The shared reporting core, run either on the caller's thread or on the background thread.
    /// When handleInReportingFlag is true it owns isInReporting. Otherwise
    /// BeginReportingToServerAsync has already set it.
    /// </summary>
    bool StartReporting(ciReason mainReason, bool handleInReportingFlag)
    {
      if (handleInReportingFlag)
      {
        if (isInReporting)
        {
          Logger.Instance().DialogAPILog(LogLevels.logERROR, "Already in Reporting, ignoring this call.");
          return false;
        }
        isInReporting = true;
      }
      try
      {
        CClientInfo ClientInfo = new CClientInfo(mainReason, data);
        String inputJson = JSON.Instance.ToJSON(ClientInfo, false);
        String returnJson = ServerCommunicationHelper.doAPICall("clientinfo", inputJson);
        // The old block is overwritten before the null check, so a failed parse leaves updateBlock
        // null until AdjustBuyNowByLicense in the catch replaces it with an empty one.
        data.updateBlock = JSON.Instance.ToObject<UpdateBlock>(returnJson);
        if (data.updateBlock == null)
        {
          sessionData.isUpdateBlockDownloaded = false;
          throw new Exception("JSON failed to unpack data (UpdateBlock)!");
        }
        sessionData.isUpdateBlockDownloaded = true;

        // Must run before overrideStartupAndExitFlags, which reads Buynow without a null check.
        // This call guarantees that Buynow exists.
        AdjustBuyNowByLicense();
        // The reasons are combined bit flags. Example: shutdownOfTormera|tormeraRestarting still
        // matches, and the block is marked as the exit block.
        if ((mainReason & ciReason.shutdownOfTormera) == ciReason.shutdownOfTormera)
        {
          sessionData.hasUpdateBlockForEnd = true;
          HackTheStructuresToForceModalAdvertisingDialogsAtExit();
        }
        overrideStartupAndExitFlags(data.updateBlock.Buynow);
        // Buttons and web models are refreshed while isInReporting is still set. Button getters
        // called during this refresh may therefore still return empty data until FinishReporting
        // runs.
        actionRefreshButtons?.Invoke();
        updateWebDataModels();
        return true;
      }
      catch (Exception ex)
      {
        AdjustBuyNowByLicense();
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "Error reporting to server: " + ex.Message);
        // Cleared on failure on both paths, including the asynchronous one, so a later
        // FinishReporting finds nothing to process.
        isInReporting = false;
        return false;
      }
    }

    /// <summary>
    /// Maps the server codes onto feature limitation overrides: 1 gives bounded and 2 gives
    /// forbidden. Any other value, such as 0, passes null. Startup and exit are handled
    /// independently with the same mapping.
    /// </summary>
    void overrideStartupAndExitFlags(UpdateBlockBuynow buyNowBlock)
    {
      FeatureLimitationType? newFeatureState = null;

      if (buyNowBlock.BuynowAtStartup == 1)
      {
        newFeatureState = FeatureLimitationType.bounded;
      }
      else if (buyNowBlock.BuynowAtStartup == 2)
      {
        newFeatureState = FeatureLimitationType.forbidden;
      }
      IxroVex.FeatureLimitations.Instance.overrideFeatureLimitation(EnumTormeraFeatures.startupBuynow, newFeatureState);

      newFeatureState = null;

      if (buyNowBlock.BuynowAtEnd == 1)
      {
        newFeatureState = FeatureLimitationType.bounded;
      }
      else if (buyNowBlock.BuynowAtEnd == 2)
      {
        newFeatureState = FeatureLimitationType.forbidden;
      }
      IxroVex.FeatureLimitations.Instance.overrideFeatureLimitation(EnumTormeraFeatures.exitBuynow, newFeatureState);
    }

    /// <summary>
    /// Completes a report: waits for the background thread, clears isInReporting, then queues the
    /// emergency update dialog unless this was the exit report.
    /// </summary>
    void FinishReporting()
    {
      using (new ScopedTraceNET("DialogAPI.FinishReporting"))
      {
        if (!isInReporting)
        {
          Logger.Instance().DialogAPILog(LogLevels.logERROR, "Reporting result already processed, ignoring this call.");
          return;
        }
        // spin and test for thread is exitted
        while (reportingThread != null)
        {
          Thread.Sleep(10);
        }
        Logger.Instance().DialogAPILog(LogLevels.logINFO, "Thread is exitted, or was never started.");
        isInReporting = false;

        // At exit no update dialog is queued; the exit block only serves buy-now and additional
        // dialogs.
        if (sessionData.hasUpdateBlockForEnd)
          return;

        // We had NORMAL server communication. Now it's time for an emergency update,
        // if the server asks for one. This'll throw up the Update dialog, if posssible
        Action updateCode = delegate
        {
          if (data.updateBlock != null && data.updateBlock.Update != null)
          {
            eUpdateAvailableResults updButtonState = (eUpdateAvailableResults)data.updateBlock.Update.UpdateButtonState;
            if (updButtonState == eUpdateAvailableResults.EmergencyUpdate)
            {
              if (PickAndShowDialog(ePickDialog.pickUpdate))
              {
                if (!sessionData.isStartupTrioOver)
                  sessionData.hadEmergencyUpdateAtStart = true;
              }
            }
          }
        };
        // BeginInvoke queues the dialog without waiting, so FinishReporting returns before the
        // dialog is shown.
        UIDispatcher.BeginInvoke(updateCode);
      }
    }

    // this is the Thread callback for StartReporting
    void ThreadRun(Object parameter)
    {
      // Any result is ignored here. On failure, StartReporting has already cleared isInReporting
      // and logged the error.
      StartReporting((ciReason)parameter, false);
      // Cleared only after StartReporting returns. This is the signal FinishReporting waits for.
      reportingThread = null;
    }

    public void WindowsShuttingDown()
    {
      // From now on PickAndShowDialog refuses every dialog, and TormeraIsClosing reports an OS
      // shutdown.
      isWindowsShuttingDown = true;
      Logger.Instance().DialogAPILog(LogLevels.logINFO, "Windows is preparing to shutdown.");
    }

    /// <summary>
    /// Builds the combined reason and reports synchronously. Example: a user restart outside a
    /// Windows or ICE shutdown sends shutdownOfTormera|tormeraRestarting. During a Windows shutdown
    /// the restart argument is ignored and osShuttingDown is added instead.
    /// </summary>
    public void TormeraIsClosing(bool restart)
    {
      string restartStr;
      ciReason mainReason = ciReason.shutdownOfTormera;
      if (isWindowsShuttingDown)
      {
        restartStr = "Windows shutdown";
        // The reasons are bit flags combined into one value. StartReporting tests the
        // shutdownOfTormera bit to mark the block as the exit block.
        mainReason |= ciReason.osShuttingDown;
      }
      else
      {
        restartStr = restart ? "restart" : "close by user request";
        if (restart)
          mainReason |= ciReason.tormeraRestarting;
      }
      if (TormeraStatus.Instance.IsShutDownByICE)
        mainReason |= ciReason.shutdownByICE;

      Logger.Instance().DialogAPILog(LogLevels.logINFO, "Tormera is closing. It's a " + restartStr + ". Reporting to server.");
      ReportToServer(mainReason);
    }

    /// <summary>
    /// Forces the additional dialog of the exit block to be modal. Only its General part is
    /// changed, and only when the whole chain is present.
    /// </summary>
    private void HackTheStructuresToForceModalAdvertisingDialogsAtExit()
    {
      // this is a hack. It's very unclean, but the server won't give us the implementation fast enough
      // and the changes made here don't pollute the overall idea of a server driven application.
      // The changes must be maked nevertheless, because we're about to close down the application.
      if (data.updateBlock.AdditionalDlg != null && data.updateBlock.AdditionalDlg.DialogDescription != null)
      {
        if (data.updateBlock.AdditionalDlg.DialogDescription.General != null)
        {
          data.updateBlock.AdditionalDlg.DialogDescription.General.modal = true;
        }
      }
    }

    /// <summary>
    /// Also runs after a failed report, so the buy-now button always has a state. A server state of
    /// -1 is replaced with the license-derived one, and any other state is kept.
    /// </summary>
    private void AdjustBuyNowByLicense()
    {
      // this is also a hack (and a little bit dirty, breaking again the server driven philosophy). 
      // If the serer fails, this function should still adjust the data.
      if (data.updateBlock == null)
        data.updateBlock = new UpdateBlock();
      if (data.updateBlock.Buynow == null)
        data.updateBlock.Buynow = new UpdateBlockBuynow();

      data.updateBlock.Buynow.BuynowButtonState = (int)adjustBuyNowStateByLicense((EnumBuyNowButtonStateType)data.updateBlock.Buynow.BuynowButtonState);
    }

    /// <summary>
    /// Returns the list as stored in the block, or null before init or before any block exists.
    /// </summary>
    public List<UpdateBlockContextMenu> GetContextMenu()
    {
      List<UpdateBlockContextMenu> retval = null;
      UIDispatcher.Invoke(delegate ()
      {
        if (data != null && data.updateBlock != null)
          retval = data.updateBlock.ContextMenu;
      });
      return retval;
    }

    public void SetAfterCloseActionID(string actionID)
    {
      UIDispatcher.Invoke(delegate ()
      {
        sessionData.dlgManager.SetAfterCloseActionID(actionID);
      });
    }

    public void SetAfterCloseAction_UpdateTormera()
    {
      UIDispatcher.Invoke(delegate ()
      {
        sessionData.dlgManager.SetAfterCloseAction_UpdateTormera();
      });
    }

    /// <summary>
    /// Called without a null check on sessionData, so it needs InitializeDialogAPI first.
    /// </summary>
    public ActionIDObject getActionIDObject(string actionID)
    {
      return sessionData.dlgManager.GetActionObjectByID(actionID);
    }

    /// <summary>
    /// Resolves an action id by asking the server ("getaction"). A uid of "-1" is a no-op marker
    /// and makes no call. Only JSON parsing is inside the try; an exception from the server call
    /// itself leaves this method.
    /// </summary>
    ActionDescriptionObject getActionObject(ActionIDObject actionIDObject)
    {
      if (actionIDObject == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logINFO, "getActionObject: null, ignored");
        return null;
      }
      Logger.Instance().DialogAPILog(LogLevels.logINFO , "getActionObject: " + actionIDObject.uid + " (" + actionIDObject.source + ")") ;
      if (actionIDObject.uid == "-1") // no action if uid is -1
      {
        Logger.Instance().DialogAPILog(LogLevels.logINFO, "getActionObject: uid is -1, ignored");
        return null;
      }
      if (InternetStatus.Instance.NoInternetAvailable)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "getActionObject: AFAIK internet connection is down. Nothing I can do.");
        return null;
      }
      if (data == null)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "getActionObject before init. Ignored.");
        return null;
      }
      // fire off servercall
      GetActionData send_data = new GetActionData();
      send_data.ActionID = actionIDObject;
      send_data.ClientInfo = new CClientInfo(ciReason.normalStartup, data);
      String inputJson = JSON.Instance.ToJSON(send_data, false);
      String returnJson = ServerCommunicationHelper.doAPICall("getaction", inputJson);

      ActionDescriptionObject resultObject = null;
      try
      {
        resultObject = JSON.Instance.ToObject<ActionDescriptionObject>(returnJson);
      }
      catch (Exception e)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, string.Format("getActionObject: cannot extract json object from {0}, ex='{1}'", returnJson, e.Message));
        return null;
      }

      return resultObject;
    }

    /// <summary>
    /// The server call runs on the caller's thread, and only the resulting action is executed on
    /// the UI thread.
    /// </summary>
    public void ExecuteAction(ActionIDObject actionIDObject)
    {
      ActionDescriptionObject ado = getActionObject(actionIDObject);
      if (ado != null)
        UIDispatcher.Invoke(delegate () // events may be coming from different Threads (like update-button tooltips in Java); make sure to switch to the GUI thread here.
        {
          executeAction(ado);
        });
      else
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "ExecuteAction: no action (null).");
    }

    /// <summary>
    /// Dispatches on the server-given type. Type values with no case fall through and do nothing,
    /// and any exception in a case is only logged.
    /// </summary>
    void executeAction(ActionDescriptionObject ado)
    {
      try
      {
        switch ((eActionDescription_Type)ado.type)
        {
          case eActionDescription_Type.DoNothing:
            // exactly
            break;
          case eActionDescription_Type.Start_or_Show_Tormera:
            data.dialogLauncher.Start_or_Show_Tormera();
            break;
          case eActionDescription_Type.OpenBrowser:
            BrowserHelper.OpenUrl(ado.targetUrl);
            break;
          case eActionDescription_Type.OpenDefaultBrowser:
            // Only absolute http or https URLs are passed to Process.Start. Other schemes and
            // relative strings are rejected.
            if (isWebUrl(ado.targetUrl))
              System.Diagnostics.Process.Start(ado.targetUrl);
            else
              Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogAPI.ExecuteAction: targetUrl is not a web address.");
            break;
          case eActionDescription_Type.ShowDialogByDescription:
            sessionData.dlgManager.ShowDialog(ado.DialogDescription, EnumTormeraFeatures.UNKNOWN);
            break;
          case eActionDescription_Type.BroadcastNavigation:
            if (ado.BroadcastNavigation != null)
            {
              // Navigation targets are validated first. The three music search types below are
              // forwarded after a null check only.
              if (ValidateJsonHelper.IsNavigationTargetTypeValid(ado.BroadcastNavigation.NavigationTargetType))
                navigateToItem(ado.BroadcastNavigation);
              else
                Logger.Instance().DialogAPILog(LogLevels.logWARNING, "DialogAPI.ExecuteAction: BroadcastNavigation.NavigationTargetType is not valid: " + 
                ado.BroadcastNavigation.NavigationTargetType);
            }
            else
            {
              Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogAPI.ExecuteAction: ActionDescriptionObject.BroadcastNavigation is null");
            }
            break;
          case eActionDescription_Type.MusicSearchArtist:
            if (ado.MusicSearchArtist != null)
            {
              navigateToItem(ado.MusicSearchArtist);
            }
            else
            {
              Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogAPI.ExecuteAction: ActionDescriptionObject.MusicSearchArtist is null");
            }
            break;
          case eActionDescription_Type.MusicSearchArtistTrack:
            if (ado.MusicSearchArtistTrack != null)
            {
              navigateToItem(ado.MusicSearchArtistTrack);
            }
            else
            {
              Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogAPI.ExecuteAction: ActionDescriptionObject.MusicSearchArtistTrack is null");
            }
            break;
          case eActionDescription_Type.MusicSearchCompilation:
            if (ado.MusicSearchCompilation != null)
            {
              navigateToItem(ado.MusicSearchCompilation);
            }
            else
            {
              Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogAPI.ExecuteAction: ActionDescriptionObject.MusicSearchCompilation is null");
            }
            break;
        }
      }
      catch (Exception e)
      {
        Logger.Instance().DialogAPILog(LogLevels.logERROR, "Error in ExecuteAction: " + e.Message);
      }
    }

    private static bool isWebUrl(string url)
    {
      Uri uri;
      return Uri.TryCreate(url, UriKind.Absolute, out uri) &&
        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    private void navigateToItem(Object item)
    {
      // If the host has not set NavigateToItem, the navigation is silently dropped.
      NavigateToItem?.Invoke(item);
    }

    public static Action<object> NavigateToItem = null;

    /// <summary>
    /// Maps each music search type to its proposal type. Any other subtype returns null.
    /// </summary>
    public static SearchProposalItem createSearchProposal(MusicSearchItem item)
    {
      if (item is MusicSearchArtist) return new ArtistProposal(item as MusicSearchArtist);
      if (item is MusicSearchArtistTrack) return new ArtistTrackProposal(item as MusicSearchArtistTrack);
      if (item is MusicSearchCompilation) return new CompilationProposal(item as MusicSearchCompilation);
      return null;
    }

    /// <summary>
    /// The whole URL is lowercased first, so the returned id is lowercase as well. Example:
    /// "Action:Buy1" gives true and "buy1". Anything without the prefix gives false and an empty
    /// id.
    /// </summary>
    static public bool parseActionUrl(string url, out string actionID)
    {
      string urlLow = url.ToLower();
      if (urlLow.StartsWith(actionUrlPrefix))
      {
        actionID = urlLow.Substring(actionUrlPrefix.Length);
        return true;
      }
      actionID = String.Empty;
      return false;
    }

    /// <summary>
    /// The request is forwarded only when the delay handler exists and is initialized; otherwise it
    /// is dropped without notice.
    /// </summary>
    public void NotifyAfterActivity(Action actionToTake, bool autoStopTimer = true)
    {
      if (data != null && data.delayHandler != null && data.delayHandler.isInited)
      {
        data.delayHandler.NotifyAfterActivity(actionToTake, autoStopTimer);
      }
    }

    public void StopNotifyingAfterActivity()
    {
      if (data != null && data.delayHandler != null && data.delayHandler.isInited)
      {
        data.delayHandler.StopNotifyingAfterActivity();
      }
    }

    // this function is called from C++ tormeraapp, everywhere where the calcualtion of the windows' top left corner must be fixed 
    public void DoProprietaryWindowPositioning(Window wnd, Object sizeData, Object positionData, bool isFrameless)
    {
      // Proprietary function to display Startup Window: changes the rectangle to look at a server assigned monitor
      // and
      // Proprietary function to display Startup Window: changes the rectangle to be centered on the screen rectangle, with a server assigned monitor
      if (sessionData.dlgManager != null && wnd != null)
      {
        // The "as" casts turn size or position objects of another type into null before they reach
        // the dialog manager.
        sessionData.dlgManager.SizeAndPositionWindow(wnd, sizeData as DialogSize, positionData as DialogPos, isFrameless);
      }
    }

    /// <summary>
    /// Builds client info from the current data, even while data is still null.
    /// </summary>
    public CClientInfo getClientInfoForTestApp(ciReason mainReason)
    {
      return new CClientInfo(mainReason, data);
    }

    public bool UpdateBlockHasBuyNow() // Called from the updatemanger with a flag to indicate that the last update block had a buy now part
    {
      // After any StartReporting, AdjustBuyNowByLicense has created Buynow, so from then on this
      // returns true even for an empty block.
      if (!(data != null && data.updateBlock != null) || (data.updateBlock.Buynow == null))
        return false;  // is not visible when no updateblock (no server communication) or no buynow dialog from server.

      return true;
    }
    public bool CanShowBuyNowContext { get; set; }

    public void updateWebDataModels()
    {
      if (data != null && data.updateBlock != null)
      {
        mainWndFooterWebCtrlDataModel.Data = data.updateBlock.FooterInfo;
        dashboardProposalsWebCtrlDataModel.Data = data.updateBlock.DashboardInfo;
        tormeraAppsTabWebCtrlDataModel.Data = data.updateBlock.AppAdInfo;
        // The music zoom model is only replaced when the block carries MusicZoomInfo; otherwise it
        // keeps its previous data.
        if (data.updateBlock.MusicZoomInfo != null)
        {
          musicZoomWebCtrlDataModel.Data = new UpdateBlockWebCtrl() { DialogDescription = data.updateBlock.MusicZoomInfo.DialogDescription };
        }
      }
      else
      {
        mainWndFooterWebCtrlDataModel.Data = null;
        dashboardProposalsWebCtrlDataModel.Data = null;
        tormeraAppsTabWebCtrlDataModel.Data = null;
        musicZoomWebCtrlDataModel.Data = null;
      }
    }

    /// <summary>
    /// Compared against the lowercased URL in parseActionUrl, so this prefix must stay lowercase.
    /// </summary>
    public static readonly string actionUrlPrefix = "action:";

    // we need one consisten clicked container, when starting buy a music, withing highly successive containers:
    static private Object lockerPRE = new Object();

    public MainWndFooterWebCtrlDataModel mainWndFooterWebCtrlDataModel = new MainWndFooterWebCtrlDataModel();
    public DashboardProposalsWebCtrlDataModel dashboardProposalsWebCtrlDataModel = new DashboardProposalsWebCtrlDataModel();
    public TormeraAppsTabWebCtrlDataModel tormeraAppsTabWebCtrlDataModel = new TormeraAppsTabWebCtrlDataModel();
    public MusicZoomWebCtrlDataModel musicZoomWebCtrlDataModel = new MusicZoomWebCtrlDataModel();

    /// <summary>
    /// Invoked after each successful report and when internet returns after startup. It is
    /// null-checked before each call.
    /// </summary>
    public Action actionRefreshButtons = null;

    #region members

    /// <summary>
    /// Set once the startup sequence has completed. onInternetIsBack and GetBuyNowButtonData use it
    /// to tell startup from normal running.
    /// </summary>
    bool hadNormalStartup = false;
    /// <summary>
    /// Set by BeginReportingToServerAsync once internet is seen. It lets SetStartupOver end the
    /// startup phase.
    /// </summary>
    bool hadNetInStartupPhase = false;
    bool isWindowsShuttingDown = false;
    #endregion

    #region DialogSessionData class
    /// <summary>
    /// Per-session bookkeeping of dialogs shown at startup and at exit, plus the dialog manager
    /// that shows them. It is replaced together with data.
    /// </summary>
    class DialogSessionData
    {
      public bool hadEmergencyUpdateAtStart = false;
      public bool hadBuyNowAtStart = false;

      /// <summary>
      /// While false, dialogs shown count as startup dialogs. SetStartupOver sets it only after a
      /// report was attempted with internet up.
      /// </summary>
      public bool isStartupTrioOver = false;

      /// <summary>
      /// Set when the shutdown report delivered a block. Afterwards buy-now dialogs count as exit
      /// dialogs, and FinishReporting skips the emergency update.
      /// </summary>
      public bool hasUpdateBlockForEnd = false;
      public bool hadBuyNowAtEnd = false;

      public DialogManager dlgManager = null;

      /// <summary>
      /// False after a failed parse. PickAndShowDialog then uses the fixed buy-now dialog.
      /// </summary>
      public bool isUpdateBlockDownloaded = false;

      public DialogSessionData(DialogAPIData data)
      {
        dlgManager = new DialogManager(data);
      }

      /// <summary>
      /// Example: in the startup phase, after an emergency update was shown, this returns false. At
      /// exit, after a buy-now, it also returns false. In all other cases it returns true.
      /// </summary>
      internal bool showAdditionalDialog()
      {
        if (!isStartupTrioOver && (hadEmergencyUpdateAtStart || hadBuyNowAtStart))
        {
          Logger.Instance().DialogAPILog(LogLevels.logERROR, "Already had one window at start. Skipping AdditionalDlg.");
          return false;
        }
        if (hasUpdateBlockForEnd && hadBuyNowAtEnd)
        {
          Logger.Instance().DialogAPILog(LogLevels.logERROR, "Already had one window at end. Skipping AdditionalDlg.");
          return false;
        }
        return true;
      }

      /// <summary>
      /// Only an emergency update shown during startup blocks the buy-now dialog. At exit nothing
      /// blocks it.
      /// </summary>
      internal bool showBuyNowDialog()
      {
        if (!isStartupTrioOver && hadEmergencyUpdateAtStart)
        {
          Logger.Instance().DialogAPILog(LogLevels.logERROR, "Already had one window at start. Skipping ShowBuyNowDialog.");
          return false;
        }
        return true;
      }

    };
    #endregion
    #endregion
  }
}
