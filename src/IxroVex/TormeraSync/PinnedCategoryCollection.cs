using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using BelsaTra.Utils;

using ManagedInterfaces;

namespace IxroVex.TormeraSync
{   
    /// <summary>
    /// A pinned category is identified by its whole breadcrumb path, compared item by item in
    /// order.
    /// </summary>
    public class PinnedCategory : IEquatable<PinnedCategory>
    {
        public PinnedCategory()
        {
            // The list is created at construction so that Equals, GetHashCode and the id never
            // meet a null list in a new instance.
            this.content = new List<BreadcrumbItem>();
        }

        public List<BreadcrumbItem> content { get; set; }

        public virtual bool Equals(PinnedCategory obj)
        {
            return (obj != null && this.content.SequenceEqual(obj.content));
        }

        public override bool Equals(object obj)
        {
            if (obj is PinnedCategory)
            {
                return this.Equals(obj as PinnedCategory);
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            // The hash is folded over the path in order, so the same items in a different order
            // give a different hash. An empty path gives 0.
            return this.content.Aggregate(0, (hashCode, item) => hashCode * 397 ^ item.GetHashCode());
        }
    }

    /// <summary>
    /// One level of a pinned breadcrumb path as it is synced: the server's navigation context of that level.
    /// </summary>
    public class BreadcrumbItem : IEquatable<BreadcrumbItem>
    {
        public string context { get; set; }

        public bool Equals(BreadcrumbItem other)
        {
            return other != null && context == other.context;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BreadcrumbItem);
        }

        public override int GetHashCode()
        {
            return (context ?? string.Empty).GetHashCode();
        }
    }

    internal class PinnedCategoryMetadata : PayloadMetadata<PinnedCategory>
    {
        protected override string _GenerateId(PinnedCategory pinnedCategory)
        {
            // The id is the MD5 of the last breadcrumb's context. Two paths that end in the same
            // context share one server id, and Last() throws on an empty path.
            return GenUtils.CalculateMD5Hash(pinnedCategory.content.Last().context);
        }

        protected override bool _IsDeleted(PinnedCategory pinnedCategory)
        {
            // Pinned categories are never reported as deleted through this metadata.
            return false;
        }
        protected override void _SetDeleted(PinnedCategory pinnedCategory)
        {
        }
        protected override String _GroupByProperty(PinnedCategory pinnedCategory)
        {
            return String.Empty;
        }
        protected override PropertyInfo _GroupByPropertyInfo(PinnedCategory pinnedCategory)
        {
            return null;
        }
        protected override void _SetSyncId(PinnedCategory pinnedCategory, string id)
        {
        }
    }

    internal class PinnedPodcastCategoryCollection : SyncCollection<PinnedCategory>
    {
        public PinnedPodcastCategoryCollection(ITormeraLogin tormeraLogin, String path, String uuid, TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.pinnedpodcasts, new PinnedCategoryMetadata(), tormeraLogin, path, uuid, authenticationFailedCallback, certificationFailedCallback)
        {
        }

        protected override bool IsModified(WboSyncItem<PinnedCategory> item)
        {
            // there is no uuid saved in the PinnedCategory class, 
            // so we assume always that it was modifed, to be
            // sure that the data will be sent to the Phoenix Server
            return true;
        }
    }

    internal class PinnedRadioCategoryCollection : SyncCollection<PinnedCategory>
    {
        public PinnedRadioCategoryCollection(ITormeraLogin tormeraLogin, String path, String uuid, TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.pinnedradio, new PinnedCategoryMetadata(), tormeraLogin, path, uuid, authenticationFailedCallback, certificationFailedCallback)
        {
        }

        protected override bool IsModified(WboSyncItem<PinnedCategory> item)
        {
            // there is no uuid saved in the PinnedCategory class, 
            // so we assume always that it was modifed, to be
            // sure that the data will be sent to the Phoenix Server
            return true;
        }
    }
}
