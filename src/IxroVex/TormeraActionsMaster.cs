using System.Collections.Generic;
using System.Threading;
using ManagedInterfaces;

namespace IxroVex 
{
    /// <summary>
    /// implementation of ITormeraActionsMaster
    /// </summary>
    public class TormeraActionsMaster
    {
        /// <summary>
        /// register an active action in one of enum TormeraActionList elements
        /// Active actions switch the Tab led to green state, while the LAST one switches it off
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="loggableName"></param>
        /// <returns>ITormeraAction instance</returns>
        public ITormeraAction registerActiveAction(TormeraTabs actionType, string loggableName)
        {
            // Every call creates a new action object. Active actions outrank passive ones: any
            // running active action makes the tab green.
            return getActionsList(actionType).addNewAction(true);
        }

        /// <summary>
        /// register a passive action for the given tab;
        /// running passive actions switch the Tab led to yellow state when no active action runs
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="loggableName"></param>
        /// <returns></returns>
        public ITormeraAction registerPassiveAction(TormeraTabs actionType, string loggableName)
        {
            return getActionsList(actionType).addNewAction(false);
        }

        /// <summary>
        /// Creates one list per tab on first use and reuses it afterwards. The Monitor guards the
        /// dictionary against concurrent first registrations for the same tab.
        /// </summary>
        private SynchronisedActionsList getActionsList(TormeraTabs type)
        {
            SynchronisedActionsList ret = null;

            // There is no try/finally, so an exception between Enter and Exit would leave the
            // monitor held.
            Monitor.Enter(allActions);
            if (allActions.ContainsKey(type)) 
            {
                ret = allActions[type];
            }
            else 
            {
                // add new instance to dictionary
                ret = new SynchronisedActionsList(AllActionsActivityStatesHandler.Instance.getTabIconStates(type));
                // The new list is bound to the handler's shared TabIconState for this tab, so
                // every list for a tab drives the same LED.
                allActions.Add(type, ret);
            }

            Monitor.Exit(allActions);
            return ret;
        }

        #region construction

        public static TormeraActionsMaster Instance { get; private set; }

        static TormeraActionsMaster()
        {
            Instance = new TormeraActionsMaster();
        }

        private TormeraActionsMaster()
        {

        }
        #endregion

        #region data

        // contains a list of actions for each running app tab
        private Dictionary<TormeraTabs, SynchronisedActionsList> allActions = new Dictionary<TormeraTabs, SynchronisedActionsList>();

        #endregion
    }

}
