// Stand-in of Unity's 2D physics, plain: bodies hold their velocity and move nothing by themselves,
// colliders have bounds, OverlapCircle tests those bounds (a tilemap's collider, each of its
// tiles), and contacts are delivered by the host with SendMessage and a Collision2D made from the
// other collider.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezePosition = 3,
        FreezeRotation = 4,
        FreezeAll = 7
    }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        public float angularVelocity;
        public bool simulated = true;
        public RigidbodyConstraints2D constraints;
    }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
        public float bounciness;

        public PhysicsMaterial2D()
        {
        }

        public PhysicsMaterial2D(string name)
        {
            this.name = name;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;

        public abstract Bounds bounds { get; }

        /// <summary>
        /// Whether a circle touches this collider; a plain collider is its bounds.
        /// </summary>
        internal virtual bool OverlapsCircle(Vector2 point, float radius)
        {
            return Physics2D.BoxTouchesCircle(bounds, point, radius);
        }

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 offset;

        public override Bounds bounds => new Bounds(transform.position + (Vector3)offset, size);
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

    }

    /// <summary>
    /// A contact with another collider; the host makes one from that collider for
    /// OnCollisionEnter2D.
    /// </summary>
    public class Collision2D
    {
        public Collision2D(Collider2D otherCollider)
        {
            collider = otherCollider;
        }

        public Collider2D collider { get; }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public Transform transform => collider.transform;
        public GameObject gameObject => collider.gameObject;
    }

    public static class Physics2D
    {
        /// <summary>
        /// The first active collider, on a layer in the mask, that the circle touches.
        /// </summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;

                if (collider.OverlapsCircle(point, radius))
                    return collider;
            }

            return null;
        }

        internal static bool BoxTouchesCircle(Bounds bounds, Vector2 point, float radius)
        {
            float dx = Math.Max(bounds.min.x - point.x, Math.Max(0f, point.x - bounds.max.x));
            float dy = Math.Max(bounds.min.y - point.y, Math.Max(0f, point.y - bounds.max.y));
            return dx * dx + dy * dy <= radius * radius;
        }
    }
}
