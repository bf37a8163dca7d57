using System;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Which tabs the user has hidden: one flag per tab under USER.VisibleTabs, keyed by the
    /// tab's name. A tab without a stored flag is shown.
    /// </summary>
    public class VisibleTabsConfig
    {
        public const string Section = "USER.VisibleTabs";

        public static VisibleTabsConfig Instance { get; } = new VisibleTabsConfig();

        public bool GetTabHidden(string tabName)
        {
            return Config.Instance.Is(Config.Instance.BuildKey(Section, tabName));
        }

        /// <summary>
        /// True for the keys of this section (case-insensitive), so a change notification can be
        /// told apart from the other settings.
        /// </summary>
        public bool IsKeyMine(string key)
        {
            return !string.IsNullOrEmpty(key) && key.StartsWith(Section + ".", StringComparison.OrdinalIgnoreCase);
        }
    }
}
