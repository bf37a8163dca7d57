using System;
using System.Collections.Generic;
using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// Aggregate component holding pointers and out variables obtained by Tormera kernel to pass to other components
    /// All pointers contained here should be treated as READ-ONLY. Contents of this object should be used in 
    /// calls ONLY towards kernel (calls towards components should use their corresponding ITormeraInterfaces() subclasses) .
    /// </summary>
    public class TormeraSettings : ITormeraSettings
    {
        public IntPtr interfacesSetterPtr;
        public IntPtr rsConfigPtr;
        public IntPtr moduleInfoPtr;
        public IntPtr translatableStringsPtr;
        public Action<int> languageSetterAction;

        /// <summary>
        /// Explicit interface members simply hand back the raw pointers stored in the public
        /// fields, without any validation.
        /// </summary>
        IntPtr ITormeraSettings.getUnmanagedInterfacesSetter()
        {
            return interfacesSetterPtr;
        }
        IntPtr ITormeraSettings.getUnmanagedRSConfig()
        {
            return rsConfigPtr;
        }
        IntPtr ITormeraSettings.getUnmanagedModuleInfo()
        {
            return moduleInfoPtr;
        }
        IntPtr ITormeraSettings.getTranslatableStrings()
        {
            return translatableStringsPtr;
        }

        void ITormeraSettings.SetLanguageInDll(int moduleId)
        {
            // Throws NullReferenceException if languageSetterAction was never assigned.
            languageSetterAction(moduleId);
        }

        void ITormeraSettings.RegisterCommandLineExecutor(ICommandLineExecutor executor, int executorId)
        {
            // The indexer overwrites any executor already registered under the same id, so the
            // last registration wins. It fills the dictionary that IxroVexList shares through
            // initializeComponents.
            commandLineExecutors[executorId] = executor;
        }

        /// <summary>
        /// Replaced by IxroVexList.initializeComponents with its own dictionary, so registrations
        /// made during initialization land in the list used by processCommandLine.
        /// </summary>
        public Dictionary<int, ICommandLineExecutor> commandLineExecutors = new Dictionary<int, ICommandLineExecutor>();

    }
}
