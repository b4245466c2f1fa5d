// The host's part: loads the scene named by the first argument (default "Menu"), runs frames and
// prints the texts that the scene holds, marking those on a hidden panel.
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Scenes.Install();
            SceneManager.LoadScene(args.Length > 0 ? args[0] : Scenes.Menu);
            Engine.Step(5);

            Debug.Log("Scena: " + SceneManager.GetActiveScene().name);

            foreach (TMP_Text text in Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
            {
                if (!string.IsNullOrEmpty(text.text))
                    Debug.Log(text.name + ": " + text.text + (text.gameObject.activeInHierarchy ? "" : "  [ukryty panel]"));
            }
        }
    }
}
