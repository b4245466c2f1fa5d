/*
 * Shows and hides a local pause panel when Escape is pressed, and routes restart and leave-to-menu
 * actions through the network session. isPaused is the only pause state, and it only drives the
 * panel: game time is not stopped. A restart is done on the server, which first hides every
 * client's pause panel and then reloads the active scene through the Netcode scene manager.
 * Leaving for the menu shuts down networking before loading the menu scene; the host makes every
 * client do this, while a client only removes itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Unity.Netcode;

[RequireComponent(typeof(NetworkObject))]
public class NetworkPauseMenu : NetworkBehaviour
{
    [Header("UI")]
    [SerializeField] private GameObject pausePanel;
    [SerializeField] private GameObject finishPanel;

    [Header("Scenes")]
    [SerializeField] private string menuSceneName = "Menu";

    [Header("Options")]
    [SerializeField] private bool allowClientRestartRequest = true;

    private bool isPaused = false;

    private void Start()
    {
        HidePausePanel();
    }

    private void Update()
    {
        // Escape is ignored while the finish panel is showing, so the pause panel cannot open over
        // the end-of-level screen.
        if (WasEscapePressed())
        {
            if (finishPanel != null && finishPanel.activeSelf)
            {
                return;
            }

            TogglePause();
        }
    }

    public void TogglePause()
    {
        if (isPaused)
        {
            ResumeGame();
        }
        else
        {
            OpenPauseMenu();
        }
    }

    public void OpenPauseMenu()
    {
        isPaused = true;

        if (pausePanel != null)
        {
            pausePanel.SetActive(true);
        }
    }

    public void ResumeGame()
    {
        isPaused = false;
        HidePausePanel();
    }

    /// <summary>
    /// The local panel is closed first, whatever happens next, and without a NetworkManager nothing
    /// is restarted.
    /// </summary>
    public void RestartLevel()
    {
        ResumeGame();

        if (NetworkManager.Singleton == null)
        {
            return;
        }

        if (IsHost)
        {
            RestartLevelForEveryone();
        }
        else
        {
            if (allowClientRestartRequest)
            {
                RequestRestartServerRpc();
            }
            else
            {
                Debug.LogWarning("Tylko host może restartować level.");
            }
        }
    }

    /// <summary>
    /// RequireOwnership = false lets any client call this on this object, not only its owner.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void RequestRestartServerRpc()
    {
        RestartLevelForEveryone();
    }

    /// <summary>
    /// Both the host path and the client request end here, and only the server reloads. The
    /// ClientRpc is sent before the load so that every client's pause panel is reset. The active
    /// scene is loaded again by name in Single mode.
    /// </summary>
    private void RestartLevelForEveryone()
    {
        if (!IsServer)
        {
            return;
        }

        ResetPauseUiClientRpc();

        NetworkManager.Singleton.SceneManager.LoadScene(
            SceneManager.GetActiveScene().name,
            LoadSceneMode.Single
        );
    }

    /// <summary>
    /// Without a NetworkManager the menu loads directly. On the host, the ClientRpc also runs on
    /// the host itself, so everyone, host included, runs the leave routine.
    /// </summary>
    public void GoToMenu()
    {
        ResumeGame();

        if (NetworkManager.Singleton == null)
        {
            SceneManager.LoadScene(menuSceneName);
            return;
        }

        if (IsHost)
        {
            SendEveryoneToMenuClientRpc();
        }
        else
        {
            StartCoroutine(LeaveToMenuRoutine());
        }
    }

    [ClientRpc]
    private void SendEveryoneToMenuClientRpc()
    {
        StartCoroutine(LeaveToMenuRoutine());
    }

    [ClientRpc]
    private void ResetPauseUiClientRpc()
    {
        Time.timeScale = 1f;
        HidePausePanel();
    }

    /// <summary>
    /// Each yield waits one frame, so the UI is hidden, then networking is shut down, then the menu
    /// scene loads. Shutdown(false) does not discard queued network messages.
    /// </summary>
    private IEnumerator LeaveToMenuRoutine()
    {
        Time.timeScale = 1f;
        HidePausePanel();

        yield return null;

        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
        {
            NetworkManager.Singleton.Shutdown(false);
        }

        yield return null;

        SceneManager.LoadScene(menuSceneName);
    }

    /// <summary>
    /// Clearing isPaused here keeps the flag in step with the hidden panel when Start or the RPCs
    /// call this directly.
    /// </summary>
    private void HidePausePanel()
    {
        isPaused = false;

        if (pausePanel != null)
        {
            pausePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Checks both the Input System keyboard and the legacy Input manager, and either one counts as
    /// a press.
    /// </summary>
    private bool WasEscapePressed()
    {
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            return true;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            return true;
        }

        return false;
    }
}
