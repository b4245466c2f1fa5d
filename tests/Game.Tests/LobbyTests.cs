/*
 * Tests the multiplayer menu flow against the Unity Lobby, Relay, Authentication and Netcode APIs:
 * choosing a room size, hosting, joining by code, selecting and starting a level, and leaving.
 * Host drives the menu to a hosted room of the given size, and Join types a raw code into the
 * input field and calls JoinGame. JoinedLobbies and HostedLobby block on the async lobby calls
 * through Result, and HostedLobby reads the first joined lobby, so it only works after hosting or
 * joining. Status is the text the manager writes its messages to, and most assertions read it.
 */
using System.Collections.Generic;
using Example;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
    public class LobbyTests
    {
        private static MultiplayerMenuManager Multiplayer => Get<MultiplayerMenuManager>();
        private static NetworkManager Network => NetworkManager.Singleton;
        private static string Status => Text("MultiplayerStatusText");

        private static List<string> JoinedLobbies => LobbyService.Instance.GetJoinedLobbiesAsync().Result;

        /// <summary>
        /// Throws if no lobby is joined, since index 0 of an empty list is out of range.
        /// </summary>
        private static Lobby HostedLobby => LobbyService.Instance.GetLobbyAsync(JoinedLobbies[0]).Result;

        /// <summary>
        /// The menu's multiplayer panel, with a room of that size hosted.
        /// </summary>
        public static void Host(int players)
        {
            Start(Scenes.Menu);
            Get<MenuManager>().ShowMultiplayerPanel();
            // The limit is set before HostGame because changes after hosting are refused.
            Multiplayer.SetPlayerLimit(players);
            Multiplayer.HostGame();
        }

        private static void Join(string code)
        {
            // JoinGame reads the code from this field, so the test writes the raw, uncleaned text.
            Get<TMP_InputField>("JoinCodeInput").text = code;
            Multiplayer.JoinGame();
        }

        [Fact]
        public void Job15_TheRoomSizeIsChosenAndShownAndRefusedOutOfRangeOrAfterHosting()
        {
            Start(Scenes.Menu);
            // Before any choice the room defaults to two players.
            Assert.Equal("Tryb: 1v1 (maks. 2 graczy)", Text("PlayerLimitText"));
            Multiplayer.OpenPlayersPanel();
            Multiplayer.Select1v1v1();
            Assert.Equal("Tryb: 1v1v1 (maks. 3 graczy)", Text("PlayerLimitText"));
            Assert.Equal("Wybrano tryb: 1v1v1", Status);
            // Choosing a size closes the players panel; TogglePlayersPanel reopens it for the next
            // choice.
            Assert.False(Named("PlayersPanel").activeSelf);
            Multiplayer.TogglePlayersPanel();
            Multiplayer.Select1v1v1v1();
            Assert.Equal("Tryb: 1v1v1v1 (maks. 4 graczy)", Text("PlayerLimitText"));

            // 5 is outside 2 to 4, so it is refused with a status message and the shown mode stays
            // at 4.
            Multiplayer.SetPlayerLimit(5);
            Assert.Equal("Dozwolony limit graczy to 2, 3 albo 4.", Status);
            Assert.Equal("Tryb: 1v1v1v1 (maks. 4 graczy)", Text("PlayerLimitText"));

            // After hosting, Select1v1 is refused and the lobby data still holds "4".
            Multiplayer.HostGame();
            Multiplayer.Select1v1();
            Assert.Equal("Nie można zmienić limitu po utworzeniu pokoju.", Status);
            Assert.Equal("4", HostedLobby.Data["maxPlayers"].Value);
        }

        [Fact]
        public void Job16_HostingSignsInAllocatesRelayOpensAPrivateLobbyAndKeepsItAlive()
        {
            // A size of 3 gives a private lobby with MaxPlayers 3 and stores level, limit and
            // relay join code as data strings.
            Host(3);
            Lobby lobby = HostedLobby;
            Assert.Equal("Host gotowy: 1v1v1. Kod lobby: " + lobby.LobbyCode, Status);
            Assert.Equal("Kod lobby: " + lobby.LobbyCode, Text("LobbyCodeText"));
            Assert.True(lobby.IsPrivate);
            Assert.Equal(3, lobby.MaxPlayers);
            Assert.Equal("level1", lobby.Data["selectedLevel"].Value);
            Assert.Equal("3", lobby.Data["maxPlayers"].Value);
            Assert.True(Unity.Services.Authentication.AuthenticationService.Instance.IsSignedIn);
            Assert.True(Network.IsHost && Network.IsServer && Network.IsListening);
            // The host's own client already has a player object.
            Assert.True(Network.ConnectedClientsList[0].PlayerObject.IsPlayerObject);

            string relayCode = lobby.Data["relayJoinCode"].Value;
            // The transport must use the relay allocation that the stored join code leads to; with
            // the host in one of three places, two joins through the code succeed and the third
            // fails.
            Assert.Equal(RelayService.Instance.JoinAllocationAsync(relayCode).Result.AllocationId, Network.GetComponent<UnityTransport>().RelayData.AllocationId);
            Assert.Null(RelayService.Instance.JoinAllocationAsync(relayCode).Exception);
            Assert.NotNull(RelayService.Instance.JoinAllocationAsync(relayCode).Exception);

            // One heartbeat is sent on hosting; 751 steps must trigger exactly one more.
            Assert.Equal(1, lobby.HeartbeatCount);
            Engine.Step(751);
            Assert.Equal(2, lobby.HeartbeatCount);

            // Hosting again while the NetworkManager is running is refused.
            Multiplayer.HostGame();
            Assert.Equal("NetworkManager już działa.", Status);
        }

        [Fact]
        public void Job17_AJoinByCodeCleansTheCodeAndStartsTheClient()
        {
            Host(4);
            Lobby lobby = HostedLobby;
            // Shuts the host network down so the same process can start as a client while the
            // lobby still exists.
            Network.Shutdown();
            string code = lobby.LobbyCode;
            // For a code "ABCDEF" this sends " ab-CDEF "; the join must trim it, remove the dash
            // and uppercase it before the lookup.
            Join(" " + code.Substring(0, 2).ToLower() + "-" + code.Substring(2) + " ");
            Assert.Equal("Dołączono do pokoju 1v1v1v1.", Status);
            Assert.True(Network.IsClient && !Network.IsServer && Network.IsListening);
            // The relay data is not the host kind, so the client joined the existing allocation.
            Assert.False(Network.GetComponent<UnityTransport>().RelayData.IsHost);
            // Exactly one membership is expected, the hosted lobby.
            Assert.Equal(new[] { lobby.Id }, JoinedLobbies);
        }

        [Fact]
        public void EmptyUnknownAndDatalessLobbyCodesAreReportedAndLeaveNoMembership()
        {
            Start(Scenes.Menu);
            // Only spaces are reported as a missing code; "-- " cleans down to nothing and is
            // reported as empty or invalid; for an unknown code the service's error text is
            // appended.
            Join("  ");
            Assert.Equal("Wpisz kod lobby.", Status);
            Join("-- ");
            Assert.Equal("Kod lobby jest pusty albo niepoprawny.", Status);
            Join("ZZZZZZ");
            Assert.Equal("Błąd dołączania: Lobby not found", Status);
            Assert.Empty(JoinedLobbies);

            // A lobby with no data at all: the join must refuse it and leave no membership.
            Lobby dataless = LobbyService.Instance.CreateLobbyAsync("Pusty", 2).Result;
            Join(dataless.LobbyCode);
            Assert.Equal("Lobby nie ma danych.", Status);
            Assert.Empty(JoinedLobbies);

            Dictionary<string, DataObject> data = new Dictionary<string, DataObject>
            {
                { "maxPlayers", new DataObject(DataObject.VisibilityOptions.Member, "3") }
            };
            // Has maxPlayers but no relayJoinCode: the limit of 3 is still shown before the
            // missing code is reported, and the network never starts.
            Lobby withoutRelay = LobbyService.Instance.CreateLobbyAsync("BezRelay", 2, new CreateLobbyOptions { Data = data }).Result;
            Join(withoutRelay.LobbyCode);
            Assert.Equal("Lobby nie ma relayJoinCode.", Status);
            Assert.Equal("Tryb: 1v1v1 (maks. 3 graczy)", Text("PlayerLimitText"));
            Assert.Empty(JoinedLobbies);
            Assert.False(Network.IsListening);
        }

        [Fact]
        public void Job18_TheHostSelectsALevelAndStartsItForEveryone()
        {
            Start(Scenes.Menu);
            // Starting a level without hosting is refused.
            Multiplayer.StartSelectedLevel();
            Assert.Equal("Tylko host może rozpocząć grę.", Status);

            Host(2);
            // A blank level name is refused and the lobby keeps "level1".
            Multiplayer.SelectLevel(" ");
            Assert.Equal("Nie wpisano nazwy levela.", Status);
            Assert.Equal("level1", HostedLobby.Data["selectedLevel"].Value);
            Multiplayer.SelectLevel(Scenes.CustomMultiplayerLevel);
            Assert.Equal("Wybrano mapę: CustomMultiplayerLevel", Status);
            Assert.Equal(Scenes.CustomMultiplayerLevel, HostedLobby.Data["selectedLevel"].Value);
            // Changing the level must keep the relay join code in the lobby data.
            Assert.False(string.IsNullOrEmpty(HostedLobby.Data["relayJoinCode"].Value));

            Multiplayer.SelectLevel(Scenes.MultiplayerLevel);
            // The player object is taken before the scene change to check that it stays spawned in
            // the networked level.
            NetworkObject player = Network.ConnectedClientsList[0].PlayerObject;
            Multiplayer.StartSelectedLevel();
            Engine.Step();
            Assert.Equal(Scenes.MultiplayerLevel, Scene);
            Assert.True(player != null && player.IsSpawned);
            // The level's game manager must be spawned as a network object in the new scene.
            Assert.True(Get<NetworkLevelGameManager>().IsSpawned);
        }

        [Fact]
        public void Job19_LeavingStopsTheHeartbeatDeletesTheLobbyAndShutsTheNetworkDown()
        {
            // Room for the two joins below.
            Host(3);
            // After leaving and 800 steps, fetching the lobby fails, no heartbeat beyond the first
            // was sent, the network stops and the player object is destroyed.
            Lobby lobby = HostedLobby;
            NetworkObject player = Network.ConnectedClientsList[0].PlayerObject;
            Multiplayer.LeaveMultiplayer();
            Engine.Step(800);
            Assert.Equal("Rozłączono multiplayer.", Status);
            Assert.NotNull(LobbyService.Instance.GetLobbyAsync(lobby.Id).Exception);
            Assert.Equal(1, lobby.HeartbeatCount);
            Assert.False(Network.IsListening);
            Assert.True(player == null);

            // A second lobby copies the first's data and has its host removed, so only this client
            // will be a member.
            Lobby other = LobbyService.Instance.CreateLobbyAsync("Inny", 2, new CreateLobbyOptions { Data = lobby.Data }).Result;
            LobbyService.Instance.RemovePlayerAsync(other.Id, other.HostId);
            Join(other.LobbyCode);
            // Leaving as a client must remove this player from the lobby's players and from the
            // joined list.
            Multiplayer.LeaveMultiplayer();
            Assert.Empty(JoinedLobbies);
            Assert.Empty(other.Players);

            // The host deleted the lobby before this client left: the client still disconnects.
            Join(other.LobbyCode);
            // Leaving must still report the disconnect and stop the network after the lobby is
            // deleted.
            LobbyService.Instance.DeleteLobbyAsync(other.Id);
            Multiplayer.LeaveMultiplayer();
            Assert.Equal("Rozłączono multiplayer.", Status);
            Assert.False(Network.IsListening);
        }
    }
}
