// The host's tools for building scenes and prefabs out of the project's components: objects,
// components with their serialized fields set (as Unity's scene files do), texts and boxes.
using System.Reflection;
using TMPro;
using UnityEngine;

namespace Example
{
    public static class SceneBuilder
    {
        public const int GroundLayer = 6;

        public static LayerMask GroundMask => 1 << GroundLayer;

        public static GameObject Obj(string name, float x = 0f, float y = 0f, Transform parent = null)
        {
            GameObject gameObject = new GameObject(name);

            if (parent != null)
                gameObject.transform.SetParent(parent, false);

            gameObject.transform.localPosition = new Vector3(x, y, 0f);
            return gameObject;
        }

        /// <summary>
        /// Adds the component, or takes the one that a RequireComponent already added, and sets its
        /// fields from name and value pairs.
        /// </summary>
        public static T Add<T>(GameObject gameObject, params object[] fields) where T : Component
        {
            T component = gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();

            for (int i = 0; i < fields.Length; i += 2)
                Set(component, (string)fields[i], fields[i + 1]);

            return component;
        }

        public static void Set(object target, string fieldName, object value)
        {
            for (System.Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }

            throw new System.MissingFieldException(target.GetType().Name, fieldName);
        }

        public static BoxCollider2D Box(GameObject gameObject, float width, float height, bool trigger)
        {
            return Add<BoxCollider2D>(gameObject, "size", new Vector2(width, height), "isTrigger", trigger);
        }

        public static TextMeshProUGUI Text(Transform parent, string name, string text = "")
        {
            return Add<TextMeshProUGUI>(Obj(name, 0f, 0f, parent), "text", text);
        }

        public static GameObject Ground(string name, float x, float y, float width, float height)
        {
            GameObject ground = Obj(name, x, y);
            ground.layer = GroundLayer;
            Box(ground, width, height, false);
            return ground;
        }

        /// <summary>
        /// An enemy's patrol with its fields, whose wall and ground probes stand ahead of it and
        /// look for the ground layer.
        /// </summary>
        public static T Patrol<T>(GameObject enemy, params object[] fields) where T : Component
        {
            Add<T>(enemy, fields);
            return Add<T>(enemy,
                "wallCheck", Obj("WallCheck", 0.6f, 0f, enemy.transform).transform,
                "groundAheadCheck", Obj("GroundAheadCheck", 0.6f, -0.6f, enemy.transform).transform,
                "groundLayer", GroundMask);
        }

        public static Camera MainCamera(Transform target)
        {
            GameObject cameraObject = Obj("Main Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0f, 1f, -10f);
            Camera camera = Add<Camera>(cameraObject, "orthographic", true, "orthographicSize", 8f);
            Add<CameraFollow2D>(cameraObject, "target", target);
            return camera;
        }

        /// <summary>
        /// A GameObject kept as a prefab asset, outside the scene.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            return Engine.CreateAsset(name);
        }
    }
}
