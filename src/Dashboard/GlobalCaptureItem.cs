/*
 * Wraps capture-center site sessions into non-selectable list items, grouping every site that
 * shares a group name under one GlobalCaptureItem. Sites join through checkAddSite, which wraps
 * each one in a GlobalSiteSessionInfo carrying the item's music flag and a back-reference to its
 * parent item. GlobalCaptureMethodItem and GlobalSectionHeaderItem are further non-selectable
 * entries, built from a capture session or from a section kind.
 */
using ManagedInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static GlobalPlayer.CNGlobalPlayer;

namespace Dashboard
{
  #region CaptureItems

  public class GlobalCaptureItem : GlobalItem
  {
    public static readonly string SpotifyGroupName = "Spotify";

    public enum ItemType {
      AllMethods,
      LastMethod,
      NoMethod
    };

    /// <summary>
    /// Define capture/convert/music item as passed from CaptureCenter
    /// </summary>
    /// <param name="site">CaptureSite</param>
    /// <param name="isMusic">'Music'-Item?</param>
    /// <param name="type">Item type</param>
    public GlobalCaptureItem(Capture.SiteSessionInfo site, bool isMusic, ItemType type) : base(null)
    {
      // IsMusic and Sites are assigned before addSite runs because addSite reads both; reordering
      // would add to a null list or give the first site the wrong music flag.
      Type = type;
      IsMusic = isMusic;
      GroupName = site.GroupName;
      Sites = new List<GlobalSiteSessionInfo>();
      IsSelectable = false;

      addSite(site);
    }

    public ItemType Type { get; private set; }
    public bool IsMusic { get; private set; }
    public string GroupName { get; private set; }
    public List<GlobalSiteSessionInfo> Sites { get; private set; }
    public bool HasOneSite { get { return Sites.Count == 1; } }
 
    public GlobalSiteSessionInfo FirstSite { get { return Sites.Count > 0 ? Sites[0] : null; } }

    /// <summary>
    /// Adds the site only if it belongs to this item's group and no held site has the same
    /// SiteSourceKey; otherwise it returns false and leaves Sites unchanged, so a repeated site is
    /// ignored.
    /// </summary>
    public bool checkAddSite(Capture.SiteSessionInfo site)
    {
      if (!site.GroupName.Equals(GroupName))
        return false;
      if (Sites.Any((s) => s.Site.SiteSourceKey.Equals(site.SiteSourceKey)))
        return false;
      addSite(site);
      return true;
    }

    private void addSite(Capture.SiteSessionInfo site)
    {
      Sites.Add(new GlobalSiteSessionInfo(site, IsMusic, this));
    }

    /// <summary>
    /// Exact, case-sensitive comparison against the fixed group name.
    /// </summary>
    public bool IsSpotify { get { return GroupName.Equals(SpotifyGroupName); } }
  }

  public class GlobalSiteSessionInfo
  {
    public GlobalSiteSessionInfo(Capture.SiteSessionInfo site, bool isMusic, GlobalCaptureItem parentItem)
    {
      Site = site;
      IsMusic = isMusic;
      ParentItem = parentItem;
    }
    public Capture.SiteSessionInfo Site { get; private set;}
    public bool IsMusic { get; private set; }
    public GlobalCaptureItem ParentItem { get; private set; }
  }

  public class GlobalCaptureMethodItem : GlobalItem
  {
    public GlobalCaptureMethodItem(Capture.CaptureSessionInfo method, bool isMusic) : base(null)
    {
      Method = method;
      IsMusic = isMusic;
      IsSelectable = false;
    }

    public Capture.CaptureSessionInfo Method { get; private set; }
    public bool IsMusic { get; private set; }
  }


  public class GlobalSectionHeaderItem : GlobalItem
  {
    public enum EType {
      Music,
      StreamConvert
    };

    public GlobalSectionHeaderItem(EType type) : base(null)
    {
      Type = type;
      IsSelectable = false;
      IsPlayable = false;
    }

    public EType Type { get; private set; }
  }

  #endregion
}
