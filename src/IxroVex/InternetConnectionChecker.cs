/*
 * Reports internet connectivity by asking the Windows network list manager on NT 6 or later; older
 * systems, a null manager and any exception all count as connected.
 */
using System;

namespace IxroVex
{
  internal class InternetConnectionChecker
  {
    public static bool IsWindowsConnectedToInternet()
    {
      bool connected = true;
      OperatingSystem os = Environment.OSVersion;
      bool isVistaOrNewer = (os.Platform == PlatformID.Win32NT) && !(os.Version.Major < 6);
      if (isVistaOrNewer)
      {
        try
        {
          INetworkListManager nlm = new NetworkListManager() as INetworkListManager;
          if (nlm != null)
            connected = nlm.IsConnectedToInternet;
        }
        catch (Exception)
        { }
      }

      return connected;
    }
  }
}
