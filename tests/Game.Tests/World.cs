using System;
using System.IO;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Drives the example's scenes as a player would: a clean world, keys, clicks, contacts and
    /// frames. PlayerPrefs are kept in a temporary file.
    /// </summary>
    public static class World
    {
        static World()
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_PATH", Path.Combine(folder, "PlayerPrefs.json"));
        }

        public static void Start(string scene)
        {
            Engine.Reset();
            PlayerPrefs.DeleteAll();
            Scenes.Install();
            Load(scene);
        }

        /// <summary>
        /// Runs the frame in which the load happens and the next, in which Start runs.
        /// </summary>
        public static void Load(string scene)
        {
            SceneManager.LoadScene(scene);
            Engine.Step(2);
        }

        public static string Scene => SceneManager.GetActiveScene().name;

        public static GameObject Named(string name)
        {
            return UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID)
                .First(transform => transform.name == name).gameObject;
        }

        public static T Get<T>(string name) where T : Component
        {
            return Named(name).GetComponent<T>();
        }

        public static T Get<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID).First();
        }

        public static string Text(string name)
        {
            return Get<TMP_Text>(name).text;
        }

        /// <summary>
        /// A frame with the key down, then a frame with it up.
        /// </summary>
        public static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            Engine.Step();
            Input.SetKey(key, false);
            Engine.Step();
        }

        public static void Hold(KeyCode key, int frames)
        {
            Input.SetKey(key, true);
            Engine.Step(frames);
            Input.SetKey(key, false);
        }

        public static void Trigger(GameObject target, GameObject other)
        {
            target.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());
        }

        public static void Collide(GameObject target, GameObject other)
        {
            target.SendMessage("OnCollisionEnter2D", new Collision2D(other.GetComponent<Collider2D>()));
        }

        /// <summary>
        /// What the console gets while the action runs.
        /// </summary>
        public static string Console(Action action)
        {
            TextWriter original = System.Console.Out;
            StringWriter captured = new StringWriter();
            System.Console.SetOut(captured);

            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(original);
            }

            return captured.ToString();
        }
    }
}
