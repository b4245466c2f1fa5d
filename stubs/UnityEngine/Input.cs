// Stand-in of Unity's input: one key and mouse state that the host sets (SetKey, SetMouseButton,
// SetMousePosition, SetScroll), read by the legacy Input class and by the Input System's
// Keyboard.current. "Down this frame" means held now and not at the end of the last frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// These members take consecutive values from 0, unlike Unity's KeyCode, whose values differ,
    /// so an int cast to KeyCode names another key here.
    /// </summary>
    public enum KeyCode
    {
        None,
        A,
        D,
        L,
        S,
        W,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow,
        Escape,
        LeftControl,
        RightControl
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
        private static readonly bool[] buttons = new bool[3];
        private static readonly bool[] buttonsLastFrame = new bool[3];

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);

        public static bool GetMouseButton(int button) => buttons[button];

        public static bool GetMouseButtonDown(int button) => buttons[button] && !buttonsLastFrame[button];

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
                held.Add(key);
            else
                held.Remove(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            buttons[button] = down;
        }

        public static void SetMousePosition(Vector3 screenPosition)
        {
            mousePosition = screenPosition;
        }

        /// <summary>
        /// The wheel's movement for the next frame only.
        /// </summary>
        public static void SetScroll(float notches)
        {
            mouseScrollDelta = new Vector2(0f, notches);
        }

        internal static void EndFrame()
        {
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
            buttons.CopyTo(buttonsLastFrame, 0);
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            held.Clear();
            heldLastFrame.Clear();
            System.Array.Clear(buttons);
            System.Array.Clear(buttonsLastFrame);
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;

        /// <summary>
        /// The first active camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.tag == "MainCamera")
                        return camera;
                }

                return null;
            }
        }

        private float UnitsPerPixel => orthographicSize * 2f / Screen.height;

        /// <summary>
        /// This always maps with orthographic math around the camera's position and ignores both
        /// its rotation and the orthographic field, unlike Unity, which applies the camera's
        /// rotation and projects by perspective when orthographic is false.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 screenPosition)
        {
            Vector3 cameraPosition = transform.position;

            return new Vector3(
                cameraPosition.x + (screenPosition.x - Screen.width * 0.5f) * UnitsPerPixel,
                cameraPosition.y + (screenPosition.y - Screen.height * 0.5f) * UnitsPerPixel,
                cameraPosition.z + screenPosition.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 worldPosition)
        {
            Vector3 cameraPosition = transform.position;

            return new Vector3(
                Screen.width * 0.5f + (worldPosition.x - cameraPosition.x) / UnitsPerPixel,
                Screen.height * 0.5f + (worldPosition.y - cameraPosition.y) / UnitsPerPixel,
                worldPosition.z - cameraPosition.z);
        }
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl leftArrowKey { get; } = new KeyControl(KeyCode.LeftArrow);
        public KeyControl rightArrowKey { get; } = new KeyControl(KeyCode.RightArrow);
        public KeyControl upArrowKey { get; } = new KeyControl(KeyCode.UpArrow);
        public KeyControl escapeKey { get; } = new KeyControl(KeyCode.Escape);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        private readonly KeyCode key;

        public KeyControl(KeyCode key)
        {
            this.key = key;
        }

        public bool isPressed => Input.GetKey(key);
        public bool wasPressedThisFrame => Input.GetKeyDown(key);
    }
}
