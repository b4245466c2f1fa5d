/*
 * Pause menu driven by the Escape key and UI buttons: pausing shows the panel and sets
 * Time.timeScale to 0, and resuming hides it and restores 1. Leaving for the menu or restarting
 * also restores 1 first, since timeScale is global and carries into the next scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class PauseMenu : MonoBehaviour
{
    [Header("Pause UI")]
    [SerializeField] private GameObject pausePanel;

    [Header("Optional")]
    [SerializeField] private GameObject finishPanel; // np. TouchedFlag

    [Header("Scenes")]
    [SerializeField] private string menuSceneName = "Menu";

    private bool isPaused;

    private void Start()
    {
        // Clears a zero scale that a previous scene could have left behind.
        Time.timeScale = 1f;

        if (pausePanel != null)
            pausePanel.SetActive(false);
    }

    private void Update()
    {
        Keyboard keyboard = Keyboard.current;

        if (keyboard == null)
            return;

        // Update keeps running while timeScale is 0, so Escape can also unpause.
        if (keyboard.escapeKey.wasPressedThisFrame)
        {
            // Jeśli ukończono poziom, nie otwieramy pauzy.
            if (finishPanel != null && finishPanel.activeSelf)
                return;

            TogglePause();
        }
    }

    public void TogglePause()
    {
        if (isPaused)
            ResumeGame();
        else
            PauseGame();
    }

    public void PauseGame()
    {
        isPaused = true;

        if (pausePanel != null)
            pausePanel.SetActive(true);

        // Stops FixedUpdate and scaled time until ResumeGame, GoToMenu or RestartLevel sets it
        // back to 1.
        Time.timeScale = 0f;
    }

    public void ResumeGame()
    {
        isPaused = false;

        if (pausePanel != null)
            pausePanel.SetActive(false);

        Time.timeScale = 1f;
    }

    public void GoToMenu()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene(menuSceneName);
    }

    public void RestartLevel()
    {
        Time.timeScale = 1f;

        // Restart obecnej sceny po Build Index.
        // Działa, o ile obecna scena jest ustawiona jako poziom w Build Settings.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
