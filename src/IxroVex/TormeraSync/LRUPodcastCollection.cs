/*
 * Syncs a list of podcasts, keyed by podcast id, through a SyncCollection bound to the lrupodcasts
 * collection. Items are equal when their podcast ids match, the sync id is that id as text, and an
 * id of 0 marks an item as deleted. The item stores no sync id or deleted flag, so every item is
 * reported as modified.
 */
using System;
using System.Reflection;

using BelsaTra.Utils;

using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    public class LRUPodcast : IEquatable<LRUPodcast>
    {
        public Int32 podcastId { get; set; }

        public virtual Boolean Equals(LRUPodcast obj)
        {
            return (obj != null && this.podcastId.Equals(obj.podcastId));
        }

        public override Boolean Equals(object obj)
        {
            if (obj is LRUPodcast)
            {
                return this.Equals(obj as LRUPodcast);
            }
            else
                return false;
        }

        /// <summary>
        /// The hash is the id itself, which matches Equals comparing only podcastId.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return this.podcastId;
        }
    }

    internal class LRUPodcastCollection : SyncCollection<LRUPodcast>
    {
        public LRUPodcastCollection(ITormeraLogin tormeraLogin, String path, String uuid, TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.lrupodcasts, new LRUPodcastMetadata(), tormeraLogin, path, uuid, authenticationFailedCallback, certificationFailedCallback)
        {
        }

        protected override bool IsModified(WboSyncItem<LRUPodcast> item)
        {
            // LRUPodcast keeps no sync id or change marker, so every item is reported as changed.
            return true;
        }
    }

    internal class LRUPodcastMetadata : PayloadMetadata<LRUPodcast>
    {
        protected override string _GenerateId(LRUPodcast lruPodcast)
        {
            // The same podcast always maps to the same sync id, e.g. 42 gives "42".
            return lruPodcast.podcastId.ToString();
        }
        protected override bool _IsDeleted(LRUPodcast lruPodcast)
        {
            // Zero is the only deleted state; _SetDeleted does nothing, so the metadata cannot
            // mark an item as deleted.
            return (lruPodcast.podcastId == 0);
        }
        protected override void _SetDeleted(LRUPodcast lruPodcast)
        {
        }
        protected override String _GroupByProperty(LRUPodcast lruPodcast)
        {
            return String.Empty;
        }
        protected override PropertyInfo _GroupByPropertyInfo(LRUPodcast lruPodcast)
        {
            return null;
        }
        protected override void _SetSyncId(LRUPodcast lruPodcast, string id)
        {
        }
    }
}
