namespace ManagedInterfaces
{
    /// <summary>
    /// The program side of the kernel. The kernel calls these members; the program implements
    /// them.
    /// </summary>
    public abstract class ITormeraKernel
    {
        /// <summary>
        /// Set by the kernel once it has gathered the interfaces of all components.
        /// </summary>
        protected ITormeraInterfaces tormeraInterfaces;

        public ITormeraInterfaces GetTormeraInterfaces()
        {
            return tormeraInterfaces;
        }

        public abstract string getOwnAppVersionString();
        public abstract void reloadSkin();
        public abstract void restartTormera();
        public abstract void onDeviceBecameUnavailable(string deviceName);
        public abstract void onDeviceBecameAvailable();
    }
}
