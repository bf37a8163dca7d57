/*
 * Groups the actions that target one tab into active and passive lists and derives that tab's LED
 * from them. Actions are created and removed under a lock on this instance, and each action calls
 * onActionStatusChanged when its running flag changes. The result goes to the tab's TabIconState,
 * whose setter forwards any change to the global activity handler.
 */
using System.Collections.Generic;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// collects actions that target one and the same tab
    /// </summary>
    public class SynchronisedActionsList
    {
        #region collections

        /// <summary>
        /// The shared per-tab state held by AllActionsActivityStatesHandler, not a private copy.
        /// </summary>
        private TabIconState tabIconState;
        private List<TormeraAction> activeActionsList;
        private List<TormeraAction> passiveActionsList;
        #endregion

        #region constructor

        public SynchronisedActionsList (TabIconState tabIconState)
        {
            this.tabIconState = tabIconState;
            activeActionsList = new List<TormeraAction>();
            passiveActionsList = new List<TormeraAction>();
        }
        #endregion

        #region ITormeraAction

        /// <summary>
        /// create action object
        /// </summary>
        /// <returns>registered action object</returns>
        public TormeraAction addNewAction(bool isActive)
        {
            // Each action keeps a back-reference to this list so that it can report status changes
            // and remove itself.
            TormeraAction ret = new TormeraAction(this);

            lock (this)
            {
                if (isActive)
                    activeActionsList.Add(ret);
                else
                    passiveActionsList.Add(ret);

                return ret;
            }
        }

        public void RemoveAction(TormeraAction action)
        {
            lock (this)
            {
                // The action sits in only one list, but removing from both avoids tracking which
                // one.
                activeActionsList.Remove(action);
                passiveActionsList.Remove(action);
            }
        }
        #endregion

        #region ITormeraActionsList

        /// <summary>
        /// calculate LED state according to all elements in actionsList (multi thread)
        /// and set it on the tab icon state
        /// </summary>
        public void onActionStatusChanged()
        {
            // Priority: any running active action gives Green, otherwise any running passive
            // action gives Yellow, otherwise None. Example: a stopped active and a running passive
            // give Yellow.
            ELedState ret = ELedState.None;
            lock (this)
            {
                foreach (var a in activeActionsList)
                    if (a.isRunning())
                    {
                        ret = ELedState.GreenState;
                        break;
                    }
                if (ret == ELedState.None)
                {
                    foreach (var a in passiveActionsList)
                        if (a.isRunning())
                        {
                            ret = ELedState.YellowState;
                            break;
                        }

                }
            }

            // Assigned after the lock is released; the setter ignores an unchanged value.
            tabIconState.LedState = ret;
        }

        #endregion
    }
}
