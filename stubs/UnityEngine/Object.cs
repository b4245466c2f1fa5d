// Stand-in of the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour and ScriptableObject, with Instantiate, Destroy, Find and SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        NotEditable = 8,
        DontSave = 52
    }

    public class Object
    {
        private static int nextInstanceId = 1;

        [NonSerialized] private int instanceId = nextInstanceId++;
        [NonSerialized] internal bool destroyed;
        private string objectName = "";

        public HideFlags hideFlags;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        /// <summary>
        /// This compares references only, so a destroyed object's Equals(null) is false here,
        /// unlike Unity, where Equals treats a destroyed object as null just as == does.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        private static bool IsNull(Object target)
        {
            return target is null || target.destroyed;
        }

        public static implicit operator bool(Object target)
        {
            return !IsNull(target);
        }

        public static bool operator ==(Object first, Object second)
        {
            if (IsNull(first) || IsNull(second))
                return IsNull(first) && IsNull(second);

            return ReferenceEquals(first, second);
        }

        public static bool operator !=(Object first, Object second)
        {
            return !(first == second);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Cloner.Clone(original, null, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Cloner.Clone(original, parent, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Cloner.Clone(original, null, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Cloner.Clone(original, parent, position, rotation);
        }

        public static void Destroy(Object target)
        {
            Destroy(target, 0f);
        }

        public static void Destroy(Object target, float delay)
        {
            if (IsNull(target))
                return;

            Engine.QueueDestroy(target, delay);
        }

        /// <summary>
        /// Here a child, or a component on a child, marks its root as kept. Unity instead warns
        /// that this works only for root objects and does not keep them.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;

            if (gameObject != null)
                gameObject.transform.root.gameObject.keptOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.FindComponents<T>(false);
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            T[] found = Engine.FindComponents<T>(findObjectsInactive == FindObjectsInactive.Include);

            if (sortMode == FindObjectsSortMode.InstanceID)
                Array.Sort(found, (first, second) => first.GetInstanceID().CompareTo(second.GetInstanceID()));

            return found;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool keptOnLoad;
        private bool activeState = true;

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            AttachComponent(transform);
            Engine.Register(this);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transform = new Transform();
            AttachComponent(transform);
        }

        public Transform transform { get; private set; }

        public bool activeSelf => activeState;

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return activeState && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// In the running scene, active in the hierarchy and not destroyed: what gets the lifecycle.
        /// </summary>
        internal bool IsLive => !isAsset && !destroyed && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (activeState == value)
                return;

            bool wasLive = IsLive;
            activeState = value;
            Engine.LiveStateChanged(this, wasLive);
        }

        internal void SetActiveRaw(bool value)
        {
            activeState = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent requirement in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in requirement.Types)
                {
                    if (GetComponent(required) == null)
                        AddComponent(ConcreteType(required));
                }
            }

            Component component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);

            if (IsLive)
                Engine.Awaken(new List<Component> { component });

            return component;
        }

        internal void AttachComponent(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        private static Type ConcreteType(Type required)
        {
            if (!required.IsAbstract)
                return required;

            return required.Assembly.GetTypes().First(type => !type.IsAbstract && required.IsAssignableFrom(type));
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T match)
                    return match;
            }

            return default;
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        /// <summary>
        /// This walks up through inactive objects too, unlike Unity, whose GetComponentInParent
        /// skips components on inactive objects unless asked to include them.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();

                if (found != null)
                    return found;
            }

            return default;
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;

            found.AddRange(components.OfType<T>());

            foreach (Transform child in transform.children)
                child.gameObject.CollectInChildren(found, includeInactive);
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null);
        }

        /// <summary>
        /// Calls the method of that name, with that argument, on every MonoBehaviour of this object.
        /// The host delivers contacts (OnTriggerEnter2D, OnCollisionEnter2D) and OnApplicationQuit so.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour.destroyed)
                    Engine.Invoke(behaviour, methodName, value);
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] private GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
            internal set { owner = value; }
        }

        public Transform transform => owner.transform;

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName, object value = null) => owner.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        private bool enabledState = true;

        public bool enabled
        {
            get
            {
                return enabledState;
            }
            set
            {
                if (enabledState == value)
                    return;

                enabledState = value;

                if (this is MonoBehaviour behaviour)
                    Engine.EnabledChanged(behaviour);
            }
        }

    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool enabledCalled;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.finished = true;
        }

    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            // This names the instance after its type, unlike Unity, whose CreateInstance leaves
            // the name empty.
            instance.name = typeof(T).Name;
            return instance;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool finished;
        internal int startFrame;
        internal double waitLeft;
        internal bool waitRealtime;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    /// <summary>
    /// Copies a GameObject tree the way Instantiate does: serialized fields copied, references that
    /// point into the copied tree remapped to the copy.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Assembly StandIn = typeof(Object).Assembly;

        public static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");

            // Anything but a GameObject or a Component throws InvalidCastException here, unlike
            // Unity, which also clones a ScriptableObject or another asset.
            GameObject sourceRoot = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copyRoot = CopyTree(sourceRoot, map);
            copyRoot.name = sourceRoot.name + "(Clone)";

            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            }

            if (parent != null)
                copyRoot.transform.SetParentRaw(parent);

            if (position.HasValue)
                copyRoot.transform.position = position.Value;

            if (rotation.HasValue)
                copyRoot.transform.rotation = rotation.Value;

            Engine.RegisterTree(copyRoot);

            if (copyRoot.IsLive)
                Engine.Awaken(Engine.TreeComponents(copyRoot));

            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            map[source] = copy;
            map[source.transform] = copy.transform;

            foreach (Component component in source.components)
            {
                if (component is Transform)
                    continue;

                Component copiedComponent = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachComponent(copiedComponent);
                map[component] = copiedComponent;
            }

            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.SetActiveRaw(source.activeSelf);

            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParentRaw(copy.transform);

            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                bool standInType = type.Assembly == StandIn;

                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)))
                        continue;

                    if (!standInType && !field.IsPublic && !field.IsDefined(typeof(SerializeField)))
                        continue;

                    if (field.IsInitOnly && !standInType)
                        continue;

                    field.SetValue(target, Remap(field.GetValue(source), map));
                }
            }
        }

        /// <summary>
        /// Only Objects and arrays or generic lists of Objects are rebuilt. Any other reference
        /// value, such as a serializable class, an int array, a list of strings or a Dictionary,
        /// ends up shared between original and copy. Unity instead deep-copies serialized values
        /// and does not copy types it doesn't serialize, such as Dictionary.
        /// </summary>
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object unityObject)
                return map.TryGetValue(unityObject, out Object mapped) ? mapped : value;

            if (value is Array array && IsObjectType(array.GetType().GetElementType()))
            {
                Array copy = (Array)array.Clone();

                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Remap(copy.GetValue(i), map), i);

                return copy;
            }

            if (value is IList list && value.GetType().IsGenericType && IsObjectType(value.GetType().GetGenericArguments()[0]))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());

                foreach (object item in list)
                    copy.Add(Remap(item, map));

                return copy;
            }

            return value;
        }

        private static bool IsObjectType(Type type)
        {
            return typeof(Object).IsAssignableFrom(type);
        }
    }
}
