/*
 * Connects the search tab to the engine's search plugins. EngineBackgroundSearcher runs a
 * background search through the handle returned by StartSearch. Every later call passes that
 * handle, and calls made before StartSearch pass -1. EngineSearchPluginsStore copies the engine's
 * installed plugins into the store, adding unknown ones and updating known ones by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;

namespace SearchMusic
{
    /// <summary>
    /// Runs a server controlled search with the engine's search plugins.
    /// </summary>
    public class EngineBackgroundSearcher : IBackgroundSearcher
    {
        private readonly ISearchPluginsManaged plugins;
        /// <summary>
        /// Overwritten by each StartSearch, so the other calls act on the latest search only.
        /// </summary>
        private int searchHandle = -1;

        public EngineBackgroundSearcher(ISearchPluginsManaged plugins)
        {
            this.plugins = plugins;
        }

        public void StartSearch(string searchString, List<string> pluginNames, int maximumSearchDuration, int maximumNumberOfResultPagesToVisit)
        {
            searchHandle = plugins.StartBackgroundSearch(searchString, pluginNames, maximumSearchDuration, maximumNumberOfResultPagesToVisit);
        }

        public void CancelSearchAsync()
        {
            plugins.CancelBackgroundSearch(searchHandle);
        }

        public void CleanUpSearch()
        {
            plugins.ReleaseBackgroundSearch(searchHandle);
        }

        public void FetchResults(List<SearchResultToSend> results, Dictionary<string, List<string>> expectedResolvingInformation)
        {
            plugins.FetchBackgroundSearchResults(searchHandle, results, expectedResolvingInformation);
        }

        public EPluginStatus GetPluginStatus(string pluginId)
        {
            EPluginStatus status;
            // The engine reports the status as a string. A member name in any letter case parses;
            // anything else, null included, counts as FINISHED.
            return Enum.TryParse(plugins.GetBackgroundSearchPluginStatus(searchHandle, pluginId), true, out status) ? status : EPluginStatus.FINISHED;
        }
    }

    /// <summary>
    /// The search plugin store filled from the engine's installed plugins.
    /// </summary>
    public class EngineSearchPluginsStore : SearchPluginsStore
    {
        private readonly ISearchPluginsManaged plugins;

        public EngineSearchPluginsStore(ISearchPluginsManaged plugins)
        {
            this.plugins = plugins;
        }

        protected override bool IsPluginsManagerInitialized()
        {
            return plugins.IsInitialized;
        }

        protected override bool AddOrUpdateSearchPlugins(ICollection<string> allSearchPluginNames)
        {
            bool changed = false;
            // Descriptions with a blank info string are skipped.
            foreach (SearchPluginDescription description in plugins.GetSearchPlugins().Where(d => !string.IsNullOrWhiteSpace(d.InfoString)))
            {
                SearchPluginInfo plugin = new SearchPluginInfo();
                // A temporary info is filled from the info string only to learn the plugin name to
                // look up.
                plugin.UpdatePluginInfoString(description.InfoString);
                SearchPluginInfo known = FindSearchPlugin(plugin.Name);
                if (known == null)
                {
                    AddNewSearchPlugin(plugin);
                    changed = true;
                }
                else
                {
                    // A known plugin is updated in place and kept as plugin, so the flags below
                    // land on the stored object and the temporary one is dropped.
                    changed |= UpdateSearchPlugin(known, description.InfoString);
                    plugin = known;
                }
                // The engine's flags are copied onto the plugin every time and do not count as a
                // change.
                plugin.IsAudio = description.IsAudio;
                plugin.IsSelectedForSearch = description.IsSelectedForSearch;
                plugin.IsShowingResults = description.IsShowingResults;
                plugin.HasLocalPlayerFunctionality = description.HasLocalPlayerFunctionality;
                plugin.LocalPlayerFunctionalityState = description.IsLocalPlayerFunctionalityActive ? EnumPluginState.ACTIVE : EnumPluginState.INACTIVE;
                plugin.isFakePlugin = description.IsFake;
                // Every name seen, known or new, is added to the caller's collection.
                allSearchPluginNames.Add(plugin.Name);
            }
            return changed;
        }
    }
}
