using System.Reflection;

namespace ManagedInterfaces
{
    /// <summary>
    /// Tells a sync collection how to handle its payload type: its id, its deleted flag and the
    /// property its items are grouped by. Each payload type supplies the protected members.
    /// </summary>
    public abstract class PayloadMetadata<T>
    {
        public string GenerateId(T payload)
        {
            return _GenerateId(payload);
        }

        public bool IsDeleted(T payload)
        {
            return _IsDeleted(payload);
        }

        public void SetDeleted(T payload)
        {
            _SetDeleted(payload);
        }

        public string GroupByProperty(T payload)
        {
            return _GroupByProperty(payload);
        }

        public PropertyInfo GroupByPropertyInfo(T payload)
        {
            return _GroupByPropertyInfo(payload);
        }

        public void SetSyncId(T payload, string id)
        {
            _SetSyncId(payload, id);
        }

        protected abstract string _GenerateId(T payload);
        protected abstract bool _IsDeleted(T payload);
        protected abstract void _SetDeleted(T payload);
        protected abstract string _GroupByProperty(T payload);
        protected abstract PropertyInfo _GroupByPropertyInfo(T payload);
        protected abstract void _SetSyncId(T payload, string id);
    }
}
