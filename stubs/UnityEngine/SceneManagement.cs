// Stand-in of UnityEngine.SceneManagement. A load happens at the end of the frame: every scene object
// not kept by DontDestroyOnLoad goes, the active scene changes and sceneLoaded is raised; the host
// builds the new scene's objects from that event. The host names the build's scenes with
// SetBuildSettings.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        private static readonly List<string> buildScenes = new List<string>();
        private static Scene activeScene = new Scene("", -1);
        private static int pendingIndex = -1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Called after sceneLoaded and the new objects' Awake; Netcode spawns the scene's objects
        /// here after a networked load.
        /// </summary>
        internal static event System.Action<Scene> afterSceneLoaded;

        public static void SetBuildSettings(params string[] sceneNames)
        {
            buildScenes.Clear();
            buildScenes.AddRange(sceneNames);
        }

        public static Scene GetActiveScene()
        {
            return activeScene;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            int index = buildScenes.IndexOf(sceneName);

            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }

            // The mode is ignored: every load replaces the scene and raises sceneLoaded with
            // Single. In Unity, Additive keeps the scenes already loaded.
            pendingIndex = index;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= buildScenes.Count)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex + ".");
                return;
            }

            pendingIndex = sceneBuildIndex;
        }

        internal static void ProcessPendingLoad()
        {
            if (pendingIndex < 0)
                return;

            int index = pendingIndex;
            pendingIndex = -1;

            foreach (GameObject gameObject in new List<GameObject>(Engine.SceneObjects))
            {
                if (!gameObject.destroyed && gameObject.transform.parent == null && !KeptOnLoad(gameObject))
                    Engine.DestroyNow(gameObject);
            }

            activeScene = new Scene(buildScenes[index], index);

            Engine.BeginDeferral();

            try
            {
                sceneLoaded?.Invoke(activeScene, LoadSceneMode.Single);
            }
            finally
            {
                Engine.EndDeferral();
            }

            afterSceneLoaded?.Invoke(activeScene);
        }

        private static bool KeptOnLoad(GameObject root)
        {
            return root.keptOnLoad || Unity.Netcode.NetworkObject.KeptOnLoad(root);
        }

        internal static void Reset()
        {
            buildScenes.Clear();
            activeScene = new Scene("", -1);
            pendingIndex = -1;
            sceneLoaded = null;
            afterSceneLoaded = null;
        }
    }
}
