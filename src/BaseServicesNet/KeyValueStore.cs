using System.Collections.Generic;

namespace BaseServicesNet
{
    /// <summary>
    /// Process-wide store of named string values (UserDataEvents puts the usage-statistics
    /// session id here).
    /// </summary>
    public class KeyValueStore
    {
        private static readonly KeyValueStore instance = new KeyValueStore();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static KeyValueStore Instance
        {
            get { return instance; }
        }

        public void SetValue(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }
    }
}
