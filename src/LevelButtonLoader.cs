/*
 * Loads the scene named in levelSceneName when LoadLevel is called; a blank or whitespace name
 * only logs a warning.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelButtonLoader : MonoBehaviour
{
    [Header("Level Scene")]
    [SerializeField] private string levelSceneName;

    public void LoadLevel()
    {
        if (string.IsNullOrWhiteSpace(levelSceneName))
        {
            Debug.LogWarning("Nie wpisano nazwy sceny levelu w LevelButtonLoader!");
            return;
        }

        // Restores normal time in case a previous screen left the game paused.
        Time.timeScale = 1f;
        SceneManager.LoadScene(levelSceneName);
    }
}
