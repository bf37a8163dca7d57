/*
 * Abstract base for the video-capture data model. It owns the pick-video, save-all, automatic and
 * manual screen-recording sessions, exposes mode selections as enum properties with paired bool
 * views for binding, and gates recording on RAM and battery checks. Derived classes must assign
 * the sessions, Config and QueuedMode, because StartOperations, StopOperations, Cleanup and
 * StopAll use them without null checks. OnSessionStarted records the active session and logs a
 * start event. OnSessionFinished closes that session, logs the result stage and clears it, and
 * does nothing when no session is active.
 */
using IxroVex;
using Microsoft.Win32.TaskScheduler;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;

#nullable disable
namespace Capture
{
  public abstract class ICaptureVideoDataModel : CommonAudioVideoDataModel
  {
    protected ManagedInterfaces.IFeaturesValidator _featuresValidator = null;
    private CaptureVideoRecordingMode _recordingMode = CaptureVideoRecordingMode.Normal;
    private CaptureVideoNormalSubmode normalSubmode = CaptureVideoNormalSubmode.ChooseSource;
    private bool autoDownloadVideo = false;
    /// <summary>
    /// -1 means not yet measured; GetRamLevelForRecording fills it on first use.
    /// </summary>
    private long physicalRamBytes = -1;

    public CaptureVideoQueuedRecording QueuedMode { get; set; }

    public CaptureOpenedSourceInfo OpenedSourcesInfo { get; set; }

    public CaptureVideoRecordingMode RecordingMode
    {
      // When TormeraInfo reports CaptureVideoHasOnlyYoutube, the stored mode is ignored and Normal
      // is always reported.
      get => TormeraInfo.Instance.CaptureVideoHasOnlyYoutube ? CaptureVideoRecordingMode.Normal : this._recordingMode;
      set
      {
        // The bool views are notified only when SetAndNotify reports that the value actually
        // changed.
        if (!this.SetAndNotify<CaptureVideoRecordingMode>(ref this._recordingMode, value, "RecordingMode"))
          return;
        this.Notify("IsRecordingMode_Normal");
        this.Notify("IsRecordingMode_Queued");
      }
    }

    public virtual bool IsRecordingMode_Normal
    {
      get => this.RecordingMode == CaptureVideoRecordingMode.Normal;
      // The assigned value is ignored: any assignment, even false, selects Normal. The Queued view
      // below works the same way.
      set => this.RecordingMode = CaptureVideoRecordingMode.Normal;
    }

    public virtual bool IsRecordingMode_Queued
    {
      get => this.RecordingMode == CaptureVideoRecordingMode.Queued;
      set => this.RecordingMode = CaptureVideoRecordingMode.Queued;
    }

    public CaptureVideoNormalSubmode NormalSubmode
    {
      get => this.normalSubmode;
      set
      {
        if (!this.SetAndNotify<CaptureVideoNormalSubmode>(ref this.normalSubmode, value, "NormalSubmode"))
          return;
        this.Notify("IsNormalSubmode_ChooseSource");
        this.Notify("IsNormalSubmode_ShowRecordings");
      }
    }

    public virtual bool IsNormalSubmode_ChooseSource
    {
      get => this.NormalSubmode == CaptureVideoNormalSubmode.ChooseSource;
      // As with the recording-mode views, any assignment selects this submode regardless of the
      // value.
      set => this.NormalSubmode = CaptureVideoNormalSubmode.ChooseSource;
    }

    public virtual bool IsNormalSubmode_ShowRecordings
    {
      get => this.NormalSubmode == CaptureVideoNormalSubmode.ShowRecordings;
      set => this.NormalSubmode = CaptureVideoNormalSubmode.ShowRecordings;
    }

    public void SetNormalSubmodeView(CaptureVideoNormalSubmode normalSubmodeView)
    {
      if (this.NormalSubmode == normalSubmodeView)
        return;
      this.NormalSubmode = normalSubmodeView;
    }

