/*
 * Describes one capture session: either a per-method default record or, through SiteSessionInfo, a
 * record for one site. getMethodSessionInfo creates each per-method record once and keeps it in a
 * static cache. Every caller asking for the same method therefore shares one instance, and each
 * call overwrites its Fernsehen and queued flags. Setters that go through SetAndNotify also raise
 * notifications for dependent properties, because SiteName, GroupName and IndexoOfSetUpHowToText
 * are computed from IsFernsehen. Equality and hashing use only SiteSourceKey, SiteUrl and Method.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ManagedInterfaces;
using BelsaTra.Utils;

#nullable disable
namespace Capture
{
  public class CaptureSessionInfo : BindableObject
  {
    private string _programName;
    private string _siteName;
    private string _groupName;
    /// <summary>
    /// Static cache keyed by method and shared by all callers; nothing here ever removes an entry.
    /// </summary>
    private static Dictionary<CaptureSessionMethod, CaptureSessionInfo> methodSessions = new Dictionary<CaptureSessionMethod, CaptureSessionInfo>();
    private bool _isFernsehen = false;

    /// <summary>
    /// Only the four listed methods are cached; any other method value yields null. Both flags are
    /// reassigned on every call, including on a cache hit, so a later call with different arguments
    /// changes the instance that earlier callers already hold.
    /// </summary>
    public static CaptureSessionInfo getMethodSessionInfo(
      CaptureSessionMethod method,
      bool markAsFernsehen = false,
      bool isQueuedRecording = false)
    {
      CaptureSessionInfo captureSessionInfo = null;
      switch (method)
      {
        case CaptureSessionMethod.SaveAll:
        case CaptureSessionMethod.PickVideo:
        case CaptureSessionMethod.RecordScreenAuto:
        case CaptureSessionMethod.RecordScreenManual:
          if (CaptureSessionInfo.methodSessions.ContainsKey(method))
          {
            captureSessionInfo = CaptureSessionInfo.methodSessions[method];
            captureSessionInfo.IsFernsehen = markAsFernsehen;
            captureSessionInfo.IsQueuedRecording = isQueuedRecording;
            break;
          }
          captureSessionInfo = new CaptureSessionInfo(method);
          captureSessionInfo.IsFernsehen = markAsFernsehen;
          captureSessionInfo.IsQueuedRecording = isQueuedRecording;
          CaptureSessionInfo.methodSessions[method] = captureSessionInfo;
          break;
      }
      return captureSessionInfo;
    }

    /// <summary>
    /// Sets neutral defaults: empty texts, a MaxVideoHeight of 720, the web player type and no
    /// logos. SiteSourceKey, Browsers and PlayerApps stay null here; SiteSessionInfo fills them
    /// from server data.
    /// </summary>
    protected CaptureSessionInfo(CaptureSessionMethod method)
    {
      this.Method = method;
      this.IsMethod = true;
      this.IsQueuedRecording = false;
      this.SiteUrl = string.Empty;
      this.SiteName = string.Empty;
      this.Instructions = string.Empty;
      this.HelpSection_TipsAndTricks = string.Empty;
      this.HelpSection_NotDetected = string.Empty;
      this.HelpSection_Failed = string.Empty;
      this.MovieNameQuality = MovieNameQuality.Empty;
      this.ReduceScreenResolution = false;
      this.MaxVideoHeight = 720;
      this.Popular = false;
      this.DarkSkinsLogoBitmap = null;
      this.LightSkinsLogoBitmap = null;
      this.DarkSkinsLogoBitmapSource = null;
      this.LightSkinsLogoBitmapSource = null;
      this.IsBitmapSourcePresents = false;
      this.PlayerType = SiteHintPlayerType.Web;
      this.setDefaultBrowserProtectionData();
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so lists, bitmaps and bitmap sources are shared with
    /// the original. Equals ignores IsQueuedRecording, so the copy still compares equal to its
    /// source.
    /// </summary>
    public CaptureSessionInfo Copy(bool isQueuedRecording)
    {
      CaptureSessionInfo captureSessionInfo = this.MemberwiseClone() as CaptureSessionInfo;
      if (captureSessionInfo != null)
        captureSessionInfo.IsQueuedRecording = isQueuedRecording;
      return captureSessionInfo;
    }

    protected void setDefaultBrowserProtectionData()
    {
      this.StartableBrowser = null;
      this.UnprotectedBrowsersList = string.Empty;
    }

    public CaptureSessionMethod Method { get; private set; }

    public bool IsMethod { get; protected set; }

    public bool IsQueuedRecording { get; protected set; }

    public string SiteUrl { get; set; }

    public string SiteSourceKey { get; protected set; }

    public bool IsFernsehen
    {
      get => this._isFernsehen;
      // SiteName and IndexoOfSetUpHowToText depend on this flag, so their notifications are raised
      // together with it.
      set => this.SetAndNotify<bool>(ref this._isFernsehen, value, "IsFernsehen", "SiteName", "IndexoOfSetUpHowToText");
    }

    public string ProgramName
    {
      get => this._programName;
      set => this.SetAndNotify<string>(ref this._programName, value, "SiteName", "ProgramName");
    }

    public string SiteName
    {
      // When IsFernsehen is set, ProgramName is shown instead of the stored site name; the setter
      // still updates the stored value underneath.
      get => this.IsFernsehen ? this.ProgramName : this._siteName;
      set => this.SetAndNotify<string>(ref this._siteName, value, "SiteName");
    }

    public string GroupName
    {
      get => this.IsFernsehen ? this.ProgramName : this._groupName;
      set => this.SetAndNotify<string>(ref this._groupName, value, "GroupName");
    }

    /// <summary>
    /// Gives 2 for a normal site and 1 when IsFernsehen is set.
    /// </summary>
    public int IndexoOfSetUpHowToText => !this.IsFernsehen ? 2 : 1;

    public void SetSiteSourcekey(string siteSourceKey) => this.SiteSourceKey = siteSourceKey;

    public override bool Equals(object obj)
    {
      if (!(obj is CaptureSessionInfo captureSessionInfo))
        return false;
      return this.SiteSourceKey == captureSessionInfo.SiteSourceKey && this.SiteUrl == captureSessionInfo.SiteUrl && this.Method == captureSessionInfo.Method;
    }

    /// <summary>
    /// Hashes the same three fields that Equals compares, so equal objects hash alike. For example,
    /// key "k", URL "u" and method SaveAll hash the string "k:u:SaveAll"; null fields format as
    /// empty text.
    /// </summary>
    public override int GetHashCode() => string.Format("{0}:{1}:{2}", this.SiteSourceKey, this.SiteUrl, this.Method).GetHashCode();

    public string Instructions { get; set; }

    public string HelpSection_TipsAndTricks { get; set; }

    public string HelpSection_NotDetected { get; set; }

    public string HelpSection_Failed { get; set; }

    public MovieNameQuality MovieNameQuality { get; set; }

    public bool EnableHighSpeedHooking { get; set; }

    public bool HideInitialTagsDialog { get; set; }

    public bool AudiobooksAvailable { get; set; }

    public bool AllowMultiplePlayersInstances { get; set; }

    public bool ReduceScreenResolution { get; set; }

    public int MaxVideoHeight { get; set; }

    public bool Popular { get; set; }

    public Bitmap DarkSkinsLogoBitmap { get; set; }

    public Bitmap LightSkinsLogoBitmap { get; set; }

    public BitmapSource DarkSkinsLogoBitmapSource { get; set; }

    public BitmapSource LightSkinsLogoBitmapSource { get; set; }

    public bool IsBitmapSourcePresents { get; set; }

    public string TooltipIcon { get; set; }

    public SiteHintPlayerType PlayerType { get; set; }

    public string PlayerName { get; set; }

    public List<SiteHintBrowser> Browsers { get; protected set; }

    public List<SiteHintPlayerApp> PlayerApps { get; protected set; }

    /// <summary>
    /// Null unless SiteSessionInfo finds a browser for the site that is both installed and
    /// unprotected.
    /// </summary>
    public SiteHintBrowser StartableBrowser { get; protected set; }

    /// <summary>
    /// Empty by default; SiteSessionInfo sets it to null or to a comma-separated list of browser
    /// names, depending on which browsers are protected.
    /// </summary>
    public string UnprotectedBrowsersList { get; set; }
  }
}
