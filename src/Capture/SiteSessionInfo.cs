/*
 * Builds a site-specific capture session record from server site data. It copies the texts and
 * options, turns the two logo bitmaps into WPF bitmap sources and works out which browser can be
 * started for the site. IsMethod is cleared, which tells these records apart from the per-method
 * defaults. setDefaultMethodDataIfNeeded fills any missing help texts from those defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ManagedInterfaces;
using BelsaTra.Utils;

#nullable disable
namespace Capture
{
  public class SiteSessionInfo : CaptureSessionInfo
  {
    public SiteSessionInfo(Server_CaptureSiteData site)
      : base(site.Method)
    {
      this.SiteName = site.Name;
      this.SiteUrl = site.Url;
      this.SiteSourceKey = site.SourceKey;
      this.GroupName = site.GroupName;
      this.Instructions = site.Text1;
      this.HelpSection_TipsAndTricks = site.HelpSection1;
      this.HelpSection_NotDetected = site.HelpSection2;
      this.HelpSection_Failed = site.HelpSection3;
      this.MovieNameQuality = site.MovieNameQuality;
      this.EnableHighSpeedHooking = site.EnableHighSpeedHooking;
      this.HideInitialTagsDialog = site.HideInitialTagsDialog;
      this.AudiobooksAvailable = site.AudiobooksAvailable;
      this.AllowMultiplePlayersInstances = site.AllowMultiplePlayersInstances;
      this.ReduceScreenResolution = site.ReduceScreenResolution;
      this.MaxVideoHeight = site.MaxVideoHeight;
      this.Popular = site.Popular;
      this.DarkSkinsLogoBitmap = site.DarkSkinsLogoBitmap;
      this.LightSkinsLogoBitmap = site.LightSkinsLogoBitmap;
      this.DarkSkinsLogoBitmapSource = this.GetBitmapImage(this.DarkSkinsLogoBitmap);
      this.LightSkinsLogoBitmapSource = this.GetBitmapImage(this.LightSkinsLogoBitmap);
      // The flag is set only when both logos converted; one missing or failed logo leaves it
      // false.
      if (this.DarkSkinsLogoBitmapSource != null && this.LightSkinsLogoBitmapSource != null)
        this.IsBitmapSourcePresents = true;
      this.TooltipIcon = site.TooltipIcon;
      this.PlayerType = site.PlayerType;
      this.PlayerName = site.PlayerName;
      this.Browsers = site.Browsers;
      // Runs after Browsers is assigned and replaces the browser defaults set by the base
      // constructor.
      this.setProtectedBrowsersData(site.Browsers);
      this.PlayerApps = site.PlayerApps;
      this.IsMethod = false;
    }

    private BitmapSource GetBitmapImage(Bitmap bitmap)
    {
      if (bitmap == null)
        return null;
      IntPtr hBitmap = IntPtr.Zero;
      try
      {
        // GetHbitmap creates a GDI handle that the Bitmap does not release, so the finally block
        // frees it with DeleteObject whether or not conversion succeeds. Any conversion error
        // returns null instead of throwing.
        hBitmap = bitmap.GetHbitmap();
        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
      }
      catch
      {
        return null;
      }
      finally
      {
        if (hBitmap != IntPtr.Zero)
          DeleteObject(hBitmap);
      }
    }

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Fills each of the four help texts that is null or empty from info, and leaves texts the site
    /// already supplies untouched.
    /// </summary>
    public void setDefaultMethodDataIfNeeded(CaptureSessionInfo info)
    {
      if (string.IsNullOrEmpty(this.Instructions))
        this.Instructions = info.Instructions;
      if (string.IsNullOrEmpty(this.HelpSection_TipsAndTricks))
        this.HelpSection_TipsAndTricks = info.HelpSection_TipsAndTricks;
      if (string.IsNullOrEmpty(this.HelpSection_NotDetected))
        this.HelpSection_NotDetected = info.HelpSection_NotDetected;
      if (!string.IsNullOrEmpty(this.HelpSection_Failed))
        return;
      this.HelpSection_Failed = info.HelpSection_Failed;
    }

    /// <summary>
    /// A null or empty list keeps the base defaults. If every browser is protected, both results
    /// are null. If none is both installed and unprotected, nothing is startable and the list names
    /// all unprotected browsers, installed or not.
    /// </summary>
    private void setProtectedBrowsersData(List<SiteHintBrowser> browsers)
    {
      if (browsers == null || browsers.Count <= 0)
        return;
      int protectedCount = browsers.Count(browser => browser.IsProtected);
      int installedUnprotectedCount = browsers.Count(browser => !browser.IsProtected && browser.IsInstalled);
      if (protectedCount == browsers.Count)
      {
        this.StartableBrowser = null;
        this.UnprotectedBrowsersList = null;
      }
      else if (installedUnprotectedCount == 0)
      {
        this.StartableBrowser = null;
        this.UnprotectedBrowsersList = string.Join(", ", browsers.Where(browser => !browser.IsProtected).Select(browser => browser.Name).ToArray());
      }
      else
      {
        // Otherwise the first default browser is chosen if it is installed and unprotected, else
        // the first installed, unprotected non-default one. Example: default X installed but
        // protected, plus Y installed and unprotected, gives StartableBrowser Y and the list "Y".
        SiteHintBrowser siteHintBrowser = null;
        if (0 < browsers.Count(browser => browser.IsDefault))
        {
          siteHintBrowser = browsers.First(browser => browser.IsDefault);
          if (!siteHintBrowser.IsInstalled)
            siteHintBrowser = null;
        }
        if (siteHintBrowser != null && !siteHintBrowser.IsProtected)
          this.StartableBrowser = siteHintBrowser;
        else
          this.StartableBrowser = browsers.First(browser => browser.IsInstalled && !browser.IsDefault && !browser.IsProtected);
        // With no protected browsers the list is null; otherwise it names the installed,
        // unprotected browsers joined by ", ".
        if (protectedCount == 0)
          this.UnprotectedBrowsersList = null;
        else
          this.UnprotectedBrowsersList = string.Join(", ", browsers.Where(browser => browser.IsInstalled && !browser.IsProtected).Select(browser => browser.Name).ToArray());
      }
    }
  }
}
