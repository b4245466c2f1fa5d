// Stand-in of Unity's small engine services: Time, Debug (to the console), Mathf, Color, Gizmos
// (which draws nothing), Screen, Sprite and the attributes that the scripts carry.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        /// <summary>
        /// This is a fixed frame length scaled by timeScale, not the measured time of the frame; it
        /// is the same in FixedUpdate as in Update, where Unity would give the fixed time step.
        /// </summary>
        public static float deltaTime => Engine.FrameLength * timeScale;
        public static float unscaledDeltaTime => Engine.FrameLength;
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            frameCount++;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            // Writes only the message to standard output, with no stack trace and no overload that
            // takes a context object.
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Rad2Deg = 180f / PI;
        public const float Deg2Rad = PI / 180f;

        public static float Abs(float value) => Math.Abs(value);
        public static int Abs(int value) => Math.Abs(value);
        public static float Max(float first, float second) => Math.Max(first, second);
        public static int Max(int first, int second) => Math.Max(first, second);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static int FloorToInt(float value) => (int)Math.Floor(value);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    /// <summary>
    /// The fixed screen that Camera.ScreenToWorldPoint maps from.
    /// </summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    /// <summary>
    /// Blank placeholder art: a sprite holds nothing to draw.
    /// </summary>
    public class Sprite : Object
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only the one-type constructor exists here; Unity's attribute also has constructors for
        /// two and three types.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            Types = new[] { requiredComponent };
        }

        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
