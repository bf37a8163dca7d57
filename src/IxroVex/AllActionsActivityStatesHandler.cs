/*
 * Tracks which main tabs have running or pending actions and turns that into two bindable flags
 * for the whole process. The private constructor creates one TabIconState per TormeraTabs value,
 * and each state reports its LED changes back through onTabActivityStatusChanged. That method
 * updates two tab sets under a lock and recomputes IsAnyActionRunning and IsStopAllEnabled. When
 * IsStopAllEnabled flips, it logs, notifies, calls PowerManagement and then runs every registered
 * stop-all callback through the UI dispatcher, the same dispatcher that queues registration and
 * removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
    /// <summary>
    /// central mechanism for registering actions(from managed and unmanaged code) and getting states of main tab buttons
    /// </summary>
    public class AllActionsActivityStatesHandler : BindableObject
    {
        #region properties

        /// <summary>
        /// Assigned once by the static constructor; with the constructor private, this is the only
        /// instance.
        /// </summary>
        public static AllActionsActivityStatesHandler Instance { get; private set; }

        #endregion

        #region constructor

        static AllActionsActivityStatesHandler()
        {
            Instance = new AllActionsActivityStatesHandler();       
        }

        #endregion
        /// <summary>
        /// Tabs whose LED is green or yellow; a non-empty set enables Stop All.
        /// </summary>
        private HashSet<TormeraTabs> tabsWithAnyActions = new HashSet<TormeraTabs>();
        /// <summary>
        /// Tabs whose LED is green only; a non-empty set makes IsAnyActionRunning true.
        /// </summary>
        private HashSet<TormeraTabs> tabsWithRunningActions = new HashSet<TormeraTabs>();

        /// <summary>
        /// Filled with one entry per enum value in the constructor, so lookups for any defined tab
        /// succeed.
        /// </summary>
        private Dictionary<TormeraTabs, TabIconState> allTabIconStates = new Dictionary<TormeraTabs, TabIconState>();

        private List<Action> stopAllStateActions = new List<Action>();

        private bool isStopAllEnabled = false;
        private bool isAnyActionRunning = false;

        public bool ppqHasWishFulfillingItems = false;

        #region constructor

        private AllActionsActivityStatesHandler()
        {
            var tabTypes = (TormeraTabs[]) Enum.GetValues(typeof (TormeraTabs));
            foreach (var type in tabTypes)
                allTabIconStates.Add(type, new TabIconState(type));
        }

        #endregion

        public TabIconState getTabIconStates(TormeraTabs tabType)
        {
            // Throws KeyNotFoundException for a value outside the TormeraTabs enum.
            return allTabIconStates[tabType];
        }

        /// <summary>
        /// The add is queued, not done at once, so a Stop All toggle that runs before the queued
        /// item will not call this action.
        /// </summary>
        public void registerStopAllStateAction(Action action)
        {
            UIDispatcher.BeginInvoke(() =>
            {
                stopAllStateActions.Add(action);
            });

        }
        public void unRegisterStopAllStateAction(Action action)
        {
            UIDispatcher.BeginInvoke(() =>
            {
                stopAllStateActions.Remove(action);
            });
        }


        #region IsStopAllEnabled

        public bool IsStopAllEnabled
        {
            get { return isStopAllEnabled; }
            set
            {
                // Setting the same value again does nothing: no log, no notification and no
                // callbacks.
                if (isStopAllEnabled != value)
                {
                    isStopAllEnabled = value;
                    Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, String.Format("AllActionsActivityStatesHandler : {0} StopAll button", (value ? "enable" : "disable")));

                    Notify("IsStopAllEnabled");

                    PowerManagement.Instance.preventSleep(isStopAllEnabled, "AllActionsActivityStatesHandler");

                    // this has to run on the UI thread, otherwise there is a race condition
                    UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The callbacks take no arguments and run later, so each must read
                        // IsStopAllEnabled itself and may see a newer value than the one that
                        // triggered it.
                        foreach (var action in stopAllStateActions)
                        {
                            action();
                        }
                    }));
                }
            }
        }

        #endregion

        #region IsAnyActionRunning
        public bool IsAnyActionRunning
        {
            get { return isAnyActionRunning; }
            private set
            {
                if (isAnyActionRunning != value)
                {
                    isAnyActionRunning = value;
                    Notify("IsAnyActionRunning");
                }
            }
        }
        #endregion

        /// <summary>
        /// Example: tab A goes Green, so it joins both sets and both flags become true; then Yellow
        /// removes it from the running set only, so IsAnyActionRunning turns false while Stop All
        /// stays enabled; None clears it from both. Any other ELedState value leaves the sets
        /// unchanged, but the flags are still recomputed.
        /// </summary>
        public void onTabActivityStatusChanged(TormeraTabs tabType, ELedState newState)
        {
            lock (this)
            {
                switch (newState)
                {
                    case ELedState.GreenState:
                        tabsWithRunningActions.Add(tabType);
                        tabsWithAnyActions.Add(tabType);
                        break;
                    case ELedState.YellowState:
                        tabsWithRunningActions.Remove(tabType);
                        tabsWithAnyActions.Add(tabType);
                        break;

                    case ELedState.None:
                        tabsWithRunningActions.Remove(tabType);
                        tabsWithAnyActions.Remove(tabType);
                        break;

                }

                // Both setters run while the lock is held, so their logging, notification and
                // power call happen inside it.
                this.IsAnyActionRunning = tabsWithRunningActions.Count > 0;
                this.IsStopAllEnabled = tabsWithAnyActions.Count > 0;
            }
        }
    }
}
