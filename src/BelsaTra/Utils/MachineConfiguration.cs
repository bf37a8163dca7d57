/*
 * Reads the processor's speed and name, the physical memory size and whether the machine is a
 * Parallels virtual machine, all from WMI. Each public method sends one WQL query through
 * QueryFirst, which returns the named property of the first result object, or null when nothing
 * came back or the query failed. Callers turn that null into 0, "" or false.
 */
using System;
using System.Management;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Hardware facts of this computer, read through WMI. A value that cannot be read is 0 or "".
    /// </summary>
    public static class MachineConfiguration
    {
        /// <summary>
        /// Maximum clock speed of the first processor in MHz.
        /// </summary>
        public static uint getCpuMaxClockSpeed()
        {
            object value = QueryFirst("SELECT MaxClockSpeed FROM Win32_Processor", "MaxClockSpeed");
            // A null from a failed query or an empty result becomes 0 here, so callers cannot tell
            // a failure from a real zero.
            return value == null ? 0 : Convert.ToUInt32(value);
        }

        public static string getCpuName()
        {
            object value = QueryFirst("SELECT Name FROM Win32_Processor", "Name");
            return value == null ? "" : value.ToString().Trim();
        }

        public static long GetPhysicalRamBytes()
        {
            object value = QueryFirst("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem", "TotalPhysicalMemory");
            return value == null ? 0 : Convert.ToInt64(value);
        }

        /// <summary>
        /// True inside a Parallels virtual machine.
        /// </summary>
        public static bool isRunningInParallels()
        {
            object manufacturer = QueryFirst("SELECT Manufacturer FROM Win32_ComputerSystem", "Manufacturer");
            object model = QueryFirst("SELECT Model FROM Win32_ComputerSystem", "Model");
            // Case-insensitive substring match, so "Parallels" anywhere in either the manufacturer
            // or the model counts.
            return Contains(manufacturer, "Parallels") || Contains(model, "Parallels");
        }

        private static bool Contains(object value, string text)
        {
            return value != null && value.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static object QueryFirst(string query, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        // Returning inside the loop reads only the first object, so on a
                        // multi-processor machine only the first processor counts. The using block
                        // still disposes the searcher on this return.
                        return item[property];
                    }
                }
            }
            catch (Exception ex) when (ex is ManagementException || ex is PlatformNotSupportedException || ex is TypeInitializationException || ex is System.Runtime.InteropServices.COMException)
            {
                // Only these exception types are logged and swallowed; any other propagates to the
                // caller.
                Logger.Instance().WriteLog(LogLevels.Warning, "MachineConfiguration: " + query + " failed: " + ex.Message);
            }
            // Reached when the query returned no objects or one of the caught exceptions occurred.
            return null;
        }
    }
}
