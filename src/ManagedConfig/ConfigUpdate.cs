/*
 * Five update service values kept as typed properties. The private constructor registers
 * empty-text defaults for the ids and 0 for the counter. Each property then reads or writes its
 * key in Config.Instance on every access.
 */
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Installation data of the update service: client ids and the global usage counter. Values live in the settings
    /// store under MACHINE.Update; the defaults are registered when Instance is created.
    /// </summary>
    public class ConfigUpdate
    {
        public static ConfigUpdate Instance { get; } = new ConfigUpdate();

        public const string key_uuid = "MACHINE.Update.uuid";
        /// <summary>
        /// UuidUser is the one key here under USER.Update rather than MACHINE.Update, so it is
        /// stored apart from the uuid value under its own key.
        /// </summary>
        public const string key_UuidUser = "USER.Update.Uuid";
        public const string key_PartnerId = "MACHINE.Update.PartnerId";
        public const string key_AffiliateId = "MACHINE.Update.AffiliateId";
        public const string key_UsageCounter = "MACHINE.Update.UsageCounter";

        private ConfigUpdate()
        {
            Config.Instance.Register(key_uuid, "");
            Config.Instance.Register(key_UuidUser, "");
            Config.Instance.Register(key_PartnerId, "");
            Config.Instance.Register(key_AffiliateId, "");
            Config.Instance.Register(key_UsageCounter, 0);
        }

        public string uuid
        {
            get { return Config.Instance.GetString(key_uuid); }
            set { Config.Instance.Set(key_uuid, value); }
        }

        public string UuidUser
        {
            get { return Config.Instance.GetString(key_UuidUser); }
            set { Config.Instance.Set(key_UuidUser, value); }
        }

        public string PartnerId
        {
            get { return Config.Instance.GetString(key_PartnerId); }
            set { Config.Instance.Set(key_PartnerId, value); }
        }

        public string AffiliateId
        {
            get { return Config.Instance.GetString(key_AffiliateId); }
            set { Config.Instance.Set(key_AffiliateId, value); }
        }

        /// <summary>
        /// Raising the counter takes a read, an add and then a set. Nothing in this class joins
        /// those steps into one.
        /// </summary>
        public int UsageCounter
        {
            get { return Config.Instance.GetInt(key_UsageCounter); }
            set { Config.Instance.Set(key_UsageCounter, value); }
        }
    }
}
