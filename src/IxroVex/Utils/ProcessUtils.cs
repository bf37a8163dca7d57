using System;
using System.Diagnostics;
using System.Text;

using BelsaTra.Utils;
using log4net;

namespace IxroVex.Utils
{
    public class ProcessUtils
    {
        /// <summary>
        /// Returns the main module path of the process, or an empty string when the process cannot
        /// be opened or the query fails. The handle is closed on both paths.
        /// </summary>
        static public string GetProcessFilePath(int processId)
        {
            IntPtr processHandle = Kernel32.OpenProcess(
                (Kernel32.ProcessAccessFlags)
                        (Kernel32.ProcessAccessFlags.QueryInformation |
                        Kernel32.ProcessAccessFlags.VMRead),
                false,
                processId);

            if (processHandle != IntPtr.Zero)
            {
                // The length of a MAX_PATH in VS is 260
                StringBuilder processFilePath = new StringBuilder(1024);
                // len passes the buffer capacity in characters, here 1024.
                int len = processFilePath.Capacity;
                if (Psapi.GetModuleFileNameEx(
                        processHandle,
                        IntPtr.Zero,
                        processFilePath,
                        ref len) != 0)
                {
                    string path = processFilePath.ToString();
                    Kernel32.CloseHandle(processHandle);
                    return path;
                }

                Kernel32.CloseHandle(processHandle);
            }

            return string.Empty;
                                            
        }
        /// <summary>
        /// True when another process named "Tormera" has the same module path as this one. If both
        /// lookups return an empty string, they compare equal and this also returns true.
        /// </summary>
        static public bool IsAnotherTormeraProcessOfSameVersionStillRunning()
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] tormeraProcesses = Process.GetProcessesByName("Tormera");
            foreach (Process proc in tormeraProcesses)
            {
                if (proc.Id!=currentProcess.Id) if (GetProcessFilePath(proc.Id) == GetProcessFilePath(currentProcess.Id)) return true;
            }
            return false;

        }
        /// <summary>
        /// Whether Windows is 64-bit: this program runs as a 64-bit process, or the process runs
        /// under WOW64. Returns false below OS version 5.1 or when no handle can be obtained.
        /// </summary>
        public static bool IsWin64(Process process)
        {
            if (Environment.Is64BitProcess)
                return true;
            if ((Environment.OSVersion.Version.Major > 5) ||
                ((Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor >= 1)))
            {
                IntPtr processHandle;
                try
                {
                    processHandle =
                        Process.GetProcessById(process.Id).Handle;
                }
                catch
                {
                    return false;
                }

                bool retVal = false;
                return Kernel32.IsWow64Process(processHandle, ref retVal) && retVal;
            }

            return false;
        }
    }
}
