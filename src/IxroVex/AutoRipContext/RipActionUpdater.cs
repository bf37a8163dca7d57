/*
 * Registers an active and a passive action for the store tab under the "autorip" key when
 * constructed. The two write-only properties forward a status to each action, and Unregister
 * releases both.
 */
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    public class RipActionUpdater 
    {
        private ITormeraAction _ripActive = null;
        private ITormeraAction _ripPassive = null;


        #region RecTormeraActions
        

        public RipActionUpdater()
        {
            _ripActive = TormeraActionsMaster.Instance.registerActiveAction(TormeraTabs.RTAB_STORE, "autorip");
            _ripPassive = TormeraActionsMaster.Instance.registerPassiveAction(TormeraTabs.RTAB_STORE, "autorip");
        }

        public void Unregister()
        {
            _ripActive.unregisterAction();
            _ripPassive.unregisterAction();
        }

        public bool RipActive
        {
            set { _ripActive.setActionStatus(value); }
        }

        public bool RipPassive
        {
            set { _ripPassive.setActionStatus(value); }
        }

        #endregion
    }

}
