/*
 * Patrol enemy simulated only on the server. Each physics step it stops if the level is finished,
 * reverses when a wall is ahead or the ground ahead is missing, and sets horizontal velocity while
 * keeping the vertical component. Clients switch off their local Rigidbody2D simulation. On the
 * server, a player collision ends either as a stomp, which bounces the player and despawns the
 * enemy, or as a hit, which calls the player's Respawn.
 */
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Prosty wróg patrolujący w lewo i w prawo.
///
/// Skrypt wykonuje się tylko na serwerze.
/// Klienci dostają pozycję dzięki zwykłej synchronizacji transformu Netcode.
/// </summary>
[RequireComponent(typeof(NetworkObject))]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class NetworkEnemyPatrol2D : NetworkBehaviour
{
    [Header("Movement")]
    [SerializeField] private float moveSpeed = 2f;
    [SerializeField] private bool startMovingRight = false;
    [SerializeField] private float checkRadius = 0.12f;

    [Header("Detection")]
    [SerializeField] private Transform wallCheck;
    [SerializeField] private Transform groundAheadCheck;
    [SerializeField] private LayerMask groundLayer;

    [Header("Stomp")]
    [SerializeField] private float stompTolerance = 0.15f;
    [SerializeField] private float stompBounceForce = 8f;

    private Rigidbody2D rb;
    private Collider2D enemyCollider;
    /// <summary>
    /// Always 1 or -1. It sets both the sign of the horizontal speed and the sign of localScale.x.
    /// </summary>
    private int direction;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        enemyCollider = GetComponent<Collider2D>();

        direction = startMovingRight ? 1 : -1;

        // Runs in Awake on every peer, so the sprite faces the starting direction even on clients
        // that skip the patrol logic.
        ApplyVisualDirection();
    }

    public override void OnNetworkSpawn()
    {
        // Na kliencie ruchem zajmie się transform + NetworkTransform.
        // Nie chcemy lokalnej fizyki ani lokalnej sztucznej inteligencji.
        if (!IsServer && rb != null)
        {
            // With simulation off, this body also produces no local collision callbacks on
            // clients.
            rb.simulated = false;
        }
    }

    private void FixedUpdate()
    {
        if (!IsServer)
        {
            return;
        }

        if (IsLevelFinished())
        {
            SetVelocity(Vector2.zero);
            return;
        }

        if (ShouldTurnAround())
        {
            TurnAround();
        }

        // Keeps the current y velocity so gravity still acts; for example, direction -1 with
        // moveSpeed 2 gives an x velocity of -2.
        SetVelocity(new Vector2(direction * moveSpeed, GetVelocity().y));
    }

    private bool ShouldTurnAround()
    {
        // These defaults mean an unassigned probe never causes a turn: a missing wall probe means
        // no wall, and a missing ground probe assumes ground.
        bool hitsWall = false;
        bool hasGroundAhead = true;

        if (wallCheck != null)
        {
            hitsWall = Physics2D.OverlapCircle(
                wallCheck.position,
                checkRadius,
                groundLayer
            );
        }

        if (groundAheadCheck != null)
        {
            hasGroundAhead = Physics2D.OverlapCircle(
                groundAheadCheck.position,
                checkRadius,
                groundLayer
            );
        }

        // Turns at either obstacle, so the enemy also reverses at ledges instead of walking off.
        return hitsWall || !hasGroundAhead;
    }

    private void TurnAround()
    {
        direction *= -1;
        ApplyVisualDirection();
    }

    private void ApplyVisualDirection()
    {
        Vector3 localScale = transform.localScale;
        // Abs keeps the magnitude and sets only the sign, so scale x 1.5 with direction -1 becomes
        // -1.5, and repeated flips never compound.
        localScale.x = Mathf.Abs(localScale.x) * direction;
        transform.localScale = localScale;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!IsServer || IsLevelFinished())
        {
            return;
        }

        NetworkObject networkObject = collision.transform.GetComponentInParent<NetworkObject>();

        if (networkObject == null || !networkObject.IsPlayerObject)
        {
            return;
        }

        NetworkPlayerRespawn player = networkObject.GetComponent<NetworkPlayerRespawn>();

        if (player == null)
        {
            return;
        }

        // The stomp test comes first, so a qualifying contact from above kills the enemy instead
        // of respawning the player.
        if (DidPlayerStompEnemy(collision))
        {
            player.Bounce(stompBounceForce);
            NetworkObject.Despawn(true);
            return;
        }

        // Any other contact, such as from the side or below, sends the player back through
        // Respawn.
        player.Respawn();
    }

    private bool DidPlayerStompEnemy(Collision2D collision)
    {
        if (enemyCollider == null)
        {
            return false;
        }

        Collider2D playerCollider = collision.collider;
        Rigidbody2D playerRigidbody = collision.rigidbody;

        if (playerCollider == null || playerRigidbody == null)
        {
            return false;
        }

        float playerBottomY = playerCollider.bounds.min.y;
        float enemyTopY = enemyCollider.bounds.max.y;

        // Example with tolerance 0.15 and the enemy's top at 2.0: a player bottom at 1.9 counts as
        // above because 1.9 >= 1.85, while a bottom at 1.8 does not.
        bool playerIsAboveEnemy = playerBottomY >= enemyTopY - stompTolerance;
        // A rising player is not counted as stomping, even when its bottom is high enough.
        bool playerIsNotGoingUp = playerRigidbody.linearVelocity.y <= 0f;

        return playerIsAboveEnemy && playerIsNotGoingUp;
    }

    private bool IsLevelFinished()
    {
        // If there is no manager instance, the level is treated as still running.
        return NetworkLevelGameManager.Instance != null
            && NetworkLevelGameManager.Instance.IsLevelFinished;
    }

    private Vector2 GetVelocity()
    {
        return rb.linearVelocity;
    }

    private void SetVelocity(Vector2 velocity)
    {
        rb.linearVelocity = velocity;
    }

    private void OnDrawGizmosSelected()
    {
        // Red marks the wall probe and green marks the ground probe, each drawn at checkRadius.
        Gizmos.color = Color.red;

        if (wallCheck != null)
        {
            Gizmos.DrawWireSphere(wallCheck.position, checkRadius);
        }

        Gizmos.color = Color.green;

        if (groundAheadCheck != null)
        {
            Gizmos.DrawWireSphere(groundAheadCheck.position, checkRadius);
        }
    }
}
