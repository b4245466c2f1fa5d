/*
 * A projectile that flies at a set velocity, faces its direction of travel, and removes itself on
 * its first relevant hit or when its lifetime ends. Initialize must be called after creation to
 * set the Rigidbody2D velocity and the owner whose hits are ignored. On contact, a player with a
 * runtime-respawn component is respawned through the level runtime, one with FallRespawn respawns
 * itself, and obstacle layers simply absorb the shot.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class CannonProjectile2D : MonoBehaviour
{
    [Header("Lifetime")]
    [SerializeField] private float lifetime = 8f;

    [Header("Collision")]
    [SerializeField] private LayerMask obstacleLayers;

    private Rigidbody2D rb;
    private Transform ownerRoot;
    /// <summary>
    /// Set on the first handled hit. Destroy only takes effect at the end of the frame, so without
    /// this flag a second contact in the same frame could respawn a player twice.
    /// </summary>
    private bool consumed;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void Start()
    {
        // Lifetime is clamped to at least 0.1 s.
        Destroy(gameObject, Mathf.Max(0.1f, lifetime));
    }

    public void Initialize(Vector2 direction, float speed, Transform projectileOwner)
    {
        ownerRoot = projectileOwner;

        // A near-zero direction would normalize to a zero velocity, so it is replaced with right.
        if (direction.sqrMagnitude < 0.001f)
        {
            direction = Vector2.right;
        }

        SetVelocity(direction.normalized * speed);
        RotateTowards(direction);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        HandleHit(other);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        HandleHit(collision.collider);
    }

    private void HandleHit(Collider2D other)
    {
        if (consumed || other == null)
        {
            return;
        }

        if (ownerRoot != null)
        {
            // Hits on the owner or on anything parented under it are ignored, so the shot is not
            // used up as it leaves the cannon.
            if (other.transform == ownerRoot || other.transform.IsChildOf(ownerRoot))
            {
                return;
            }
        }

        CustomSingleRuntimeRespawn runtimeRespawn = other.GetComponentInParent<CustomSingleRuntimeRespawn>();

        if (runtimeRespawn != null)
        {
            consumed = true;

            if (CustomSingleLevelRuntime.Instance != null)
            {
                CustomSingleLevelRuntime.Instance.RespawnPlayer(runtimeRespawn.gameObject);
            }

            Destroy(gameObject);
            return;
        }

        FallRespawn fallRespawn = other.GetComponentInParent<FallRespawn>();

        if (fallRespawn != null)
        {
            consumed = true;
            fallRespawn.Respawn();
            Destroy(gameObject);
            return;
        }

        // Contacts that match none of the cases above leave the projectile flying.
        if (IsInLayerMask(other.gameObject.layer, obstacleLayers))
        {
            consumed = true;
            Destroy(gameObject);
        }
    }

    private bool IsInLayerMask(int layer, LayerMask mask)
    {
        // Tests the layer's bit in the mask: layer 8 checks the bit with value 256.
        return (mask.value & (1 << layer)) != 0;
    }

    private void SetVelocity(Vector2 velocity)
    {
        rb.linearVelocity = velocity;
        // Clears spin so physics does not rotate the body away from the facing set by
        // RotateTowards.
        rb.angularVelocity = 0f;
    }

    private void RotateTowards(Vector2 direction)
    {
        // Converts the direction to a Z angle: (0, 1) gives 90 degrees and (-1, 0) gives 180.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, angle);
    }
}
