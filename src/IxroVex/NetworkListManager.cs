using System.Runtime.InteropServices;

namespace IxroVex
{
    /// <summary>
    /// The Windows Network List Manager coclass; cast to INetworkListManager to use it.
    /// </summary>
    [ComImport]
    [Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
    internal class NetworkListManager
    {
    }
}
