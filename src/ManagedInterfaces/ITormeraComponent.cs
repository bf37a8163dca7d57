using System;
using System.Threading.Tasks;

namespace ManagedInterfaces
{
    /// <summary>
    /// A part of the program that the kernel starts, tells about events and stops. A component
    /// overrides only the steps it takes part in; the others do nothing.
    /// </summary>
    public abstract class ITormeraComponent
    {
        public virtual void setAudioCore(IntPtr audioCore)
        {
        }

        public virtual void initializeComponent(ITormeraSettings tormeraSettings)
        {
        }

        public virtual void getInterfaces(InterfacesCollector collector)
        {
        }

        /// <summary>
        /// Returns false when the component could not be set up.
        /// </summary>
        public abstract bool initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE);

        public virtual void onNotificationFromKernel(ETormeraNotifications notification)
        {
        }

        public virtual void uninitializeComponent()
        {
        }

        /// <summary>
        /// Returns null when the component has nothing to do on the worker thread.
        /// </summary>
        public virtual IComponentThreadSafeOperations getComponentThreadSafeOperations()
        {
            return null;
        }

        public virtual Task startUp()
        {
            return Task.CompletedTask;
        }
    }
}
