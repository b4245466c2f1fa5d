/*
 * Controls one custom level on the current scene. Start resets the time scale, hides the finish
 * panel and builds the level from the stored selection. Building clears earlier tiles and objects,
 * builds new ones, zeroes the player's coins and sets the respawn point from the builder's spawn
 * or from the player's own position. Other components reach it through the static Instance to
 * respawn the player, set checkpoints or finish the level. Finishing banks the coins, shows a
 * summary and pauses time until GoToMenu or RestartLevel reloads a scene with time running again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Runtime controller for one custom level directly on the Main scene.
/// No SessionManager, no second Main scene, no stacked objects.
/// </summary>
public class CustomSingleLevelRuntime : MonoBehaviour
{
    public static CustomSingleLevelRuntime Instance { get; private set; }

    [Header("Builder")]
    [SerializeField] private CustomLevelBuilder levelBuilder;

    [Header("Player")]
    [SerializeField] private Transform player;

    [Header("UI")]
    [SerializeField] private GameObject finishPanel;
    [SerializeField] private TMP_Text finishText;

    [Header("Scenes")]
    [SerializeField] private string menuSceneName = "Menu";

    private Transform initialSpawnPoint;
    private Vector3 currentRespawnPosition;
    /// <summary>
    /// Stays false until a spawn or checkpoint is set, and RespawnPlayer does nothing before then.
    /// </summary>
    private bool hasRespawnPosition;
    private bool levelFinished;

    private void Awake()
    {
        // Each Awake overwrites the static reference, so the last runtime created is the one other
        // scripts reach.
        Instance = this;
    }

    private void Start()
    {
        Time.timeScale = 1f;

        if (finishPanel != null)
            finishPanel.SetActive(false);

        LoadAndBuildLevel();
    }

    public void LoadAndBuildLevel()
    {
        CustomLevelData level = CustomLevelStorage.LoadSelectedLevel();

        if (levelBuilder == null)
        {
            Debug.LogWarning("Brak CustomLevelBuilder.");
            return;
        }

        // Clearing first keeps earlier built objects from piling up when this is called again.
        levelBuilder.ClearBuiltLevel();
        levelBuilder.BuildStaticTiles(level);
        initialSpawnPoint = levelBuilder.BuildSingleLevelObjects(level);

        ResetPlayerCoins();

        if (initialSpawnPoint != null)
            SetInitialSpawn(initialSpawnPoint.position);
        else if (player != null)
            SetInitialSpawn(player.position);

        if (player != null)
            RespawnPlayer(player.gameObject);
    }

    private void ResetPlayerCoins()
    {
        PlayerCoins playerCoins = player != null ? player.GetComponent<PlayerCoins>() : null;

        if (playerCoins != null)
            playerCoins.ResetCoins();
    }

    public void SetInitialSpawn(Vector3 position)
    {
        currentRespawnPosition = position;
        hasRespawnPosition = true;
    }

    /// <summary>
    /// Has the same effect as SetInitialSpawn: the latest call to either one decides where the
    /// player returns.
    /// </summary>
    public void SetCheckpoint(Vector3 position)
    {
        currentRespawnPosition = position;
        hasRespawnPosition = true;
    }

    public void RespawnPlayer(GameObject playerObject)
    {
        if (playerObject == null || !hasRespawnPosition)
            return;

        Rigidbody2D playerRb = playerObject.GetComponent<Rigidbody2D>();

        playerObject.transform.position = currentRespawnPosition;

        if (playerRb != null)
        {
            playerRb.linearVelocity = Vector2.zero;
            playerRb.angularVelocity = 0f;
        }
    }

    public void FinishLevel()
    {
        if (levelFinished)
            return;

        levelFinished = true;

        PlayerCoins playerCoins = player != null ? player.GetComponent<PlayerCoins>() : null;
        int collected = playerCoins != null ? playerCoins.Coins : 0;

        CoinBank.AddCoins(collected);

        if (finishText != null)
        {
            finishText.text =
                "Zebrane monety: " + collected +
                "\nRazem monet: " + CoinBank.TotalCoins;
        }

        if (finishPanel != null)
        {
            finishPanel.SetActive(true);
            // Moving the panel to the last position under its parent draws it above its sibling
            // UI.
            finishPanel.transform.SetAsLastSibling();
        }

        // A time scale of zero stops physics and scaled updates, so the level halts while the
        // finish panel is shown.
        Time.timeScale = 0f;
    }

    public void GoToMenu()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene(menuSceneName);
    }

    public void RestartLevel()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
