/*
 * Creates the dashboard business logic from the supplied interfaces when initialized and hands it
 * out; getBusinessLogic returns null until initializeBussinessLogic has run.
 */
using ManagedInterfaces;

namespace Dashboard
{
    public class DashboardTormeraComponent : ITormeraComponent
    {
        private DashboardBusinessLogic businessLogic = null;

        public override bool initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            businessLogic = new DashboardBusinessLogic(tormeraInterfaces);
            return true;
        }

        public DashboardBusinessLogic getBusinessLogic()
        {
            return businessLogic;
        }
    }
}
