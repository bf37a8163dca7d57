/*
 * Wraps the per-key UnBold settings kept in the shared Config under the USER.ActionIDs.UnBold
 * group, and tells which config keys belong to it. The static Instance runs in online mode: there,
 * getters and setters go straight to Config and register a key with default false on first use. An
 * instance built with onlineMode false reads false and ignores writes. IsKeyMine matches only
 * sections added by RegisterConfigValues.
 */
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    public class ActionIDsConfig
    {

        #region implementation of Singleton pattern
        static ActionIDsConfig()
        {
            // Created once, on first use of the type, in online mode, so LoadFromConfig is skipped
            // for it.
            Instance = new ActionIDsConfig(onlineMode: true);
        }

        static public ActionIDsConfig Instance { get; private set; }
        #endregion

        IConfig config;
        bool onlineMode;

        #region initialization
        /// <summary>
        /// Uppercased section names from AddMyKey; the HashSet drops duplicates if
        /// RegisterConfigValues runs again. Until it runs, IsKeyMine returns false for every key.
        /// </summary>
        System.Collections.Generic.HashSet<string> mySections = new System.Collections.Generic.HashSet<string>();

        public ActionIDsConfig(bool onlineMode = false)
        {
            this.config = Config.Instance;
            this.onlineMode = onlineMode;
            if (!onlineMode)
            { // Loads from Config
                LoadFromConfig();
            }
        }

        public void RegisterConfigValues()
        {
            AddMyKey("USER.ActionIDs.UnBold");
        }

        #region accessors and mutators
        /// <summary>
        /// Builds the key from the group name and keyTerminator. An unregistered key is first
        /// registered with false, so an unseen terminator reads as false and exists afterwards.
        /// </summary>
        public bool GetUnBold(string keyTerminator)
        {
            if (onlineMode)
            {
                string key = config.BuildKey("USER.ActionIDs.UnBold", keyTerminator);
                if (!config.HasRegisteredKey(key))
                {
                    Config.Instance.Register(key, false);
                }
                return config.Is(key);
            }
            else
                return false;
        }
        /// <summary>
        /// Registers the key lazily, as GetUnBold does, before writing; in offline mode it does
        /// nothing.
        /// </summary>
        public void SetUnBold(string keyTerminator, bool newValue)
        {
            if (onlineMode)
            {
                string key = config.BuildKey("USER.ActionIDs.UnBold", keyTerminator);
                if (!config.HasRegisteredKey(key))
                {
                    Config.Instance.Register(key, false);
                }
                config.Set(key, newValue);
            }
        }
        #endregion

        private void LoadFromConfig()
        {
        }


        public void SaveToConfig()
        {

        }

        /// <summary>
        /// Sets every key in the UnBold group back to false in one call, in online mode only.
        /// </summary>
        public void ResetToDefaults()
        {
            if (onlineMode)
            {
                config.SetByGroup("USER.ActionIDs.UnBold", false);
            }
        }

        #endregion

        /// <summary>
        /// Only a key that SplitKey accepts adds its section; other keys are skipped without error.
        /// </summary>
        private void AddMyKey(string key)
        {
            string section, terminator;
            if (ConfigChangeEventArgs.SplitKey(key, out section, out terminator))
                mySections.Add(section.ToUpper());
        }
        /// <summary>
        /// Case-insensitive prefix match: the key is uppercased and compared with each stored
        /// uppercased section. A null or empty key never matches.
        /// </summary>
        public bool IsKeyMine(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;
            string upper = key.ToUpper();
            foreach (string section in mySections)
            {
                if (upper.StartsWith(section))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
