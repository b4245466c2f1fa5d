/*
 * Runs a shared level session over Netcode: the server owns the team coin count and the finished
 * flag as network variables, and every peer mirrors them into the coin label and the finish panel
 * through change callbacks. After spawn the server waits two frames, then moves each connected
 * player to a spawn point chosen by its place in the connected-client list. When there are fewer
 * points than players, it spreads everyone in a row around the first point. FinishLevel freezes
 * players on the server and sends the final count to clients, which add it once to CoinBank. Menu
 * and restart requests from clients go through server RPCs, so the server drives everyone's scene
 * change.
 */
using System.Collections;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NetworkLevelGameManager : NetworkBehaviour
{
    [Header("Spawn Points")]
    [SerializeField] private Transform[] spawnPoints;

    [Tooltip("Odstęp używany, gdy mapa ma mniej punktów startowych niż graczy.")]
    [SerializeField] private float fallbackSpawnSpacing = 1.5f;

    [Header("UI")]
    [SerializeField] private TMP_Text coinsText;
    [SerializeField] private GameObject finishPanel;
    [SerializeField] private TMP_Text finishCoinsText;

    [Header("Scenes")]
    [SerializeField] private string menuSceneName = "Menu";

    /// <summary>
    /// Only the server writes this. Clients get the value and the OnCoinsChanged callback when it
    /// replicates.
    /// </summary>
    private NetworkVariable<int> totalCoins = new NetworkVariable<int>(
        0,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);

    /// <summary>
    /// Blocks AddTeamCoins and FinishLevel after the level ends. Start and OnNetworkSpawn also read
    /// it, so a peer that spawns after the finish still shows the panel.
    /// </summary>
    private NetworkVariable<bool> levelFinished = new NetworkVariable<bool>(
        false,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);

    public static NetworkLevelGameManager Instance { get; private set; }

    public bool IsLevelFinished => levelFinished.Value;

    /// <summary>
    /// This flag is kept per peer, so the finish reward goes into CoinBank at most once per run.
    /// ResetLevelUiClientRpc clears it for the next run.
    /// </summary>
    private bool localCoinsSaved;

    private void Awake()
    {
        // Whichever manager ran Awake last becomes the instance, so the manager of a reloaded
        // scene replaces the old one.
        Instance = this;
    }

    private void Start()
    {
        Time.timeScale = 1f;

        // OnNetworkSpawn can run first for a scene object, so a level that already finished keeps
        // its panel.
        if (finishPanel != null)
        {
            finishPanel.SetActive(levelFinished.Value);
        }
    }

    public override void OnNetworkSpawn()
    {
        // Both subscriptions are removed in OnNetworkDespawn, so the UI callbacks stop once the
        // object despawns.
        totalCoins.OnValueChanged += OnCoinsChanged;
        levelFinished.OnValueChanged += OnLevelFinishedChanged;

        // The callbacks fire only on later changes, so the current values are applied here once.
        UpdateCoinsText(totalCoins.Value);

        if (finishPanel != null)
        {
            finishPanel.SetActive(levelFinished.Value);
        }

        if (IsServer)
        {
            // Only the server places players.
            StartCoroutine(PlacePlayersAfterSceneLoad());
        }
    }

    public override void OnNetworkDespawn()
    {
        totalCoins.OnValueChanged -= OnCoinsChanged;
        levelFinished.OnValueChanged -= OnLevelFinishedChanged;
    }

    /// <summary>
    /// Takes effect on the next call to GetSpawnPosition. Players already placed do not move.
    /// </summary>
    public void SetSpawnPoints(Transform[] newSpawnPoints)
    {
        spawnPoints = newSpawnPoints;
    }

    public void RespawnAllPlayersToSpawnPoints()
    {
        // Clients, and any call made while no NetworkManager exists, do nothing.
        if (!IsServer || NetworkManager.Singleton == null)
        {
            return;
        }

        foreach (NetworkClient client in NetworkManager.Singleton.ConnectedClientsList)
        {
            if (client.PlayerObject == null)
            {
                continue;
            }

            NetworkPlayerRespawn respawn = client.PlayerObject.GetComponent<NetworkPlayerRespawn>();

            if (respawn != null)
            {
                // Player objects outlive a level reload, so the new spawn also clears last run's
                // checkpoint.
                Vector3 spawnPosition = GetSpawnPosition(client.ClientId);
                respawn.SetInitialSpawn(spawnPosition);
                respawn.RespawnTo(spawnPosition);
            }
        }
    }

    private IEnumerator PlacePlayersAfterSceneLoad()
    {
        // Jedno przeczekanie klatki nie zawsze wystarczy przy ładowaniu sceny i spawnie NetworkObject.
        yield return null;
        yield return null;

        RespawnAllPlayersToSpawnPoints();
    }

    /// <summary>
    /// Returns Vector3.zero when no spawn points are set.
    /// </summary>
    public Vector3 GetSpawnPosition(ulong clientId)
    {
        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            return Vector3.zero;
        }

        int playerIndex = GetConnectedPlayerIndex(clientId);
        int playerCount = GetConnectedPlayerCount();

        // A player gets its own point only when there are at least as many points as players.
        // Otherwise every player goes into the fallback row, even one whose index has a point.
        if (spawnPoints.Length >= playerCount && playerIndex < spawnPoints.Length)
        {
            return spawnPoints[playerIndex].position;
        }

        // Zabezpieczenie: gdy punktów startowych jest mniej niż graczy, nie stawiaj wszystkich w tym samym miejscu.
        Vector3 basePosition = spawnPoints[0].position;

        // Centres the row on point 0. Example: with 3 players, indices 0, 1 and 2 get offsets -1,
        // 0 and +1. With the default spacing of 1.5, they land 1.5 left of point 0, on it, and 1.5
        // right of it.
        float horizontalOffset = playerIndex - ((playerCount - 1) * 0.5f);

        return basePosition + Vector3.right * horizontalOffset * fallbackSpawnSpacing;
    }

    /// <summary>
    /// Uses the client's position in ConnectedClientsList, so an index can shift when another
    /// client leaves. An unknown id, or a missing NetworkManager, gives index 0.
    /// </summary>
    private int GetConnectedPlayerIndex(ulong clientId)
    {
        if (NetworkManager.Singleton == null)
        {
            return 0;
        }

        for (int i = 0; i < NetworkManager.Singleton.ConnectedClientsList.Count; i++)
        {
            if (NetworkManager.Singleton.ConnectedClientsList[i].ClientId == clientId)
            {
                return i;
            }
        }

        return 0;
    }

    private int GetConnectedPlayerCount()
    {
        if (NetworkManager.Singleton == null)
        {
            return 1;
        }

        // Never below 1, so the centring offset always comes from a count of at least one.
        return Mathf.Max(1, NetworkManager.Singleton.ConnectedClientsList.Count);
    }

    public void AddTeamCoins(int amount)
    {
        // Coins are ignored on clients and after the finish, so the final count stays fixed.
        if (!IsServer || levelFinished.Value)
        {
            return;
        }

        totalCoins.Value += amount;
    }

    public void FinishLevel()
    {
        if (!IsServer || levelFinished.Value)
        {
            return;
        }

        // Setting the flag makes any later call return early, so players are stopped and the
        // reward RPC is sent once per run.
        levelFinished.Value = true;

        StopAllPlayersOnServer();
        // The count travels as a parameter, so each client shows and saves the value from the
        // moment of finishing.
        ShowFinishPanelClientRpc(totalCoins.Value);
    }

    /// <summary>
    /// On the server, stops each player's movement script and zeroes its Rigidbody2D velocity. A
    /// player missing either component skips only that step.
    /// </summary>
    private void StopAllPlayersOnServer()
    {
        if (NetworkManager.Singleton == null)
        {
            return;
        }

        foreach (NetworkClient client in NetworkManager.Singleton.ConnectedClientsList)
        {
            if (client.PlayerObject == null)
            {
                continue;
            }

            NetworkPlayerMovement2D movement = client.PlayerObject.GetComponent<NetworkPlayerMovement2D>();

            if (movement != null)
            {
                movement.StopMovementOnServer();
            }

            Rigidbody2D rb = client.PlayerObject.GetComponent<Rigidbody2D>();

            if (rb != null)
            {
                SetVelocity(rb, Vector2.zero);
            }
        }
    }

    private void OnCoinsChanged(int oldValue, int newValue)
    {
        UpdateCoinsText(newValue);
    }

    private void OnLevelFinishedChanged(bool oldValue, bool newValue)
    {
        // Only the change to true acts here. The panel is hidden on restart by
        // ResetLevelUiClientRpc.
        if (newValue && finishPanel != null)
        {
            finishPanel.SetActive(true);
            // Moving the panel to last sibling draws it above the other UI under the same parent.
            finishPanel.transform.SetAsLastSibling();
        }
    }

    private void UpdateCoinsText(int coins)
    {
        if (coinsText != null)
        {
            coinsText.text = "Monety: " + coins;
        }
    }

    [ClientRpc]
    private void ShowFinishPanelClientRpc(int coins)
    {
        // Both this RPC and OnLevelFinishedChanged show the panel, but only this RPC pays out. The
        // flag stops a second deposit on this peer.
        if (!localCoinsSaved)
        {
            CoinBank.AddCoins(coins);
            localCoinsSaved = true;
        }

        Time.timeScale = 1f;

        if (finishPanel != null)
        {
            finishPanel.SetActive(true);
            finishPanel.transform.SetAsLastSibling();
        }

        if (finishCoinsText != null)
        {
            finishCoinsText.text =
                "Zebrane monety: " + coins +
                "\nRazem monet: " + CoinBank.TotalCoins;
        }
    }

    public void GoToMenu()
    {
        Time.timeScale = 1f;

        if (NetworkManager.Singleton == null)
        {
            // Without a NetworkManager, this only loads the menu locally.
            SceneManager.LoadScene(menuSceneName);
            return;
        }

        // A host broadcasts right away. A client asks the server, which then broadcasts to
        // everyone.
        if (IsHost)
        {
            SendEveryoneToMenuClientRpc();
        }
        else
        {
            RequestGoToMenuServerRpc();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void RequestGoToMenuServerRpc()
    {
        SendEveryoneToMenuClientRpc();
    }

    [ClientRpc]
    private void SendEveryoneToMenuClientRpc()
    {
        StartCoroutine(LeaveToMenuRoutine());
    }

    /// <summary>
    /// Waits one frame, shuts networking down if it is still running, waits another frame, then
    /// loads the menu with Unity's own scene manager.
    /// </summary>
    private IEnumerator LeaveToMenuRoutine()
    {
        Time.timeScale = 1f;

        yield return null;

        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
        {
            NetworkManager.Singleton.Shutdown();
        }

        yield return null;

        SceneManager.LoadScene(menuSceneName);
    }

    public void RestartLevel()
    {
        Time.timeScale = 1f;

        // The host restarts at once. A client sends RequestRestartServerRpc, and the server then
        // does the same.
        if (IsHost)
        {
            RestartLevelForEveryone();
        }
        else
        {
            RequestRestartServerRpc();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void RequestRestartServerRpc()
    {
        RestartLevelForEveryone();
    }

    private void RestartLevelForEveryone()
    {
        if (!IsServer)
        {
            return;
        }

        // Clears the run state on the server first. Then the active scene is reloaded for all
        // clients through the Netcode scene manager, which only the server may drive.
        levelFinished.Value = false;
        totalCoins.Value = 0;

        localCoinsSaved = false;

        ResetLevelUiClientRpc();

        NetworkManager.Singleton.SceneManager.LoadScene(
            SceneManager.GetActiveScene().name,
            LoadSceneMode.Single);
    }

    [ClientRpc]
    private void ResetLevelUiClientRpc()
    {
        Time.timeScale = 1f;

        // Lets the next finish deposit coins again on this peer.
        localCoinsSaved = false;

        if (finishPanel != null)
        {
            finishPanel.SetActive(false);
        }
    }

    private void SetVelocity(Rigidbody2D rb, Vector2 velocity)
    {
        rb.linearVelocity = velocity;
    }
}
