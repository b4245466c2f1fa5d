/*
 * Hosts and joins small online matches by combining anonymous Unity sign-in, a private Lobby and a
 * Relay allocation, then drives Netcode's host or client start and the networked scene load. The
 * host creates a Relay allocation and stores its join code, the chosen level and the player limit
 * as member-visible lobby data. Joiners type the lobby code, read the Relay code back from that
 * lobby and connect through Relay. hostLobby and joinedLobby record which lobby this player owns
 * or sits in, and every cleanup path clears them. The host keeps its lobby alive with a heartbeat
 * coroutine until it leaves.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;

public class MultiplayerMenuManager : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TMP_Text lobbyCodeText;
    [SerializeField] private TMP_Text statusText;
    [SerializeField] private TMP_InputField joinCodeInput;
    [SerializeField] private TMP_Text playerLimitText;
    [SerializeField] private GameObject playersPanel;

    [Header("Level")]
    [SerializeField] private string selectedLevelName = "level1";

    [Header("Settings")]
    [SerializeField] private int maxPlayers = 2;

    [Header("Relay")]
    [Tooltip("Najpierw testuj: dtls. Jeśli połączenie z Relay nie działa, wpisz: wss.")]
    [SerializeField] private string relayConnectionType = "dtls";

    /// <summary>
    /// Lobby this player created; non-null means hosting, which locks the player limit and keeps
    /// the heartbeat loop running.
    /// </summary>
    private Lobby hostLobby;
    /// <summary>
    /// Lobby this player joined as a client; cleanup methods use it to remove the player again.
    /// </summary>
    private Lobby joinedLobby;
    /// <summary>
    /// Relay code of the current host allocation, kept so that SelectLevel can write it back into
    /// the lobby data.
    /// </summary>
    private string relayJoinCode;
    private Coroutine heartbeatCoroutine;

    private async void Start()
    {
        // Inspector values outside 2..4 are pulled into range before anything shows or uses them,
        // e.g. 6 becomes 4.
        maxPlayers = Mathf.Clamp(maxPlayers, 2, 4);
        UpdatePlayerLimitText();
        ClosePlayersPanel();
        // Start is async void, so HostGame and JoinGame repeat this call rather than assume it has
        // finished or succeeded.
        await InitializeUnityServices();
    }

    /// <summary>
    /// Safe to call repeatedly: it initializes only from the uninitialized state and signs in only
    /// when no player is signed in.
    /// </summary>
    private async Task InitializeUnityServices()
    {
        if (UnityServices.State == ServicesInitializationState.Uninitialized)
        {
            await UnityServices.InitializeAsync();
        }

        if (!AuthenticationService.Instance.IsSignedIn)
        {
            // Anonymous sign-in supplies the PlayerId that RemoveCurrentPlayerFromLobby later
            // uses.
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }

        SetStatus("Usługi Unity gotowe.");
    }

    // =========================
    // PLAYERS / ROOM SIZE PANEL
    // =========================

    public void TogglePlayersPanel()
    {
        if (playersPanel == null)
        {
            Debug.LogWarning("Nie podpięto PlayersPanel w MultiplayerMenuManager.");
            return;
        }

        playersPanel.SetActive(!playersPanel.activeSelf);
    }

    public void OpenPlayersPanel()
    {
        if (playersPanel != null)
        {
            playersPanel.SetActive(true);
        }
    }

    public void ClosePlayersPanel()
    {
        if (playersPanel != null)
        {
            playersPanel.SetActive(false);
        }
    }

    /// <summary>
    /// The Select methods close the panel only when the limit was accepted, so a rejected choice
    /// leaves the panel open with the error status.
    /// </summary>
    public void Select1v1()
    {
        if (TrySetPlayerLimit(2))
        {
            ClosePlayersPanel();
        }
    }

    public void Select1v1v1()
    {
        if (TrySetPlayerLimit(3))
        {
            ClosePlayersPanel();
        }
    }

    public void Select1v1v1v1()
    {
        if (TrySetPlayerLimit(4))
        {
            ClosePlayersPanel();
        }
    }

    /// <summary>
    /// Ignores the result; the outcome is reported only through the status text.
    /// </summary>
    public void SetPlayerLimit(int totalPlayers)
    {
        TrySetPlayerLimit(totalPlayers);
    }

    private bool TrySetPlayerLimit(int totalPlayers)
    {
        if (totalPlayers < 2 || totalPlayers > 4)
        {
            SetStatus("Dozwolony limit graczy to 2, 3 albo 4.");
            return false;
        }

        // The limit is locked once a lobby exists or the network is running, because the lobby and
        // Relay allocation were already sized from it.
        if (hostLobby != null || (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening))
        {
            SetStatus("Nie można zmienić limitu po utworzeniu pokoju.");
            return false;
        }

        maxPlayers = totalPlayers;
        UpdatePlayerLimitText();
        SetStatus("Wybrano tryb: " + GetPlayerModeLabel(maxPlayers));
        return true;
    }

    private void UpdatePlayerLimitText()
    {
        if (playerLimitText != null)
        {
            playerLimitText.text = "Tryb: " + GetPlayerModeLabel(maxPlayers) + " (maks. " + maxPlayers + " graczy)";
        }
    }

    /// <summary>
    /// Labels the mode by player count, e.g. 3 gives "1v1v1"; any other count falls back to the
    /// number followed by a word.
    /// </summary>
    private string GetPlayerModeLabel(int playerCount)
    {
        switch (playerCount)
        {
            case 2:
                return "1v1";
            case 3:
                return "1v1v1";
            case 4:
                return "1v1v1v1";
            default:
                return playerCount + " graczy";
        }
    }

    // =========================
    // HOST
    // =========================

    public async void HostGame()
    {
        try
        {
            // Services are re-checked first, because Relay and Lobby calls need an initialized,
            // signed-in session.
            await InitializeUnityServices();

            UnityTransport transport = GetAndAssignTransport();
            if (transport == null)
                return;

            if (NetworkManager.Singleton.IsListening)
            {
                SetStatus("NetworkManager już działa.");
                return;
            }

            // Removes this player from any lobbies the service still lists for it before a new one
            // is created.
            await CleanupOldJoinedLobbies();

            // The host itself takes one slot, so Relay only needs connections for the others, e.g.
            // maxPlayers 4 gives 3.
            int maxConnections = maxPlayers - 1;

            SetStatus("Tworzenie Relay...");
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxConnections);
            relayJoinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

            if (string.IsNullOrWhiteSpace(relayJoinCode))
            {
                SetStatus("Relay zwrócił pusty kod.");
                return;
            }

            Debug.Log("HOST RELAY JOIN CODE: " + relayJoinCode);

            // Relay data must be on the transport before StartHost, or the host would listen on
            // the transport's own address instead of through Relay.
            transport.SetRelayServerData(
                AllocationUtils.ToRelayServerData(
                    allocation,
                    relayConnectionType
                )
            );

            SetStatus("Tworzenie lobby...");

            // The lobby is private, so it is reached only by its code; the three values are
            // member-visible, so only joined players can read the Relay code.
            var lobbyOptions = new CreateLobbyOptions
            {
                IsPrivate = true,
                Data = new System.Collections.Generic.Dictionary<string, DataObject>
                {
                    {
                        "relayJoinCode",
                        new DataObject(
                            DataObject.VisibilityOptions.Member,
                            relayJoinCode
                        )
                    },
                    {
                        "selectedLevel",
                        new DataObject(
                            DataObject.VisibilityOptions.Member,
                            selectedLevelName
                        )
                    },
                    {
                        "maxPlayers",
                        new DataObject(
                            DataObject.VisibilityOptions.Member,
                            maxPlayers.ToString()
                        )
                    }
                }
            };

            // The lobby is created before the host starts; if StartHost fails, it is deleted again
            // so no lobby points to a host that is not running.
            hostLobby = await LobbyService.Instance.CreateLobbyAsync("MarioRoom", maxPlayers, lobbyOptions);

            if (!NetworkManager.Singleton.StartHost())
            {
                SetStatus("Nie udało się uruchomić hosta.");
                await DeleteHostLobby();
                return;
            }

            if (lobbyCodeText != null)
            {
                lobbyCodeText.text = "Kod lobby: " + hostLobby.LobbyCode;
            }

            // Stops any earlier heartbeat so only one loop pings for the current lobby.
            if (heartbeatCoroutine != null)
            {
                StopCoroutine(heartbeatCoroutine);
            }

            heartbeatCoroutine = StartCoroutine(LobbyHeartbeatCoroutine());

            SetStatus("Host gotowy: " + GetPlayerModeLabel(maxPlayers) + ". Kod lobby: " + hostLobby.LobbyCode);

            Debug.Log("HOST LOBBY CODE: " + hostLobby.LobbyCode);
            Debug.Log("HOST STORED RELAY CODE IN LOBBY: " + relayJoinCode);
            Debug.Log("HOST RELAY CONNECTION TYPE: " + relayConnectionType);
        }
        catch (System.Exception e)
        {
            SetStatus("Błąd hosta: " + e.Message);
            Debug.LogException(e);

            // Any failure undoes both sides: the lobby is deleted and a started network session is
            // shut down.
            await DeleteHostLobby();

            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
            {
                NetworkManager.Singleton.Shutdown();
            }
        }
    }

    // =========================
    // CLIENT
    // =========================

    public async void JoinGame()
    {
        try
        {
            await InitializeUnityServices();

            UnityTransport transport = GetAndAssignTransport();
            if (transport == null)
                return;

            if (NetworkManager.Singleton.IsListening)
            {
                SetStatus("NetworkManager już działa. Najpierw się rozłącz.");
                return;
            }

            // The typed code is cleaned before use; input that is only separators, e.g. "--",
            // becomes empty and is rejected here.
            if (joinCodeInput == null || string.IsNullOrWhiteSpace(joinCodeInput.text))
            {
                SetStatus("Wpisz kod lobby.");
                return;
            }

            string lobbyCode = CleanLobbyCode(joinCodeInput.text);

            if (string.IsNullOrWhiteSpace(lobbyCode))
            {
                SetStatus("Kod lobby jest pusty albo niepoprawny.");
                return;
            }

            // Leaves stale lobbies first so that this player is not still registered elsewhere
            // when joining.
            await CleanupOldJoinedLobbies();

            SetStatus("Dołączanie do lobby...");

            joinedLobby = await LobbyService.Instance.JoinLobbyByCodeAsync(lobbyCode);

            if (joinedLobby == null)
            {
                SetStatus("Nie udało się pobrać lobby.");
                return;
            }

            if (joinedLobby.Data == null)
            {
                SetStatus("Lobby nie ma danych.");
                await CleanupJoinedLobbyAfterFailedJoin();
                return;
            }

            // Takes the host's limit only when present and numeric, clamped to 2..4; otherwise the
            // local value stays.
            if (joinedLobby.Data.ContainsKey("maxPlayers"))
            {
                int lobbyMaxPlayers;
                if (int.TryParse(joinedLobby.Data["maxPlayers"].Value, out lobbyMaxPlayers))
                {
                    maxPlayers = Mathf.Clamp(lobbyMaxPlayers, 2, 4);
                    UpdatePlayerLimitText();
                }
            }

            if (!joinedLobby.Data.ContainsKey("relayJoinCode"))
            {
                SetStatus("Lobby nie ma relayJoinCode.");
                await CleanupJoinedLobbyAfterFailedJoin();
                return;
            }

            // The stored Relay code goes through the same cleaning, which strips whitespace or
            // separators around it.
            string storedRelayCode = CleanLobbyCode(joinedLobby.Data["relayJoinCode"].Value);

            Debug.Log("CLIENT LOBBY CODE USED: " + lobbyCode);
            Debug.Log("CLIENT RELAY CODE FROM LOBBY: " + storedRelayCode);
            Debug.Log("CLIENT RELAY CONNECTION TYPE: " + relayConnectionType);

            if (string.IsNullOrWhiteSpace(storedRelayCode))
            {
                SetStatus("Relay code z lobby jest pusty.");
                await CleanupJoinedLobbyAfterFailedJoin();
                return;
            }

            SetStatus("Łączenie przez Relay...");

            // Joining the allocation gives the client's connection data, which must be on the
            // transport before StartClient.
            JoinAllocation joinAlloc = await RelayService.Instance.JoinAllocationAsync(storedRelayCode);

            transport.SetRelayServerData(
                AllocationUtils.ToRelayServerData(
                    joinAlloc,
                    relayConnectionType
                )
            );

            // Every failure after the lobby join removes the player from that lobby, so a failed
            // join does not leave the player occupying a slot.
            if (!NetworkManager.Singleton.StartClient())
            {
                SetStatus("Nie udało się uruchomić klienta.");
                await CleanupJoinedLobbyAfterFailedJoin();
                return;
            }

            SetStatus("Dołączono do pokoju " + GetPlayerModeLabel(maxPlayers) + ".");
        }
        catch (System.Exception e)
        {
            SetStatus("Błąd dołączania: " + e.Message);
            Debug.LogException(e);

            await CleanupJoinedLobbyAfterFailedJoin();

            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
            {
                NetworkManager.Singleton.Shutdown();
            }
        }
    }

    // =========================
    // LEVEL
    // =========================

    public async void SelectLevel(string levelSceneName)
    {
        // Empty names are rejected without changing the stored level.
        if (string.IsNullOrWhiteSpace(levelSceneName))
        {
            SetStatus("Nie wpisano nazwy levela.");
            return;
        }

        // The local choice is kept even if the lobby update below fails.
        selectedLevelName = levelSceneName;

        if (hostLobby != null)
        {
            try
            {
                // All three data keys are sent with current values, so the Relay code and limit
                // are rewritten unchanged next to the new level.
                var updateOptions = new UpdateLobbyOptions
                {
                    Data = new System.Collections.Generic.Dictionary<string, DataObject>
                    {
                        {
                            "relayJoinCode",
                            new DataObject(
                                DataObject.VisibilityOptions.Member,
                                relayJoinCode
                            )
                        },
                        {
                            "selectedLevel",
                            new DataObject(
                                DataObject.VisibilityOptions.Member,
                                selectedLevelName
                            )
                        },
                        {
                            "maxPlayers",
                            new DataObject(
                                DataObject.VisibilityOptions.Member,
                                maxPlayers.ToString()
                            )
                        }
                    }
                };

                // The returned lobby replaces the cached one so later updates and deletes use the
                // fresh copy.
                hostLobby = await LobbyService.Instance.UpdateLobbyAsync(hostLobby.Id, updateOptions);
            }
            catch (System.Exception e)
            {
                SetStatus("Nie udało się zmienić levela: " + e.Message);
                Debug.LogException(e);
            }
        }

        SetStatus("Wybrano mapę: " + selectedLevelName);
    }

    public void StartSelectedLevel()
    {
        if (NetworkManager.Singleton == null)
        {
            SetStatus("Brak NetworkManager na scenie.");
            return;
        }

        // Only the host may load, because the load below goes through Netcode's scene manager,
        // which is meant to bring connected clients along.
        if (!NetworkManager.Singleton.IsHost)
        {
            SetStatus("Tylko host może rozpocząć grę.");
            return;
        }

        if (string.IsNullOrWhiteSpace(selectedLevelName))
        {
            SetStatus("Nie wybrano mapy.");
            return;
        }

        // Resets the time scale in case the menu left the game paused, so the loaded level runs at
        // normal speed.
        Time.timeScale = 1f;

        NetworkManager.Singleton.SceneManager.LoadScene(
            selectedLevelName,
            UnityEngine.SceneManagement.LoadSceneMode.Single
        );
    }

    // =========================
    // DISCONNECT
    // =========================

    public async void LeaveMultiplayer()
    {
        await LeaveMultiplayerAsync();
    }

    /// <summary>
    /// Steps run in order: stop the heartbeat, delete an owned lobby, leave a joined lobby, then
    /// shut down networking.
    /// </summary>
    private async Task LeaveMultiplayerAsync()
    {
        try
        {
            if (heartbeatCoroutine != null)
            {
                StopCoroutine(heartbeatCoroutine);
                heartbeatCoroutine = null;
            }

            await DeleteHostLobby();

            if (joinedLobby != null)
            {
                // A lobby that the host already deleted must not keep this client connected.
                try
                {
                    // Failure to leave is only logged, so the network shutdown below still
                    // happens.
                    await RemoveCurrentPlayerFromLobby(joinedLobby.Id);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Nie udało się opuścić lobby: " + e.Message);
                }

                joinedLobby = null;
            }

            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
            {
                NetworkManager.Singleton.Shutdown();
            }

            SetStatus("Rozłączono multiplayer.");
        }
        catch (System.Exception e)
        {
            SetStatus("Błąd rozłączania: " + e.Message);
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// hostLobby is cleared even if deletion fails; that also ends the heartbeat loop, which runs
    /// only while hostLobby is set.
    /// </summary>
    private async Task DeleteHostLobby()
    {
        if (hostLobby == null)
            return;

        try
        {
            await LobbyService.Instance.DeleteLobbyAsync(hostLobby.Id);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Nie udało się usunąć host lobby: " + e.Message);
        }

        hostLobby = null;
    }

    /// <summary>
    /// Asks the service for every lobby id this player is still in and removes the player from
    /// each; one failure does not stop the rest.
    /// </summary>
    private async Task CleanupOldJoinedLobbies()
    {
        try
        {
            var joinedLobbies = await LobbyService.Instance.GetJoinedLobbiesAsync();

            foreach (string lobbyId in joinedLobbies)
            {
                try
                {
                    await RemoveCurrentPlayerFromLobby(lobbyId);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Nie udało się opuścić starego lobby: " + e.Message);
                }
            }

            // joinedLobby is reset only when the listing succeeded; if the listing throws, it
            // keeps its value.
            joinedLobby = null;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Nie udało się pobrać starych lobby: " + e.Message);
        }
    }

    private async Task CleanupJoinedLobbyAfterFailedJoin()
    {
        try
        {
            if (joinedLobby != null)
            {
                await RemoveCurrentPlayerFromLobby(joinedLobby.Id);
                joinedLobby = null;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Nie udało się usunąć gracza z lobby po błędzie: " + e.Message);
        }
    }

    /// <summary>
    /// Needs a signed-in player for its PlayerId; with no id or no sign-in it does nothing, and
    /// service errors go to the caller.
    /// </summary>
    private async Task RemoveCurrentPlayerFromLobby(string lobbyId)
    {
        if (string.IsNullOrWhiteSpace(lobbyId))
            return;

        if (!AuthenticationService.Instance.IsSignedIn)
            return;

        string playerId = AuthenticationService.Instance.PlayerId;
        await LobbyService.Instance.RemovePlayerAsync(lobbyId, playerId);
    }

    // =========================
    // HELPERS
    // =========================

    private UnityTransport GetAndAssignTransport()
    {
        if (NetworkManager.Singleton == null)
        {
            SetStatus("Brak NetworkManager na scenie!");
            return null;
        }

        UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();

        if (transport == null)
        {
            SetStatus("Brak UnityTransport na obiekcie NetworkManager!");
            return null;
        }

        // Assigns this transport to the network config so the Relay data set on it is what the
        // manager uses.
        NetworkManager.Singleton.NetworkConfig.NetworkTransport = transport;
        return transport;
    }

    /// <summary>
    /// Upper-cases the code and drops everything but A-Z and 0-9, e.g. " ab-12 cd " becomes
    /// "AB12CD"; null or blank gives an empty string.
    /// </summary>
    private string CleanLobbyCode(string rawCode)
    {
        if (string.IsNullOrWhiteSpace(rawCode))
            return "";

        return Regex.Replace(
            rawCode.Trim().ToUpper(),
            "[^A-Z0-9]",
            ""
        );
    }

    /// <summary>
    /// Pings every 15 seconds of real time, so a paused time scale does not stop it; the ping task
    /// is not awaited.
    /// </summary>
    private IEnumerator LobbyHeartbeatCoroutine()
    {
        while (hostLobby != null)
        {
            LobbyService.Instance.SendHeartbeatPingAsync(hostLobby.Id);
            yield return new WaitForSecondsRealtime(15f);
        }
    }

    /// <summary>
    /// Messages go both to the optional status label and to the log.
    /// </summary>
    private void SetStatus(string message)
    {
        if (statusText != null)
        {
            statusText.text = message;
        }

        Debug.Log(message);
    }

    /// <summary>
    /// Quitting runs the same leave path, deleting or leaving lobbies and shutting down networking.
    /// </summary>
    private async void OnApplicationQuit()
    {
        await LeaveMultiplayerAsync();
    }
}