    public IDisplayResolutionManager DisplayResolutionManager { get; protected set; }

    /// <summary>
    /// Maps a method to its session; any method outside these four returns null.
    /// </summary>
    public override CaptureSession GetCaptureSession(CaptureSessionMethod method)
    {
      CaptureSession captureSession = null;
      switch (method)
      {
        case CaptureSessionMethod.PickVideo:
          captureSession = (CaptureSession) this.PickVideoSession;
          break;
        case CaptureSessionMethod.SaveAll:
          captureSession = (CaptureSession) this.SaveAllVideoSession;
          break;
        case CaptureSessionMethod.RecordScreenAuto:
          captureSession = (CaptureSession) this.RecordScreenAutoVideoSession;
          break;
        case CaptureSessionMethod.RecordScreenManual:
          captureSession = (CaptureSession) this.RecordScreenManualVideoSession;
          break;
      }
      return captureSession;
    }

    public void UpdateVolume()
    {
      // A session may still be null before the derived class sets it, so each one is checked
      // separately.
      if (this.SaveAllVideoSession != null)
        this.SaveAllVideoSession.UpdateVolume();
      if (this.PickVideoSession != null)
        this.PickVideoSession.UpdateVolume();
      if (this.RecordScreenAutoVideoSession != null)
        this.RecordScreenAutoVideoSession.UpdateVolume();
      if (this.RecordScreenManualVideoSession == null)
        return;
      this.RecordScreenManualVideoSession.UpdateVolume();
    }

    public abstract void setCurrentVideoFilter(EVideoFilterType value);

    public abstract void SetVideoSessionTags(ManagedInterfaces.TagsViewModel sessionTags);

    public EVideoFilterType CurrentVideoFilter { get; protected set; }

    public abstract void setAutoDownloadVideo(bool value);

    public bool AutoDownloadVideo
    {
      get => this.autoDownloadVideo;
      // Also notifies IsTVRecordingStarted, so bindings on that property refresh when this flag
      // changes.
      protected set => this.SetAndNotify<bool>(ref this.autoDownloadVideo, value, "AutoDownloadVideo", "IsTVRecordingStarted");
    }

    public bool AutoDetectVideo { get; set; }

    public bool HideVideoLinks { get; protected set; }

    public abstract bool ConvertVideoAsAudio { get; set; }

    public override bool IsFeatureStarted
    {
      get => base.IsFeatureStarted;
      set
      {
        // Skips the base setter and the IsTVRecordingStarted notification when the value is
        // unchanged.
        if (value == base.IsFeatureStarted)
          return;
        base.IsFeatureStarted = value;
        this.Notify("IsTVRecordingStarted");
      }
    }

    public abstract bool IsTVRecordingStarted { get; }

    public bool CanFilterVisibleItems
    {
      // Backed by Config.ShowFilterBar, so Config must be assigned before this is read or written.
      get => this.Config.ShowFilterBar;
      set
      {
        if (this.Config.ShowFilterBar == value)
          return;
        this.Config.ShowFilterBar = value;
        this.Notify("CanFilterVisibleItems");
      }
    }

    /// <summary>
    /// Runs the checks in order: RAM level unless Config says to ignore it, then battery. A Poor
    /// level asks the not-enough-RAM dialog, Average asks the average-RAM dialog with Config, and
    /// Good asks nothing. Any dialog returning false stops recording, while an unassigned dialog
    /// lets it proceed.
    /// </summary>
    public bool CanStartRecording()
    {
      if (!this.Config.IgnoreRamRequirementsToStartRecording)
      {
        switch (this.GetRamLevelForRecording())
        {
          case RamLevelForRecording.Poor:
            if (CaptureUICallbacks.ShowNotEnoughRamToStartVideoRecordingDialog != null && !CaptureUICallbacks.ShowNotEnoughRamToStartVideoRecordingDialog())
              return false;
            break;
          case RamLevelForRecording.Average:
            if (CaptureUICallbacks.ShowAverageRamForVideoRecordingDialog != null && !CaptureUICallbacks.ShowAverageRamForVideoRecordingDialog(this.Config))
              return false;
            break;
        }
      }
      // The battery dialog is consulted only when IsRunningOnBattery is true, and a false answer
      // cancels.
      if (this.IsRunningOnBattery() && CaptureUICallbacks.ShowComputerRunningOnBatteryDialog != null && !CaptureUICallbacks.ShowComputerRunningOnBatteryDialog())
        return false;
      return true;
    }

