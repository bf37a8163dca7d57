/*
 * Holds the sync bookkeeping of one item: its server id, modified time and sort index, with the id
 * fixed when it is built.
 */
using System;

namespace IxroVex.TormeraSync
{
    public class SyncInfo
    {
        public String Id { get; private set; }
        public double Modified { get; set; }
        public Int32 SortIndex { get; set; }

        public SyncInfo(String id, double modified, Int32 sortIndex)
        {
            this.Id = id;
            this.Modified = modified;
            this.SortIndex = sortIndex;
        }
    }
}
