// Stand-in of uGUI (Image, Button), UnityEvent and the EventSystem. Whether the pointer is over UI is
// part of the input state that the host sets on EventSystem.current.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 first, T1 second);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
                listener();
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public bool interactable = true;

        [System.NonSerialized] private ButtonClickedEvent clickedEvent = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => clickedEvent;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>
        /// Set by the host: whether the mouse is over a UI element now.
        /// </summary>
        public bool pointerOverUI;

        public bool IsPointerOverGameObject()
        {
            return pointerOverUI;
        }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
                current = null;
        }
    }
}