    public RamLevelForRecording GetRamLevelForRecording()
    {
      // Measured once and cached; a negative result stays below zero and is queried again on the
      // next call.
      if (this.physicalRamBytes < 0L)
        this.physicalRamBytes = MachineConfiguration.GetPhysicalRamBytes();
      // The thresholds are 1.5 GiB and 3 GiB expressed in bytes.
      long poorRamLimitBytes = 1610612736;
      long averageRamLimitBytes = 3221225472;
      // A zero or negative reading counts as Good, so an unknown amount never blocks recording.
      if (this.physicalRamBytes <= 0L)
        return RamLevelForRecording.Good;
      // Example: 2 GiB (2147483648 bytes) is not below 1.5 GiB but is below 3 GiB, giving Average.
      return this.physicalRamBytes < poorRamLimitBytes ? RamLevelForRecording.Poor : (this.physicalRamBytes < averageRamLimitBytes ? RamLevelForRecording.Average : RamLevelForRecording.Good);
    }

    public ManagedInterfaces.ICaptureVideoConfig Config { get; protected set; }

    public ISaveAllVideoSession SaveAllVideoSession { get; protected set; }

    public IPickVideoSession PickVideoSession { get; protected set; }

    public IRecordScreenVideoSession RecordScreenAutoVideoSession { get; protected set; }

    public IRecordScreenVideoSession RecordScreenManualVideoSession { get; protected set; }

    public ICaptureVideoDataModel(ICaptureDataModel captureDataModel)
      : base(captureDataModel)
    {
      // Sessions and Config start null; the lifecycle methods below rely on derived code to assign
      // them first.
      this.StatusDataModel = null;
      this.CurrentVideoFilter = EVideoFilterType.ShowAll;
      this.AutoDetectVideo = false;
      this.HideVideoLinks = false;
      this.SaveAllVideoSession = null;
      this.PickVideoSession = null;
      this.RecordScreenAutoVideoSession = null;
      this.RecordScreenManualVideoSession = null;
      this.Config = null;
    }

    public override void StartOperations() => this.QueuedMode.Load();

    /// <summary>
    /// Every session is stopped before QueuedMode is saved.
    /// </summary>
    public override void StopOperations()
    {
      this.PickVideoSession.StopOperations();
      this.SaveAllVideoSession.StopOperations();
      this.RecordScreenAutoVideoSession.StopOperations();
      this.RecordScreenManualVideoSession.StopOperations();
      this.QueuedMode.Save();
    }

    public override void Cleanup()
    {
      this.PickVideoSession.Cleanup();
      this.SaveAllVideoSession.Cleanup();
      this.RecordScreenAutoVideoSession.Cleanup();
      this.RecordScreenManualVideoSession.Cleanup();
    }

    public override void StopAll()
    {
      this.PickVideoSession.stopCaptureSession();
      this.SaveAllVideoSession.stopCaptureSession();
      this.RecordScreenAutoVideoSession.stopCaptureSession();
      this.RecordScreenManualVideoSession.stopCaptureSession();
    }

