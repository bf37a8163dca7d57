/*
 * Keeps the program's settings as text under case-insensitive keys; a lookup takes the stored
 * value first, then the registered default, then "". Typed getters and setters convert through the
 * invariant culture, so ints and bools are stored as text such as "42" and "true". Every change
 * goes through SetValues, which skips unchanged values, rewrites the XML file under the lock and
 * raises Changed once, outside the lock. Load reads the file once, from the constructor. Defaults
 * stay in memory; only set values are saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BelsaTra.Utils;

namespace BelsaTra.BaseServicesNet
{
    /// <summary>
    /// The settings store of the program. Keeps values by key, falls back to the default given at
    /// registration, writes every change to settings.xml in the user's application-data folder and
    /// raises Changed with the changed keys.
    /// </summary>
    public class Config : IConfig
    {
        /// <summary>
        /// Created when the type is initialized, so the first use of Config reads settings.xml from
        /// the user data folder.
        /// </summary>
        public static Config Instance { get; } = new Config(Path.Combine(GenUtils.GetUserDataDir(), "settings.xml"));

        /// <summary>
        /// Raised after a value was changed, with ConfigChangeEventArgs as the arguments. It is
        /// raised on the thread that made the change.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Guards both dictionaries and the file write; Changed handlers run after it is released.
        /// </summary>
        private readonly object sync = new object();
        private readonly string filePath;
        /// <summary>
        /// Both dictionaries ignore case, so "A.b" and "a.B" are the same setting.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> defaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Config(string filePath)
        {
            this.filePath = filePath;
            Load();
        }

        #region registration
        public void Register(string key, string defaultValue)
        {
            lock (sync)
            {
                // A null default is stored as ""; with Set and Load doing the same, GetString
                // never returns null.
                defaults[key] = defaultValue ?? "";
            }
        }

        public void Register(string key, int defaultValue)
        {
            Register(key, defaultValue.ToString(CultureInfo.InvariantCulture));
        }

        public void Register(string key, bool defaultValue)
        {
            Register(key, defaultValue ? "true" : "false");
        }

        public bool HasRegisteredKey(string key)
        {
            lock (sync)
            {
                return defaults.ContainsKey(key);
            }
        }
        #endregion

        #region getters
        public string GetString(string key)
        {
            lock (sync)
            {
                string value;
                if (values.TryGetValue(key, out value) || defaults.TryGetValue(key, out value))
                {
                    return value;
                }
                return "";
            }
        }

        public int GetInt(string key)
        {
            int value;
            // TryParse leaves 0 on failure, so a missing key or text such as "abc" reads as 0,
            // while "42" reads as 42.
            int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            return value;
        }

        public bool Is(string key)
        {
            string value = GetString(key);
            // Only "1" or "true" in any case count as true; "yes", "0" or a missing key give
            // false.
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region setters
        public void Set(string key, string value)
        {
            SetValues(new Dictionary<string, string> { { key, value ?? "" } });
        }

        public void Set(string key, int value)
        {
            Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Set(string key, bool value)
        {
            Set(key, value ? "true" : "false");
        }

        public string BuildKey(string group, string terminator)
        {
            return group + "." + terminator;
        }

        public void SetByGroup(string group, bool value)
        {
            // The dot keeps group "Audio" from matching a key such as "AudioExtra.x".
            string prefix = group + ".";
            string text = value ? "true" : "false";
            Dictionary<string, string> changes;
            lock (sync)
            {
                // Distinct merges keys found in both dictionaries, so a registered key that was
                // also set appears once.
                changes = values.Keys.Concat(defaults.Keys)
                    .Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(k => k, k => text);
            }
            SetValues(changes);
        }

        /// <summary>
        /// Stores the values that differ from the current ones, saves the file and raises Changed
        /// once for all of them.
        /// </summary>
        private void SetValues(Dictionary<string, string> newValues)
        {
            var changed = new Dictionary<string, string>();
            lock (sync)
            {
                foreach (var pair in newValues)
                {
                    string old;
                    // A key with no stored value always counts as changed, even when the new text
                    // equals its default, so it gets stored and Changed is raised.
                    if (values.TryGetValue(pair.Key, out old) && old == pair.Value)
                    {
                        continue;
                    }
                    values[pair.Key] = pair.Value;
                    changed[pair.Key] = pair.Value;
                }
                if (changed.Count > 0)
                {
                    // Inside the lock, so two threads never write the file at once; nothing is
                    // written when no value changed.
                    Save();
                }
            }

            if (changed.Count > 0)
            {
                // Subscribers receive only the keys whose text actually changed.
                Changed?.Invoke(this, new ConfigChangeEventArgs(changed));
            }
        }
        #endregion

        #region persistence
        private void Load()
        {
            // No file yet: every key reads its registered default.
            if (!File.Exists(filePath))
            {
                return;
            }

            try
            {
                // Only Value children with a non-empty key attribute are read; for a repeated key
                // the last one wins.
                foreach (XElement element in XDocument.Load(filePath).Root.Elements("Value"))
                {
                    string key = (string)element.Attribute("key");
                    if (!string.IsNullOrEmpty(key))
                    {
                        values[key] = element.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                // A broken file is only logged; values read before the error stay.
                Logger.Instance().WriteLog(LogLevels.Error, "Config: cannot read " + filePath + ": " + ex.Message);
            }
        }

        private void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                var root = new XElement("Settings",
                    values.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                          .Select(p => new XElement("Value", new XAttribute("key", p.Key), p.Value)));
                new XDocument(root).Save(filePath);
            }
            catch (Exception ex)
            {
                // A failed write is only logged; the value stays changed in memory and Changed is
                // still raised.
                Logger.Instance().WriteLog(LogLevels.Error, "Config: cannot write " + filePath + ": " + ex.Message);
            }
        }
        #endregion
    }
}
