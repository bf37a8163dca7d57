using System.Diagnostics;

namespace BelsaTra.BaseServices
{
    /// <summary>
    /// Memory figures of the running process.
    /// </summary>
    public class ProcessInfoNET
    {
        public long GetVirtualMemoryKB()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                return process.VirtualMemorySize64 / 1024;
            }
        }
    }
}
