/*
 * Holds one action's running flag and tells its owning list only when the flag actually changes,
 * so the list can recompute the tab LED; unregistering removes the action from that list.
 */
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
    /// <summary>
    /// implementation of ITormeraAction
    /// </summary>
    public class TormeraAction : ITormeraAction
    {
        #region constructor

        public TormeraAction(SynchronisedActionsList parent)
        {
            parentList = parent;
            actionStatus = false;
        }
        #endregion
        public bool isRunning()
        {
            return actionStatus;
        }

        public void setActionStatus(bool status)
        {
            // Setting the same status again causes no LED recomputation.
            if (actionStatus != status)
            {
                actionStatus = status;
                parentList.onActionStatusChanged();
            }
        }
        public void unregisterAction()
        {
            parentList.RemoveAction(this);
        }

        private bool actionStatus;

        private SynchronisedActionsList parentList;

    }
}
