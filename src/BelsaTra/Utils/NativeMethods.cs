using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Calls into kernel32.dll.
    /// </summary>
    public static class Kernel32
    {
        [Flags]
        public enum ProcessAccessFlags : uint
        {
            VMRead = 0x0010,
            QueryInformation = 0x0400,
        }

        // Flags of SetThreadExecutionState.
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;
        public const uint ES_CONTINUOUS = 0x80000000;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(ProcessAccessFlags access, bool inheritHandle, int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool IsWow64Process(IntPtr process, ref bool wow64Process);

        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(uint flags);
    }

    /// <summary>
    /// Calls into psapi.dll.
    /// </summary>
    public static class Psapi
    {
        [DllImport("psapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetModuleFileNameExW(IntPtr process, IntPtr module, StringBuilder fileName, int size);

        /// <summary>
        /// Writes the module's path into fileName; size is the buffer size on entry and the length
        /// of the path on return (0 on failure).
        /// </summary>
        public static int GetModuleFileNameEx(IntPtr process, IntPtr module, StringBuilder fileName, ref int size)
        {
            size = GetModuleFileNameExW(process, module, fileName, size);
            return size;
        }
    }
}
