// Stand-in of Unity Transport for Netcode: the transport keeps the Relay data that it is given.
using Unity.Networking.Transport.Relay;

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        /// <summary>
        /// The Relay data last set, which a real transport would connect through.
        /// </summary>
        public RelayServerData RelayData { get; private set; }

        public void SetRelayServerData(RelayServerData serverData)
        {
            RelayData = serverData;
        }
    }
}

namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
        public RelayServerData(System.Guid allocationId, string connectionType, bool isHost)
        {
            AllocationId = allocationId;
            ConnectionType = connectionType;
            IsHost = isHost;
        }

        public System.Guid AllocationId { get; }
        public string ConnectionType { get; }
        public bool IsHost { get; }
    }
}
