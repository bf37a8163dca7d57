/*
 * Looks up site-hint records for URLs and combines the hints of several sites. A URL is resolved
 * by asking the domain recognizer for a source key, then finding the matching site in the video
 * data model. For a group of sites it works out which browsers all of them can use and which
 * site's screen-resolution settings apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable disable
namespace Capture
{
  public class SiteHintHelper
  {
    private ICaptureDataModel _captureDataModel = null;

    public SiteHintHelper(ICaptureDataModel captureDataModel)
    {
      this._captureDataModel = captureDataModel;
    }

    public string GetSiteHintSourceKey(string url) => this._captureDataModel.DomainRecognizer.GetSiteHintSourceKey(url);

    public SiteSessionInfo GetSiteHint(string siteHintSourceKey) => this._captureDataModel.VideoDataModel.FindSite(siteHintSourceKey);

    public SiteSessionInfo GetSiteHintByUrl(string url)
    {
      string siteHintSourceKey = this._captureDataModel.DomainRecognizer.GetSiteHintSourceKey(url);
      return this._captureDataModel.VideoDataModel.FindSite(siteHintSourceKey);
    }

    /// <summary>
    /// Intersects the installed, unprotected browsers of every site: the first site seeds the set
    /// and each later one narrows it. Example: sites with {X, Y} and {Y} give {Y}. An empty list or
    /// any null site gives an empty result, and the order follows the HashSet, not the input.
    /// </summary>
    public List<SiteHintBrowser> GetCompatibleBrowsers(List<SiteSessionInfo> sites)
    {
      HashSet<SiteHintBrowser> compatibleBrowsers = new HashSet<SiteHintBrowser>();
      if (sites.Count > 0)
      {
        compatibleBrowsers.UnionWith((IEnumerable<SiteHintBrowser>) this.GetCompatibleBrowsers(sites.First<SiteSessionInfo>()));
        foreach (SiteSessionInfo site in sites.Skip<SiteSessionInfo>(1))
          compatibleBrowsers.IntersectWith((IEnumerable<SiteHintBrowser>) this.GetCompatibleBrowsers(site));
      }
      return compatibleBrowsers.ToList<SiteHintBrowser>();
    }

    private List<SiteHintBrowser> GetCompatibleBrowsers(SiteSessionInfo siteHint)
    {
      List<SiteHintBrowser> browsers = new List<SiteHintBrowser>();
      if (siteHint != null && siteHint.Browsers != null)
        browsers.AddRange(siteHint.Browsers.Where<SiteHintBrowser>((Func<SiteHintBrowser, bool>) (browser => browser.IsInstalled && !browser.IsProtected)));
      return browsers;
    }

    /// <summary>
    /// Prefers sites with ReduceScreenResolution, and among those the highest MaxVideoHeight wins,
    /// with ties keeping the earlier site. If no site reduces resolution, the first site is
    /// returned; an empty list returns null.
    /// </summary>
    public SiteSessionInfo GetMaxVideoHeightSite(List<SiteSessionInfo> sites)
    {
      SiteSessionInfo maxVideoHeightSite = null;
      foreach (SiteSessionInfo site in sites)
      {
        if (maxVideoHeightSite == null)
          maxVideoHeightSite = site;
        else if (site.ReduceScreenResolution && !maxVideoHeightSite.ReduceScreenResolution)
          maxVideoHeightSite = site;
        else if (site.ReduceScreenResolution && maxVideoHeightSite.ReduceScreenResolution && site.MaxVideoHeight > maxVideoHeightSite.MaxVideoHeight)
          maxVideoHeightSite = site;
      }
      return maxVideoHeightSite;
    }
  }
}
