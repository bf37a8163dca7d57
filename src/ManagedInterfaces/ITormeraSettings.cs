using System;

namespace ManagedInterfaces
{
    /// <summary>
    /// What the kernel hands to each component when it initializes it.
    /// </summary>
    public interface ITormeraSettings
    {
        IntPtr getUnmanagedInterfacesSetter();
        IntPtr getUnmanagedRSConfig();
        IntPtr getUnmanagedModuleInfo();
        IntPtr getTranslatableStrings();
        void SetLanguageInDll(int moduleId);
        void RegisterCommandLineExecutor(ICommandLineExecutor executor, int executorId);
    }
}
