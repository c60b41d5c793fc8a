// Replacement for the NETWORKLIST COM interop (netlistmgr.h): the Network List Manager declarations the program uses, with the real GUIDs.
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    /// <summary>
    /// The Network List Manager (CLSID DCB00C01-570F-4A9B-8D69-199FDBA5723B, made by the program with
    /// Activator.CreateInstance). The program calls none of its methods, only casts to it and to
    /// IConnectionPointContainer, so none is declared here; a method added later must be declared
    /// together with all those before it, in vtable order: GetNetworks, GetNetwork,
    /// GetNetworkConnections, GetNetworkConnection, IsConnectedToInternet, IsConnected, GetConnectivity.
    /// </summary>
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetworkListManager
    {
    }

    /// <summary>The events sink for connectivity changes of the machine, advised through IConnectionPoint.</summary>
    [ComImport]
    [Guid("DCB00001-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INetworkListManagerEvents
    {
        void ConnectivityChanged([In] NLM_CONNECTIVITY newConnectivity);
    }

    /// <summary>Connectivity flags (a value may combine flags not named here).</summary>
    [System.Flags]
    public enum NLM_CONNECTIVITY
    {
        NLM_CONNECTIVITY_DISCONNECTED = 0,
        NLM_CONNECTIVITY_IPV4_INTERNET = 0x40,
        NLM_CONNECTIVITY_IPV6_INTERNET = 0x400,
    }
}
