/*
 * Hands an address to the Windows shell so its default handler, normally the browser, opens it,
 * and logs shell failures instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace BelsaTra.Utils
{
    public static class BrowserHelper
    {
        /// <summary>
        /// Opens the address in the user's default browser.
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute lets the shell resolve the address by its registered handler
                // instead of starting it as a program.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex) when (ex is Win32Exception || ex is InvalidOperationException)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "BrowserHelper: cannot open " + url + ": " + ex.Message);
            }
        }
    }
}
