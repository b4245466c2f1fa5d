/*
 * Ends a level when an object with PlayerCoins enters this trigger: it adds the player's coins to
 * CoinBank once, shows the result panel and freezes the game with Time.timeScale 0. Start and both
 * navigation methods set timeScale back to 1, because the value is global and would otherwise stay
 * frozen in the next scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelFinish : MonoBehaviour
{
    [Header("Finish UI")]
    [SerializeField] private GameObject finishPanel;
    [SerializeField] private TextMeshProUGUI coinsResultText;

    [Header("Scenes")]
    [SerializeField] private string menuSceneName = "Menu";

    private bool levelFinished = false;

    private void Start()
    {
        Time.timeScale = 1f;

        if (finishPanel != null)
            finishPanel.SetActive(false);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Stops later trigger contacts from adding the coins again.
        if (levelFinished)
            return;

        // Searching parents also accepts colliders on the player's child objects.
        PlayerCoins player = other.GetComponentInParent<PlayerCoins>();

        if (player != null)
        {
            FinishLevel(player.Coins);
        }
    }

    private void FinishLevel(int levelCoins)
    {
        levelFinished = true;

        CoinBank.AddCoins(levelCoins);

        if (coinsResultText != null)
        {
            coinsResultText.text =
                "Zebrane monety: " + levelCoins +
                "\nRazem monet: " + CoinBank.TotalCoins;
        }

        if (finishPanel != null)
            finishPanel.SetActive(true);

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
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
