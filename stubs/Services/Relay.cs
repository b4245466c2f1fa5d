// Stand-in of the Unity Relay service, in memory: allocations for a number of connections, a join
// code for each, and joining by that code; an unknown code, or one whose connections are all
// taken, throws.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay.Models;

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; internal set; }
        internal int MaxConnections;
        internal int Joined;
    }

    public class JoinAllocation
    {
        public Guid AllocationId { get; internal set; }
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message)
        {
        }
    }

    public class RelayService
    {
        private readonly Dictionary<Guid, Allocation> allocations = new Dictionary<Guid, Allocation>();
        private readonly Dictionary<string, Guid> joinCodes = new Dictionary<string, Guid>();
        private readonly Random random = new Random();

        public static RelayService Instance { get; } = new RelayService();

        /// <summary>
        /// The region is ignored, and an allocation here never times out; a real one expires when
        /// the host does not bind to it soon enough.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null)
        {
            Allocation allocation = new Allocation { AllocationId = Guid.NewGuid(), MaxConnections = maxConnections };
            allocations[allocation.AllocationId] = allocation;
            return Task.FromResult(allocation);
        }

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            if (!allocations.ContainsKey(allocationId))
                return Task.FromException<string>(new RelayServiceException("Allocation not found"));

            string code = Codes.NewCode(random, joinCodes.ContainsKey);
            joinCodes[code] = allocationId;
            return Task.FromResult(code);
        }

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            if (joinCode == null || !joinCodes.TryGetValue(joinCode, out Guid allocationId))
                return Task.FromException<JoinAllocation>(new RelayServiceException("Join code not found"));

            if (allocations[allocationId].Joined >= allocations[allocationId].MaxConnections)
                return Task.FromException<JoinAllocation>(new RelayServiceException("Allocation is full"));

            allocations[allocationId].Joined++;

            return Task.FromResult(new JoinAllocation { AllocationId = allocationId });
        }

        internal void ResetStandIn()
        {
            allocations.Clear();
            joinCodes.Clear();
        }
    }

    public static class AllocationUtils
    {
        public static RelayServerData ToRelayServerData(Allocation allocation, string connectionType)
        {
            // Keeps only the allocation id, the connection type and the host flag; real Relay
            // server data also carries the Relay endpoint, keys and connection data, so nothing
            // built from this can open a connection.
            return new RelayServerData(allocation.AllocationId, connectionType, true);
        }

        public static RelayServerData ToRelayServerData(JoinAllocation allocation, string connectionType)
        {
            return new RelayServerData(allocation.AllocationId, connectionType, false);
        }
    }

    internal static class Codes
    {
        private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        /// <summary>
        /// A new six-character code of capitals and digits that is not taken yet.
        /// </summary>
        public static string NewCode(Random random, Func<string, bool> taken)
        {
            while (true)
            {
                char[] code = new char[6];

                for (int i = 0; i < code.Length; i++)
                    code[i] = Alphabet[random.Next(Alphabet.Length)];

                string result = new string(code);

                if (!taken(result))
                    return result;
            }
        }
    }
}
