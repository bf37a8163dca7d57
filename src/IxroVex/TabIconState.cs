using System.Linq;
using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// central mechanism for getting state of main tab buttons
    /// </summary>
    public class TabIconState : BindableObject 
    {
        /// <summary>
        /// current state for tab button
        /// </summary>
        public ELedState LedState
        {
            get
            {
                return ledState;
            }
            set
            {
                // Forwards to the handler only when the value actually changed, which keeps the
                // handler's sets in step with the LED.
                if (SetAndNotify(ref ledState, value, "LedState"))
                {
                    // The new value is passed in so the handler updates its running and pending
                    // sets for this tab.
                    AllActionsActivityStatesHandler.Instance.onTabActivityStatusChanged( this.tabType, ledState);
                }
            }
        }

        /// <summary>
        /// Fixed at construction; it identifies which tab this LED belongs to when reporting
        /// changes.
        /// </summary>
        private TormeraTabs tabType = default(TormeraTabs);
        private ELedState ledState = ELedState.None;

        /// <summary>
        ///  always starting from None state
        /// </summary>
        /// <param name="type"></param>
        public TabIconState(TormeraTabs type)
        {
            this.tabType = type;
            this.ledState = ELedState.None;
        }
    }
}
