// Stand-in of the Unity player loop: one static world of scene objects, the lifecycle called by
// reflection as Unity does, the frame step, coroutines and deferred destroys. The host (example/ and
// the tests) drives it with Reset, Step and CreateAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// The length of one frame in unscaled seconds; a frame runs one FixedUpdate unless the
        /// time scale is 0.
        /// </summary>
        public const float FrameLength = 0.02f;

        private const BindingFlags MethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        private static readonly List<Component> deferredAwake = new List<Component>();
        private static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        private static int deferDepth;

        /// <summary>
        /// A clean world: every scene object gone (and so equal to null), time, input, scenes,
        /// network and services back to their start. PlayerPrefs are left to PlayerPrefs.DeleteAll.
        /// </summary>
        public static void Reset()
        {
            // Objects are only marked destroyed here, with no OnDisable or OnDestroy messages,
            // unlike a scene unload in Unity.
            foreach (GameObject gameObject in sceneObjects.ToArray())
                MarkDestroyed(gameObject);

            sceneObjects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            deferredAwake.Clear();
            deferDepth = 0;
            Time.Reset();
            Input.Reset();
            SceneManagement.SceneManager.Reset();
            EventSystems.EventSystem.current = null;
            Unity.Netcode.NetworkManager.ResetStandIn();
            Unity.Services.Core.UnityServices.ResetStandIn();
        }

        /// <summary>
        /// A GameObject kept as an asset, outside the scene: a prefab. It gets no lifecycle, is not
        /// found by Find and outlives scene loads; children parented to it become part of it.
        /// </summary>
        public static GameObject CreateAsset(string name)
        {
            return new GameObject(name, true);
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                Frame();
        }

        private static void Frame()
        {
            Time.BeginFrame();

            // Behaviours run in scene-registration and component order; Unity's Script Execution
            // Order settings have no effect here.
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.started || !behaviour.awoken || !IsRunning(behaviour))
                    continue;

                behaviour.started = true;
                Invoke(behaviour, "Start", null);
            }

            // Exactly one FixedUpdate runs per frame whenever time runs, at any time scale; Unity
            // instead runs as many fixed steps as the scaled time has built up, which may be none
            // or several.
            if (Time.timeScale > 0f)
                CallRunning("FixedUpdate");

            CallRunning("Update");
            StepCoroutines();
            CallRunning("LateUpdate");
            ProcessDestroys();
            SceneManagement.SceneManager.ProcessPendingLoad();
            Input.EndFrame();
        }

        private static void CallRunning(string methodName)
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.started && IsRunning(behaviour))
                    Invoke(behaviour, methodName, null);
            }
        }

        private static bool IsRunning(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.IsLive;
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

            foreach (GameObject gameObject in sceneObjects.ToArray())
            {
                if (gameObject.IsLive)
                    behaviours.AddRange(gameObject.components.OfType<MonoBehaviour>());
            }

            return behaviours;
        }

        internal static void Register(GameObject gameObject)
        {
            sceneObjects.Add(gameObject);
        }

        internal static void RegisterTree(GameObject root)
        {
            sceneObjects.Add(root);

            foreach (Transform child in root.transform.children)
                RegisterTree(child.gameObject);
        }

        internal static void MakeAsset(GameObject root)
        {
            root.isAsset = true;
            sceneObjects.Remove(root);

            foreach (Transform child in root.transform.children)
                MakeAsset(child.gameObject);
        }

        internal static int RootIndex(GameObject gameObject)
        {
            return sceneObjects.Where(candidate => candidate.transform.parent == null).ToList().IndexOf(gameObject);
        }

        internal static List<Component> TreeComponents(GameObject root)
        {
            List<Component> components = new List<Component>(root.components);

            foreach (Transform child in root.transform.children)
                components.AddRange(TreeComponents(child.gameObject));

            return components;
        }

        internal static T[] FindComponents<T>(bool includeInactive)
        {
            List<T> found = new List<T>();

            foreach (GameObject gameObject in sceneObjects)
            {
                if (!gameObject.destroyed && (includeInactive || gameObject.activeInHierarchy))
                    found.AddRange(gameObject.components.OfType<T>());
            }

            return found.ToArray();
        }

        internal static IEnumerable<GameObject> SceneObjects => sceneObjects;

        /// <summary>
        /// While the host builds a loaded scene, Awake and OnEnable wait until all of its objects
        /// and fields are in place, as they do when Unity deserializes a scene.
        /// </summary>
        internal static void BeginDeferral()
        {
            deferDepth++;
        }

        internal static void EndDeferral()
        {
            deferDepth--;

            if (deferDepth > 0)
                return;

            List<Component> pending = new List<Component>(deferredAwake);
            deferredAwake.Clear();
            Awaken(pending);
        }

        internal static void Awaken(List<Component> components)
        {
            if (deferDepth > 0)
            {
                deferredAwake.AddRange(components);
                return;
            }

            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
            {
                if (behaviour.destroyed || !behaviour.gameObject.IsLive)
                    continue;

                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Invoke(behaviour, "Awake", null);
                }

                if (behaviour.enabled && !behaviour.enabledCalled && behaviour.gameObject.IsLive)
                {
                    behaviour.enabledCalled = true;
                    Invoke(behaviour, "OnEnable", null);
                }
            }
        }

        internal static void LiveStateChanged(GameObject gameObject, bool wasLive)
        {
            bool isLive = gameObject.IsLive;

            if (!wasLive && isLive)
                Awaken(TreeComponents(gameObject));
            else if (wasLive && !isLive)
                Disable(TreeComponents(gameObject));
        }

        internal static void EnabledChanged(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken || !behaviour.gameObject.IsLive)
                return;

            if (behaviour.enabled && !behaviour.enabledCalled)
            {
                behaviour.enabledCalled = true;
                Invoke(behaviour, "OnEnable", null);
            }
            else if (!behaviour.enabled && behaviour.enabledCalled)
            {
                behaviour.enabledCalled = false;
                Invoke(behaviour, "OnDisable", null);
            }
        }

        private static void Disable(List<Component> components)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
            {
                if (behaviour.enabledCalled)
                {
                    behaviour.enabledCalled = false;
                    Invoke(behaviour, "OnDisable", null);
                }

                StopCoroutines(behaviour);
            }
        }

        /// <summary>
        /// Calls the most derived method of that name, public or not, as Unity's messages do. An
        /// exception is logged and the frame goes on.
        /// </summary>
        internal static void Invoke(MonoBehaviour behaviour, string methodName, object argument)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), methodName, argument != null);

            if (method == null)
                return;

            try
            {
                method.Invoke(behaviour, argument != null ? new[] { argument } : null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }

        private static MethodInfo FindMethod(Type type, string methodName, bool withArgument)
        {
            (Type, string, bool) key = (type, methodName, withArgument);

            if (methods.TryGetValue(key, out MethodInfo cached))
                return cached;

            MethodInfo found = null;

            for (Type current = type; current != null && found == null; current = current.BaseType)
            {
                found = current.GetMethods(MethodFlags).FirstOrDefault(method =>
                    method.Name == methodName && method.GetParameters().Length == (withArgument ? 1 : 0));
            }

            methods[key] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }

            Coroutine coroutine = new Coroutine { owner = owner, routine = routine, startFrame = Time.frameCount };
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in coroutines)
            {
                if (ReferenceEquals(coroutine.owner, owner))
                    coroutine.finished = true;
            }
        }

        private static void Advance(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.finished = true;
                    return;
                }
            }
            catch (Exception exception)
            {
                coroutine.finished = true;
                Debug.LogException(exception);
                return;
            }

            // Only WaitForSeconds and WaitForSecondsRealtime wait for time. Any other yielded
            // value resumes on the next frame, including a nested coroutine or IEnumerator, where
            // Unity would wait for the nested routine to end.
            object current = coroutine.routine.Current;
            coroutine.waitRealtime = current is WaitForSecondsRealtime;
            coroutine.waitLeft = current is WaitForSeconds wait ? wait.seconds
                : current is WaitForSecondsRealtime realtimeWait ? realtimeWait.seconds
                : 0d;
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.finished || coroutine.startFrame == Time.frameCount)
                    continue;

                if (coroutine.owner.destroyed || !coroutine.owner.gameObject.IsLive)
                {
                    coroutine.finished = true;
                    continue;
                }

                if (coroutine.waitLeft > 0d)
                {
                    coroutine.waitLeft -= coroutine.waitRealtime ? Time.unscaledDeltaTime : Time.deltaTime;

                    if (coroutine.waitLeft > 1e-5)
                        continue;
                }

                Advance(coroutine);
            }

            coroutines.RemoveAll(coroutine => coroutine.finished);
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, double>(target, delay));
        }

        private static void ProcessDestroys()
        {
            List<KeyValuePair<Object, double>> due = new List<KeyValuePair<Object, double>>();

            for (int i = destroyQueue.Count - 1; i >= 0; i--)
            {
                double left = destroyQueue[i].Value - Time.deltaTime;

                if (destroyQueue[i].Value > 0d && left > 1e-5)
                {
                    destroyQueue[i] = new KeyValuePair<Object, double>(destroyQueue[i].Key, left);
                    continue;
                }

                due.Insert(0, destroyQueue[i]);
                destroyQueue.RemoveAt(i);
            }

            foreach (KeyValuePair<Object, double> entry in due)
                DestroyNow(entry.Key);
        }

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed)
                return;

            if (target is GameObject gameObject)
            {
                List<Component> components = TreeComponents(gameObject);
                Unity.Netcode.NetworkObject.OnDestroying(components);
                CallDestroyMessages(components);
                MarkDestroyed(gameObject);
                gameObject.transform.SetParentRaw(null);
                return;
            }

            if (target is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + target.name + "'.");
                return;
            }

            if (target is Component component)
            {
                List<Component> single = new List<Component> { component };
                Unity.Netcode.NetworkObject.OnDestroying(single);
                CallDestroyMessages(single);
                component.gameObject.components.Remove(component);
            }

            target.destroyed = true;
        }

        private static void CallDestroyMessages(List<Component> components)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
            {
                if (behaviour.enabledCalled)
                {
                    behaviour.enabledCalled = false;
                    Invoke(behaviour, "OnDisable", null);
                }

                if (behaviour.awoken)
                    Invoke(behaviour, "OnDestroy", null);

                StopCoroutines(behaviour);
            }
        }

        private static void MarkDestroyed(GameObject root)
        {
            root.destroyed = true;
            sceneObjects.Remove(root);

            foreach (Component component in root.components)
                component.destroyed = true;

            foreach (Transform child in root.transform.children)
                MarkDestroyed(child.gameObject);
        }
    }
}
