/*
 * Pairs a typed payload with its SyncInfo and converts it to and from a WeaveBasicObject. Because
 * the object's payload is itself a JSON string, the payload's JSON is nested as text inside the
 * object's JSON. Convert copies id, modified and sortindex into a new SyncInfo and deserializes
 * the payload to T; ConvertBack reverses this and needs a non-null SyncInfo.
 */
using System;

using IxroVex.TormeraSync.Engine;

namespace IxroVex.TormeraSync
{
    public class WboSyncItem<TPayload>
    {
        public SyncInfo SyncInfo { get; set; }
        public TPayload Payload { get; set; }
    }

    internal class WboSyncItemConverter<T>
    {
        public static WboSyncItem<T> Convert(WeaveBasicObject wbo)
        {
            WboSyncItem<T> syncItem = new WboSyncItem<T>();
            syncItem.SyncInfo = new SyncInfo(wbo.id, wbo.modified, wbo.sortindex);
            syncItem.Payload = fastJSON.JSON.Instance.ToObject<T>(wbo.payload);
            return syncItem;
        }

        public static WeaveBasicObject ConvertBack(WboSyncItem<T> syncItem, Boolean serializeNullValues)
        {
            WeaveBasicObject wbo = new WeaveBasicObject();
            wbo.id = syncItem.SyncInfo.Id;
            wbo.modified = syncItem.SyncInfo.Modified;
            wbo.sortindex = syncItem.SyncInfo.SortIndex;
            // Null payload properties are written only when serializeNullValues is true; the other
            // settings come from fastJSON's global instance.
            wbo.payload = fastJSON.JSON.Instance.ToJSON(syncItem.Payload, false, fastJSON.JSON.Instance.UseFastGuid, fastJSON.JSON.Instance.UseOptimizedDatasetSchema, serializeNullValues);
            return wbo;
        }
    }
}
