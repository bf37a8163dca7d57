/*
 * Groups capture sessions that share one group name into left, right and center slots. It also
 * carries two bindable flags that raise change notifications only when their value really changes.
 * The constructor takes the group name from the first site and places that site through AddSite;
 * later sites go through AddSite as well.
 */
using System;
using System.Collections.Generic;
using ManagedInterfaces;

namespace Capture
{
    public class CaptureSessionInfoGroup : BindableObject
    {
        bool isLastSelected = false;
        public bool IsLastSelected
        {
            get
            {
                return isLastSelected;
            }
            set
            {
                if (isLastSelected != value)
                {
                    SetAndNotify(ref isLastSelected, value, "IsLastSelected");
                }
            }
        }

        bool isCurrentlyOpened  = false;
        public bool IsCurrentlyOpened
        {
            get { return isCurrentlyOpened; }
            set
            {
                if (isCurrentlyOpened != value)
                {
                    SetAndNotify(ref isCurrentlyOpened, value, "IsCurrentlyOpened");
                }
            }
        }

        public string GroupName { get; protected set; }
        public CaptureSessionInfo LeftSite { get; protected set; }
        public CaptureSessionInfo RightSite { get; protected set; }
        public CaptureSessionInfo CenterSite { get; protected set; }

        /// <summary>
        /// Searches Left and then Right, returning the first match or null. Equals is called on
        /// each site's key, so a site with a null SiteSourceKey throws.
        /// </summary>
        public CaptureSessionInfo FindSite(string sourceKey)
        {
            foreach (CaptureSessionInfo site in Sites)
            {
                if (site.SiteSourceKey.Equals(sourceKey))
                {
                    return site;
                }
            }
            return null;
        }

        public bool HasLeftRightSites
        {
            get { return (LeftSite != null) && (RightSite != null); }
        }

        public CaptureSessionInfoGroup(CaptureSessionInfo site)
        {
            GroupName = site.GroupName;
            AddSite(site);
        }

        public void AddSite(CaptureSessionInfo site)
        {
            // The first site fills both Center and Left, and each later call overwrites Right.
            // With sites A, B and C added in that order, Center=A, Left=A and Right=C.
            if (CenterSite == null)
            {
                CenterSite = site;
            }

            if (LeftSite == null)
            {
                LeftSite = site;
            }
            else
            {
                RightSite = site;
            }
        }

        /// <summary>
        /// Built fresh on every read. Center is not included; when the slots were filled by
        /// AddSite, Center is the same object as Left anyway.
        /// </summary>
        private List<CaptureSessionInfo> Sites
        {
            get
            {
                List<CaptureSessionInfo> sites = new List<CaptureSessionInfo>();
                if (LeftSite != null)
                {
                    sites.Add(LeftSite);
                }
                if (RightSite != null)
                {
                    sites.Add(RightSite);
                }
                return sites;
            }
        }
    }
}
