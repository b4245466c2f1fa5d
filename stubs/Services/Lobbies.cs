// Stand-in of the Unity Lobby service, in memory: private lobbies with a generated code, their data
// and player limit, membership of this signed-in player, updates, deletion and heartbeats.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies.Models
{
    public class DataObject
    {
        public enum VisibilityOptions
        {
            Public,
            Member,
            Private
        }

        public DataObject(VisibilityOptions visibility, string value)
        {
            Visibility = visibility;
            Value = value;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }

    public class Player
    {
        public string Id { get; internal set; }
    }

    public class Lobby
    {
        public string Id { get; internal set; }
        public string LobbyCode { get; internal set; }
        public string Name { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool IsPrivate { get; internal set; }
        public string HostId { get; internal set; }
        public Dictionary<string, DataObject> Data { get; internal set; }
        public List<Player> Players { get; } = new List<Player>();

        /// <summary>
        /// Stand-in: how many heartbeat pings the lobby has had.
        /// </summary>
        public int HeartbeatCount { get; internal set; }
    }
}

namespace Unity.Services.Lobbies
{
    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message)
        {
        }
    }

    public class CreateLobbyOptions
    {
        public bool? IsPrivate { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class UpdateLobbyOptions
    {
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class LobbyService
    {
        private readonly List<Lobby> lobbies = new List<Lobby>();
        private readonly Random random = new Random();

        public static LobbyService Instance { get; } = new LobbyService();

        private static string PlayerId => AuthenticationService.Instance.PlayerId;

        /// <summary>
        /// The new lobby has the signed-in player as its host and first member.
        /// </summary>
        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = null)
        {
            // The name and maxPlayers are not checked here, so a zero or negative limit is kept;
            // the real service rejects a player limit outside its allowed range.
            Lobby lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"),
                LobbyCode = Relay.Codes.NewCode(random, code => lobbies.Any(other => other.LobbyCode == code)),
                Name = lobbyName,
                MaxPlayers = maxPlayers,
                IsPrivate = options?.IsPrivate ?? false,
                HostId = PlayerId,
                Data = options?.Data != null ? new Dictionary<string, DataObject>(options.Data) : null
            };

            lobby.Players.Add(new Player { Id = PlayerId });
            lobbies.Add(lobby);
            // This same Lobby object comes back from every later call, so a change made through
            // one call shows in lobbies returned earlier; the real SDK gives a fresh copy each
            // time.
            return Task.FromResult(lobby);
        }

        public Task<Lobby> JoinLobbyByCodeAsync(string lobbyCode)
        {
            Lobby lobby = lobbies.FirstOrDefault(candidate => candidate.LobbyCode == lobbyCode);

            if (lobby == null)
                return Task.FromException<Lobby>(new LobbyServiceException("Lobby not found"));

            if (lobby.Players.Count >= lobby.MaxPlayers)
                return Task.FromException<Lobby>(new LobbyServiceException("Lobby is full"));

            if (!lobby.Players.Any(player => player.Id == PlayerId))
                lobby.Players.Add(new Player { Id = PlayerId });

            return Task.FromResult(lobby);
        }

        public Task<Lobby> GetLobbyAsync(string lobbyId)
        {
            Lobby lobby = Find(lobbyId);
            return lobby != null ? Task.FromResult(lobby) : NotFound<Lobby>();
        }

        /// <summary>
        /// The given keys replace those of the same name; the others stay.
        /// </summary>
        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options)
        {
            Lobby lobby = Find(lobbyId);

            if (lobby == null)
                return NotFound<Lobby>();

            if (options?.Data != null)
            {
                lobby.Data ??= new Dictionary<string, DataObject>();

                foreach (KeyValuePair<string, DataObject> entry in options.Data)
                    lobby.Data[entry.Key] = entry.Value;
            }

            return Task.FromResult(lobby);
        }

        public Task DeleteLobbyAsync(string lobbyId)
        {
            Lobby lobby = Find(lobbyId);

            if (lobby == null)
                return NotFound<bool>();

            lobbies.Remove(lobby);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The ids of the lobbies that the signed-in player is a member of.
        /// </summary>
        public Task<List<string>> GetJoinedLobbiesAsync()
        {
            List<string> joined = lobbies
                .Where(lobby => lobby.Players.Any(player => player.Id == PlayerId))
                .Select(lobby => lobby.Id)
                .ToList();

            return Task.FromResult(joined);
        }

        /// <summary>
        /// Here anyone may remove any player; the real service lets only the host, or the player
        /// themselves, do so.
        /// </summary>
        public Task RemovePlayerAsync(string lobbyId, string playerId)
        {
            Lobby lobby = Find(lobbyId);

            if (lobby == null)
                return NotFound<bool>();

            lobby.Players.RemoveAll(player => player.Id == playerId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This only counts pings: a lobby here never goes inactive or expires for want of them, as
        /// real ones do.
        /// </summary>
        public Task SendHeartbeatPingAsync(string lobbyId)
        {
            Lobby lobby = Find(lobbyId);

            if (lobby == null)
                return NotFound<bool>();

            lobby.HeartbeatCount++;
            return Task.CompletedTask;
        }

        private Lobby Find(string lobbyId)
        {
            return lobbies.FirstOrDefault(lobby => lobby.Id == lobbyId);
        }

        private static Task<T> NotFound<T>()
        {
            return Task.FromException<T>(new LobbyServiceException("Lobby not found"));
        }

        internal void ResetStandIn()
        {
            lobbies.Clear();
        }
    }
}
