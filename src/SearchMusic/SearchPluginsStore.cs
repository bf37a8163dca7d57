/*
 * Keeps search plugin info in two dictionaries, one keyed by bare name and one by name plus
 * version, and derives from them the plugin lists that are sent to the session and used as search
 * filters. Subclasses decide when the plugin manager is ready and how plugins are added or
 * updated. The constructor starts a 1 ms dispatcher timer that polls until the manager is ready,
 * then fills the collections, notifies the plugin view model and fires the stored initialized
 * callback once. Callbacks registered through setPluginActions are queued on UIDispatcher, and
 * resetPluginActions clears them. Session changes and plugin state changes push PluginsToSearch
 * through SessionAPI.setTrackSearchCapabilities.
 */
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SearchMusic
{
    public abstract class SearchPluginsStore
    {
        /// <summary>
        /// The constructor sets this to NotifyAboutPluginChangedState, which lets outside code
        /// trigger that full rebuild without calling the private method.
        /// </summary>
        public Action NotifyAboutPluginChangedStateAction { get; private set; } = null;
        /// <summary>
        /// Guards NotifyPluginsViewModel so the ready callback is queued once until
        /// resetPluginActions clears this flag.
        /// </summary>
        private bool isPluginsViewModelNotified = false;

        protected SearchPluginsStore()
        {
            IxroVex.TormeraSessions.TormeraSession.Instance.TormeraSessionChanged += OnTormeraSessionChanged;

            pluginsInitializationTimer = new System.Windows.Threading.DispatcherTimer();
            // A 1 ms interval runs the readiness check on nearly every dispatcher pass, and the
            // tick handler stops the timer once the manager is ready.
            pluginsInitializationTimer.Interval = TimeSpan.FromMilliseconds(1);
            pluginsInitializationTimer.Tick += onPluginsInitializationTimer;
            pluginsInitializationTimer.Start();

            this.NotifyAboutPluginChangedStateAction = NotifyAboutPluginChangedState;
        }

        #region Initialization and Setup
        /// <summary>
        /// The first ready callback wins until a reset, while onChanged is always replaced. If the
        /// manager is already ready, onChanged and onInitialized are queued at once and
        /// onInitialized is never stored. Otherwise onInitialized waits for the timer tick.
        /// </summary>
        public void setPluginActions(Action onInitialized, Action onReady, Action onChanged)
        {
            if (onReadyForPluginsViewModel == null)
            {
                onReadyForPluginsViewModel = onReady;
            }

            this.onSearchPluginsChanged = onChanged;

            if (IsPluginsManagerInitialized())
            {
                NotifyPluginsViewModel();
                UIDispatcher.BeginInvoke(onChanged);
                UIDispatcher.BeginInvoke(onInitialized);
            }
            else
            {
                this.onSearchPluginsInitialized = onInitialized;
            }
        }

        /// <summary>
        /// Registers only the view-model ready callback and queues it at once if the manager is
        /// already ready. The changed and initialized callbacks are left as they are.
        /// </summary>
        public void setPluginActions(Action onReady)
        {
            if (onReadyForPluginsViewModel == null)
            {
                onReadyForPluginsViewModel = onReady;
            }

            if (IsPluginsManagerInitialized())
            {
                NotifyPluginsViewModel();
            }
        }

        private void NotifyPluginsViewModel()
        {
            // The view model is notified at most once per registration;
            // resetPluginActions clears isPluginsViewModelNotified.
            if (!this.isPluginsViewModelNotified && onReadyForPluginsViewModel != null)
            {
                // The flag is set before the asynchronous BeginInvoke, so a second call made
                // before the queued callback runs cannot queue it twice.
                isPluginsViewModelNotified = true;
                UIDispatcher.BeginInvoke(onReadyForPluginsViewModel);
            }
        }

        /// <summary>
        /// Clears only callbacks and the notified flag, and leaves the plugin dictionaries and the
        /// timer as they are.
        /// </summary>
        public void resetPluginActions()
        {
            this.onSearchPluginsInitialized = null;
            this.onSearchPluginsChanged = null;
            this.onReadyForPluginsViewModel = null;
            this.isPluginsViewModelNotified = false;
        }
        #endregion // Initialization and Setup

        #region Plugins Collection Types
        /// <summary>
        /// Dictionary.Values is a live view of the name-and-version map, so later adds and removals
        /// show through it.
        /// </summary>
        public ICollection<SearchPluginInfo> AllSearchPlugins { get { return this.pluginsByNameVersion.Values; } }

        /// <summary>
        /// A plugin passes when it is not fake, is selected for search, is showing results, and is
        /// allowed by the audio rule (audio allowed, or the plugin is not audio). A plugin with
        /// local player functionality also needs its local state to be ACTIVE. The query is lazy
        /// and is evaluated by the caller.
        /// </summary>
        public IEnumerable<string> GetPluginToFilter(bool allowAudioPlugins)
        {
            return this.pluginsByNameVersion.Values
                .Where(p =>
                    ((!p.HasLocalPlayerFunctionality && !p.isFakePlugin && p.IsSelectedForSearch && p.IsShowingResults) && (allowAudioPlugins || !p.IsAudio)) ||
                    (p.HasLocalPlayerFunctionality && p.LocalPlayerFunctionalityState == EnumPluginState.ACTIVE && !p.isFakePlugin && p.IsSelectedForSearch && p.IsShowingResults && (allowAudioPlugins || !p.IsAudio)))
                .Select(p => p.NameAndVersion);
        }

        /// <summary>
        /// Uses the same rule as GetPluginToFilter but ignores IsShowingResults and the audio flag,
        /// and builds a new list on each call. For example, a selected plugin whose local player is
        /// not ACTIVE is left out.
        /// </summary>
        public ICollection<string> PluginsToSearch
        {
            get
            {
                return this.pluginsByNameVersion.Values
                    .Where(p => ((!p.isFakePlugin && p.IsSelectedForSearch && !p.HasLocalPlayerFunctionality) ||
                                   (!p.isFakePlugin && p.IsSelectedForSearch && p.HasLocalPlayerFunctionality && p.LocalPlayerFunctionalityState == EnumPluginState.ACTIVE)))
                    .Select(p => p.NameAndVersion)
                    .ToList();
            }
        }
        #endregion // Plugins Collection Types

        // Collection of all search plugins (without caring about the version of the plugin) The KEY is the String Name of the plugin only
        // Collection of all search plugins The KEY is the String Name of the plugin and version.
        private readonly IDictionary<string, SearchPluginInfo> pluginsByNameOnly = new Dictionary<string, SearchPluginInfo>();
        /// <summary>
        /// Each plugin added through AddNewSearchPlugin is stored in both maps, under Name and
        /// under NameAndVersion.
        /// </summary>
        private readonly IDictionary<string, SearchPluginInfo> pluginsByNameVersion = new Dictionary<string, SearchPluginInfo>();

        private System.Windows.Threading.DispatcherTimer pluginsInitializationTimer;
        /// <summary>
        /// Holds the list last sent by NotifyAboutPluginChangedState, so an unchanged plugin set is
        /// not sent again.
        /// </summary>
        private List<string> pluginsWereSent = new List<string>();


        private Action onSearchPluginsInitialized = null;
        private Action onSearchPluginsChanged = null;
        private Action onReadyForPluginsViewModel = null;

        protected abstract bool IsPluginsManagerInitialized();

        /// <summary>
        /// Unsubscribes from session changes, stops and drops the timer, and empties both maps.
        /// Registered callbacks stay until resetPluginActions is called.
        /// </summary>
        public void CleanUpPluginsStore()
        {
            IxroVex.TormeraSessions.TormeraSession.Instance.TormeraSessionChanged -= OnTormeraSessionChanged;

            if (this.pluginsInitializationTimer != null)
            {
                this.pluginsInitializationTimer.Stop();
                this.pluginsInitializationTimer = null;
            }

            pluginsByNameOnly.Clear();
            pluginsByNameVersion.Clear();
        }

        /// <summary>
        /// The accountChanged argument is ignored. Capabilities are sent only once the manager is
        /// ready.
        /// </summary>
        private void OnTormeraSessionChanged(bool accountChanged)
        {
            if (IsPluginsManagerInitialized())
            {
                SessionAPI.setTrackSearchCapabilities(true, this.PluginsToSearch.ToList());
            }
        }

        /// <summary>
        /// Tries the exact name-and-version key first and then the bare name. Null or empty input
        /// returns null.
        /// </summary>
        public SearchPluginInfo FindSearchPlugin(string pluginName)
        {
            if (string.IsNullOrEmpty(pluginName)) return null;

            SearchPluginInfo pluginInfo;
            if (pluginsByNameVersion.TryGetValue(pluginName, out pluginInfo)) return pluginInfo;
            if (pluginsByNameOnly.TryGetValue(pluginName, out pluginInfo)) return pluginInfo;
            return null;
        }

        /// <summary>
        /// Implementations must put every current plugin name into the passed set, because
        /// checkForDeletedSearchPlugins removes any stored name that is missing from it. The return
        /// value reports whether anything was added or changed.
        /// </summary>
        protected abstract bool AddOrUpdateSearchPlugins(ICollection<string> allSearchPluginNames);

        /// <summary>
        /// Assigning by index overwrites an existing entry with the same keys, and null input is
        /// ignored.
        /// </summary>
        protected void AddNewSearchPlugin(SearchPluginInfo newPluginData)
        {
            if (newPluginData != null)
            {
                this.pluginsByNameOnly[newPluginData.Name] = newPluginData;
                this.pluginsByNameVersion[newPluginData.NameAndVersion] = newPluginData;
            }
        }

        /// <summary>
        /// The old versioned name is captured first because UpdatePluginInfoString can change
        /// NameAndVersion. The stale key is then removed and the plugin is re-added under its new
        /// key. Returns true only when that update reports a change.
        /// </summary>
        protected bool UpdateSearchPlugin(SearchPluginInfo pluginData, string pluginInfoString)
        {
            if (pluginData != null && !string.IsNullOrEmpty(pluginInfoString))
            {
                string oldVersionedPluginName = pluginData.NameAndVersion;
                if (pluginData.UpdatePluginInfoString(pluginInfoString))
                {
                    this.pluginsByNameOnly[pluginData.Name] = pluginData;

                    this.pluginsByNameVersion.Remove(oldVersionedPluginName);
                    this.pluginsByNameVersion[pluginData.NameAndVersion] = pluginData;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets called after creation of Search Tab/View and after Main Window was closed and opened again, because the plugins are still loading
        /// </summary>
        private void onPluginsInitializationTimer(object sender, EventArgs e)
        {
            if (IsPluginsManagerInitialized())
            {
                using (new ScopedTraceNET("SearchPluginsStore.onPluginsInitializationTimer"))
                {
                    Logger.Instance().WriteLog(LogLevels.INFO, "(SearchPluginsStore) - Plugins Manager has been initialized");
                    // The timer is stopped first so that later ticks do not repeat the setup.
                    pluginsInitializationTimer.Stop();

                    // Initialize collections
                    updateSearchPluginsCollection();
                    NotifyPluginsViewModel();

                    // Notify Tabs that SearchPluginsStore has been initialized
                    if (onSearchPluginsInitialized != null)
                    {
                        UIDispatcher.BeginInvoke(onSearchPluginsInitialized);
                        // Cleared after queuing so the initialized callback fires once per
                        // registration.
                        onSearchPluginsInitialized = null;
                    }
                }
            }
        }

        /// <summary>
        /// Iterates over a copy of the keys, because removing entries while enumerating the live
        /// key collection would throw. Names are compared as bare names, not versioned ones.
        /// </summary>
        private bool checkForDeletedSearchPlugins(ICollection<string> allSearchPluginNames)
        {
            bool anyPluginRemoved = false;
            // Remove search plugins NO LONGER available (deinstalled)
            foreach (string pluginName in this.pluginsByNameOnly.Keys.ToList())
            {
                if (!allSearchPluginNames.Contains(pluginName))
                {
                    SearchPluginInfo pluginInfo = this.pluginsByNameOnly[pluginName];
                    this.pluginsByNameOnly.Remove(pluginName);
                    this.pluginsByNameVersion.Remove(pluginInfo.NameAndVersion);
                    anyPluginRemoved = true;
                }
            }
            return anyPluginRemoved;
        }

        private void NotifyAboutPluginChangedState()
        {
            Logger.Instance().WriteLog(LogLevels.INFO, "(SearchPluginsStore) - Some of the plugins with local functionality changed it's state");

            // update the local collections of plugins
            this.pluginsByNameOnly.Clear();
            this.pluginsByNameVersion.Clear();
            // Both maps are emptied before this so the subclass rebuilds them from scratch with
            // current plugin states.
            HashSet<string> allSearchPluginNames = new HashSet<string>();
            AddOrUpdateSearchPlugins(allSearchPluginNames);
            checkForDeletedSearchPlugins(allSearchPluginNames);

            var currentPluginsToSearch = this.PluginsToSearch.ToList();
            // Resends only when the set differs from the last sent one. For example, if [A, B] was
            // sent and now only [A] qualifies, the counts differ and the list is sent again.
            if (!currentPluginsToSearch.All(p => this.pluginsWereSent.Contains(p)) || currentPluginsToSearch.Count != this.pluginsWereSent.Count)
            {
                SessionAPI.setTrackSearchCapabilities(true, this.PluginsToSearch.ToList());
                this.pluginsWereSent = new List<string>(currentPluginsToSearch);
            }
        }

        /// <summary>
        /// Creates a list of Name+Versions pairs to be set as track search plugins
        /// </summary>
        public bool updateSearchPluginsCollection()
        {
            // Sends capabilities whenever plugins were added, changed or removed. Returns true
            // only if a changed callback is also registered, so a change made with no callback
            // still returns false.
            using (new ScopedTraceNET("SearchPluginsStore.updateSearchPluginsCollection"))
            {
                HashSet<string> allSearchPluginNames = new HashSet<string>();
                bool anySearchPluginsChanged = AddOrUpdateSearchPlugins(allSearchPluginNames);
                bool searchPluginsDeleted = checkForDeletedSearchPlugins(allSearchPluginNames);

                if (anySearchPluginsChanged || searchPluginsDeleted)
                {
                    Logger.Instance().WriteLog(LogLevels.INFO, "(SearchPluginsStore) - Search Plugins have been added or removed");
                    SessionAPI.setTrackSearchCapabilities(true, this.PluginsToSearch.ToList());

                    // Notify tabs that Search Plugins collection changed
                    if (this.onSearchPluginsChanged != null)
                    {
                        this.NotifyPluginsViewModel();
                        UIDispatcher.BeginInvoke(this.onSearchPluginsChanged);
                        return true;
                    }
                }

                return false;
            }
        }
    }

    /// <summary>
    /// Reports the manager as ready at once and never adds plugins, so the first timer tick
    /// completes setup with empty collections.
    /// </summary>
    public class DummySearchPluginsStore : SearchPluginsStore
    {
        protected override bool AddOrUpdateSearchPlugins(ICollection<string> allSearchPluginNames)
        {
            return false;
        }

        protected override bool IsPluginsManagerInitialized()
        {
            return true;
        }
    }
}