    protected VideoSession GetVideoSession(CapturedItem item)
    {
      VideoSession video_session = null;
      // Screen-captured items go to a screen-recording session chosen by AutoDetectVideo; other
      // items go to SaveAll when AutoDownloadVideo is on, otherwise to PickVideo.
      if (item.CoreItem.IsScreenCaptured)
      {
        video_session = this.AutoDetectVideo ? (VideoSession) this.RecordScreenAutoVideoSession : (VideoSession) this.RecordScreenManualVideoSession;
      }
      else
      {
        video_session = !this.AutoDownloadVideo ? (VideoSession) this.PickVideoSession : (VideoSession) this.SaveAllVideoSession;
      }
      // A chosen session that exists but is not started yields null, so callers get a session only
      // when IsStarted is true.
      return video_session != null && video_session.IsStarted ? video_session : null;
    }

    public void OnLicenseChanged()
    {
      // Without a features validator, visibility is left unchanged; otherwise both
      // screen-recording sessions take their visibility from the same feature check.
      if (this._featuresValidator == null)
        return;
      this.RecordScreenAutoVideoSession.IsFeatureVisible = this._featuresValidator.isFeatureVisible((ManagedInterfaces.EnumTormeraFeatures) 407);
      this.RecordScreenManualVideoSession.IsFeatureVisible = this._featuresValidator.isFeatureVisible((ManagedInterfaces.EnumTormeraFeatures) 407);
    }

    public abstract List<AlternativeQualityFormat> GetLinkAlternativeQualityFormats(
      string url);

    public abstract LinkDescription GetLinkDescription(string url);

    public abstract void DownloadLink(
      string link,
      List<PrimaryAlternativeQualityFormat> alternativeQualityFormatList,
      bool asAudio,
      CapturedItem item);

    public abstract bool IsRunningOnBattery();

    public virtual void OnSessionStarted(CaptureSessionMethod sessionType)
    {
      // sessionType must map to a session: GetCaptureSession returns null for other methods, and
      // the sessionStarted call would then fail.
      this.ActiveSession = this.GetCaptureSession(sessionType);
      this.ActiveSession.sessionStarted();
      // Only SaveAll and PickVideo log a start event; screen-recording starts are not logged here.
      switch (sessionType)
      {
        case CaptureSessionMethod.SaveAll:
          UserDataEvents.SaveVideo_SaveAllStart(this.SaveAllVideoSession.Id, this.SaveAllVideoSession.CurrentSessionInfo, this.SaveAllVideoSession.SystemStats);
          break;
        case CaptureSessionMethod.PickVideo:
          UserDataEvents.SaveVideo_PickVideoStart(this.PickVideoSession.Id, this.PickVideoSession.CurrentSessionInfo, this.PickVideoSession.SystemStats);
          break;
      }
    }

    public virtual void OnSessionFinished()
    {
      CaptureSession activeSession = this.ActiveSession;
      if (activeSession == null)
        return;
      // The id is taken before sessionFinished runs, and the stop event uses that value.
      string id = activeSession.Id;
      activeSession.sessionFinished();
      UserDataEvents.SaveVideoResultStage resultStage = this.getUDE_ResultStage();
      switch (activeSession.Type)
      {
        case CaptureSessionMethod.SaveAll:
          UserDataEvents.SaveVideo_SaveAllStop(id, resultStage);
          break;
        case CaptureSessionMethod.PickVideo:
          UserDataEvents.SaveVideo_PickVideoStop(id, resultStage);
          break;
      }
      this.ActiveSession = null;
    }

    /// <summary>
    /// A performance issue takes precedence over an encoding error; with neither flag set, the
    /// result is ok.
    /// </summary>
    private UserDataEvents.SaveVideoResultStage getUDE_ResultStage() => MainWndStatus.Instance.CaptureSession_PerformanceIssue ? UserDataEvents.SaveVideoResultStage.error_performance : (MainWndStatus.Instance.CaptureSession_EncodingError ? UserDataEvents.SaveVideoResultStage.error_other : UserDataEvents.SaveVideoResultStage.ok);
  }
}
