/*
 * Networked cannon projectile whose movement and hits run only on the server. The cannon calls
 * InitializeOnServer before spawning it; spawn turns on physics on the server and starts a
 * lifetime timer. A hit on a player respawns that player and a hit on an obstacle layer removes
 * the projectile, while the cannon that fired it is ignored. It also despawns when its lifetime
 * ends or the level is finished.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

[RequireComponent(typeof(NetworkObject))]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class NetworkCannonProjectile2D : NetworkBehaviour
{
    [Header("Collision")]
    [SerializeField] private LayerMask obstacleLayers;

    [Header("Lifetime")]
    [SerializeField] private float lifetime = 8f;

    private Rigidbody2D rb;
    /// <summary>
    /// Root of the cannon that fired this shot; its own colliders are not counted as hits.
    /// </summary>
    private Transform ownerRoot;
    private Vector2 pendingVelocity;
    private bool hasPendingVelocity;
    /// <summary>
    /// Set on the first counted hit so later contacts before the despawn do nothing, e.g. a trigger
    /// and a collision in the same step.
    /// </summary>
    private bool consumed;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    public override void OnNetworkSpawn()
    {
        if (rb != null)
        {
            // Physics runs only on the server; clients do not simulate the body.
            rb.simulated = IsServer;
        }

        if (!IsServer)
        {
            return;
        }

        if (hasPendingVelocity)
        {
            // The velocity stored by InitializeOnServer is set again once the object is spawned on
            // the server.
            SetVelocity(pendingVelocity);
        }

        StartCoroutine(LifetimeRoutine());
    }

    private void Update()
    {
        if (!IsServer || !IsSpawned) return;

        if (NetworkLevelGameManager.Instance != null && NetworkLevelGameManager.Instance.IsLevelFinished)
        {
            DespawnProjectile();
        }
    }

    public void InitializeOnServer(Vector2 direction, float speed, Transform projectileOwner)
    {
        ownerRoot = projectileOwner;

        // A near-zero direction falls back to right so normalizing cannot give a zero velocity.
        if (direction.sqrMagnitude < 0.001f)
        {
            direction = Vector2.right;
        }

        direction.Normalize();
        pendingVelocity = direction * speed;
        hasPendingVelocity = true;
        // Faces the sprite along its path, e.g. direction (0, 1) gives a 90-degree turn.
        RotateTowards(direction);

        if (rb != null)
        {
            SetVelocity(pendingVelocity);
        }
    }

    private IEnumerator LifetimeRoutine()
    {
        // Lifetime is floored at 0.1 seconds.
        yield return new WaitForSeconds(Mathf.Max(0.1f, lifetime));
        DespawnProjectile();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        HandleHit(other);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        HandleHit(collision.collider);
    }

    /// <summary>
    /// Contacts with colliders that are neither players nor obstacle layers are ignored, so the
    /// projectile keeps flying.
    /// </summary>
    private void HandleHit(Collider2D other)
    {
        if (!IsServer || consumed || other == null) return;

        if (ownerRoot != null)
        {
            if (other.transform == ownerRoot || other.transform.IsChildOf(ownerRoot))
            {
                return;
            }
        }

        // Searches parents, so hitting any child collider of a player counts.
        NetworkPlayerRespawn player = other.GetComponentInParent<NetworkPlayerRespawn>();

        if (player != null)
        {
            consumed = true;
            player.Respawn();
            DespawnProjectile();
            return;
        }

        if (IsInLayerMask(other.gameObject.layer, obstacleLayers))
        {
            consumed = true;
            DespawnProjectile();
        }
    }

    private void DespawnProjectile()
    {
        // Guarded so several despawn triggers cannot despawn twice or run on clients.
        if (!IsServer || !IsSpawned) return;
        NetworkObject.Despawn();
    }

    private bool IsInLayerMask(int layer, LayerMask mask)
    {
        // Tests the layer's bit in the mask, e.g. layer 8 checks bit value 256.
        return (mask.value & (1 << layer)) != 0;
    }

    private void SetVelocity(Vector2 velocity)
    {
        rb.linearVelocity = velocity;
        rb.angularVelocity = 0f;
    }

    private void RotateTowards(Vector2 direction)
    {
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, angle);
    }
}
