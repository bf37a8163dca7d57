/*
 * Imports the Windows Network List Manager COM interface and the two flag enums it uses. The
 * interface is dual, so each member carries a dispatch id and its declaration order must match the
 * native vtable. Reordering or removing members would bind calls to the wrong native methods. The
 * connectivity values are combinable bit flags: IPv4 internet (0x40) together with IPv6 subnet
 * (0x100) gives 0x140.
 */
using System;
using System.Runtime.InteropServices;

namespace IxroVex
{
    //-----------------------------------------------------------------------//

    enum NLM_CONNECTIVITY
    {
        /// <summary>
        /// No bit is set when disconnected, so this state has to be tested by equality; a bitwise
        /// AND with 0 is always false.
        /// </summary>
        NLM_CONNECTIVITY_DISCONNECTED = 0,
        NLM_CONNECTIVITY_IPV4_NOTRAFFIC = 0x1,
        NLM_CONNECTIVITY_IPV6_NOTRAFFIC = 0x2,
        NLM_CONNECTIVITY_IPV4_SUBNET = 0x10,
        NLM_CONNECTIVITY_IPV4_LOCALNETWORK = 0x20,
        NLM_CONNECTIVITY_IPV4_INTERNET = 0x40,
        NLM_CONNECTIVITY_IPV6_SUBNET = 0x100,
        NLM_CONNECTIVITY_IPV6_LOCALNETWORK = 0x200,
        NLM_CONNECTIVITY_IPV6_INTERNET = 0x400
    }

    //-----------------------------------------------------------------------//

    enum NLM_ENUM_NETWORK
    {
        NLM_ENUM_NETWORK_CONNECTED = 0x01,
        NLM_ENUM_NETWORK_DISCONNECTED = 0x02,
        /// <summary>
        /// ALL is CONNECTED and DISCONNECTED combined: 0x01 | 0x02 = 0x03.
        /// </summary>
        NLM_ENUM_NETWORK_ALL = 0x03
    }

    //-----------------------------------------------------------------------//

    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    interface INetworkListManager
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Object GetNetworks(NLM_ENUM_NETWORK Flags);

        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Object GetNetwork(Guid gdNetworkId);

        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Object GetNetworkConnections();

        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Object GetNetworkConnection(Guid gdNetworkConnectionId);

        [DispId(5)]
        bool IsConnectedToInternet { get; }

        [DispId(6)]
        bool IsConnected { get; }

        [DispId(7)]
        NLM_CONNECTIVITY GetConnectivity();
    }

    //-----------------------------------------------------------------------//
}
