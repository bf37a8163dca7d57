/*
 * Syncs a list of stations, each identified by a stream id and a station id, through a
 * SyncCollection bound to lrustations. Equality, hashing and the sync id all use both ids, and
 * both set to -1 marks an item as deleted. The metadata never stores a sync id or a deleted flag
 * on the item.
 */
using System;
using System.Reflection;

using BelsaTra.Utils;

using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    public class LRUStation : IEquatable<LRUStation>
    {
        public Int32 StreamId { get; set; }
        public Int32 StationId { get; set; }

        public virtual Boolean Equals(LRUStation obj)
        {
            // Both ids must match, in line with GetHashCode mixing both of them.
            return (obj != null && this.StreamId.Equals(obj.StreamId) && this.StationId.Equals(obj.StationId));
        }

        public override Boolean Equals(object obj)
        {
            if (obj is LRUStation)
            {
                return this.Equals(obj as LRUStation);
            }
            else
                return false;
        }

        public override Int32 GetHashCode()
        {
            // Multiplication binds tighter than XOR: StreamId 2 and StationId 5 give 794 ^ 5 =
            // 799; overflow wraps silently in the default unchecked context.
            return (this.StreamId * 397 ^ this.StationId);
        }  
    }

    internal class LRUStationCollection : SyncCollection<LRUStation>
    {
        public LRUStationCollection(ITormeraLogin tormeraLogin, String path, String uuid, TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.lrustations, new LRUStationMetadata(), tormeraLogin, path, uuid, authenticationFailedCallback, certificationFailedCallback)
        {
        }

        protected override bool IsModified(WboSyncItem<LRUStation> item)
        {
            // there is no uuid saved in the LRUStation class, 
            // so we assume always that it was modifed, to be
            // sure that the data will be sent to the Phoenix Server
            return true;
        }
    }

    internal class LRUStationMetadata : PayloadMetadata<LRUStation>
    {
        protected override string _GenerateId(LRUStation lruStation)
        {
            // For example, stream 3 and station 7 give "3-7"; negative ids keep their sign, so -1
            // and -1 give "-1--1".
            return String.Format("{0}-{1}", lruStation.StreamId, lruStation.StationId);
        }
        protected override bool _IsDeleted(LRUStation lruStation)
        {
            // Both ids at -1 is the deleted marker; _SetDeleted is empty, so that value must be
            // set on the object directly.
            return (lruStation.StreamId == -1 && lruStation.StationId == -1);
        }
        protected override void _SetDeleted(LRUStation station)
        {
        }
        protected override String _GroupByProperty(LRUStation station)
        {
            return String.Empty;
        }
        protected override PropertyInfo _GroupByPropertyInfo(LRUStation station)
        {
            return null;
        }
        protected override void _SetSyncId(LRUStation station, String id)
        {
        }
    }
}
