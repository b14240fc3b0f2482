// Stand-in for the operating system's connectivity APIs that StatusManager asks (Vanara's
// NetworkListManager binding and WinRT's Windows.Networking.Connectivity), which exist on Windows
// only: both answer from System.Net.NetworkInformation. An interface that is up, is not loopback
// and has a gateway counts as reaching the internet over the gateway's address family.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Vanara.PInvoke
{
    public static class NetListMgr
    {
        public enum NLM_ENUM_NETWORK
        {
            NLM_ENUM_NETWORK_CONNECTED = 1,
            NLM_ENUM_NETWORK_DISCONNECTED = 2,
            NLM_ENUM_NETWORK_ALL = 3
        }

        [System.Flags]
        public enum NLM_CONNECTIVITY
        {
            NLM_CONNECTIVITY_DISCONNECTED = 0,
            NLM_CONNECTIVITY_IPV4_NOTRAFFIC = 0x1,
            NLM_CONNECTIVITY_IPV6_NOTRAFFIC = 0x2,
            NLM_CONNECTIVITY_IPV4_LOCALNETWORK = 0x20,
            NLM_CONNECTIVITY_IPV4_INTERNET = 0x40,
            NLM_CONNECTIVITY_IPV6_LOCALNETWORK = 0x200,
            NLM_CONNECTIVITY_IPV6_INTERNET = 0x400
        }

        public interface INetworkListManager
        {
            IEnumerable GetNetworks(NLM_ENUM_NETWORK flags);
        }

        public interface INetwork
        {
            NLM_CONNECTIVITY GetConnectivity();
        }

        public class NetworkListManager : INetworkListManager
        {
            public IEnumerable GetNetworks(NLM_ENUM_NETWORK flags) =>
                NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(nic => new Network(nic))
                    .Where(network => (flags & (network.IsConnected ? NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED : NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_DISCONNECTED)) != 0)
                    .ToList();
        }

        private sealed class Network(NetworkInterface nic) : INetwork
        {
            public bool IsConnected => nic.OperationalStatus == OperationalStatus.Up;

            public NLM_CONNECTIVITY GetConnectivity()
            {
                if (!IsConnected)
                {
                    return NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED;
                }

                var gateways = nic.GetIPProperties().GatewayAddresses.Select(g => g.Address.AddressFamily).ToList();
                return (gateways.Contains(AddressFamily.InterNetwork) ? NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET : NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_LOCALNETWORK)
                       | (gateways.Contains(AddressFamily.InterNetworkV6) ? NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET : NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED);
            }
        }
    }
}

namespace Windows.Networking.Connectivity
{
    using Vanara.PInvoke;

    public enum NetworkConnectivityLevel
    {
        None,
        LocalAccess,
        ConstrainedInternetAccess,
        InternetAccess
    }

    public sealed class ConnectionProfile
    {
        private readonly NetListMgr.INetwork _network;

        internal ConnectionProfile(NetListMgr.INetwork network) => _network = network;

        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            var connectivity = _network.GetConnectivity();
            // Only a gateway is checked here, and ConstrainedInternetAccess never results; Windows
            // tests reachability itself and can report a captive portal as constrained.
            if ((connectivity & (NetListMgr.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET | NetListMgr.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET)) != 0)
            {
                return NetworkConnectivityLevel.InternetAccess;
            }

            return connectivity == NetListMgr.NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED ? NetworkConnectivityLevel.None : NetworkConnectivityLevel.LocalAccess;
        }
    }

    public static class NetworkInformation
    {
        public static IReadOnlyList<ConnectionProfile> GetConnectionProfiles() =>
            new NetListMgr.NetworkListManager().GetNetworks(NetListMgr.NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED)
                .Cast<NetListMgr.INetwork>().Select(network => new ConnectionProfile(network)).ToList();

        public static ConnectionProfile? GetInternetConnectionProfile() =>
            GetConnectionProfiles().FirstOrDefault(profile => profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess);
    }
}
