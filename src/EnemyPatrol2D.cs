/*
 * Walks an enemy back and forth, turning at walls and ledges found by two overlap probes, for
 * scenes where the player and spawn point are assigned in the Inspector. Each FixedUpdate may flip
 * the direction and sprite, then sets the horizontal velocity while keeping the vertical part.
 * When the assigned player touches it, a landing from above bounces the player and destroys the
 * enemy, and any other touch moves the player to spawnPoint and stops its motion. When the object
 * is selected, red and green gizmos show the wall and ground-ahead probes at checkRadius.
 */
using UnityEngine;

public class EnemyPatrol2D : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float moveSpeed = 2f;
    [SerializeField] private bool startMovingRight;

    [Header("Detection")]
    [SerializeField] private Transform wallCheck;
    [SerializeField] private Transform groundAheadCheck;
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private float checkRadius = 0.12f;

    [Header("Player")]
    [SerializeField] private Transform player;
    [SerializeField] private Transform spawnPoint;

    [Header("Stomp")]
    [SerializeField] private float stompTolerance = 0.15f;
    [SerializeField] private float stompBounceForce = 8f;

    private Rigidbody2D rb;
    private Collider2D enemyCollider;
    /// <summary>
    /// Either 1 or -1; it sets the sign of both the horizontal speed and the sprite's x scale.
    /// </summary>
    private int direction;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        enemyCollider = GetComponent<Collider2D>();

        direction = startMovingRight ? 1 : -1;
        ApplyVisualDirection();
    }

    private void FixedUpdate()
    {
        if (ShouldTurnAround())
        {
            TurnAround();
        }

        SetVelocity(new Vector2(direction * moveSpeed, GetVelocity().y));
    }

    private bool ShouldTurnAround()
    {
        bool hitWall = false;
        // A missing probe never triggers a turn, because no wall and present ground are assumed.
        bool hasGroundAhead = true;

        if (wallCheck != null)
            hitWall = Physics2D.OverlapCircle(wallCheck.position, checkRadius, groundLayer);

        if (groundAheadCheck != null)
            hasGroundAhead = Physics2D.OverlapCircle(groundAheadCheck.position, checkRadius, groundLayer);

        return hitWall || !hasGroundAhead;
    }

    private void TurnAround()
    {
        direction *= -1;
        ApplyVisualDirection();
    }

    private void ApplyVisualDirection()
    {
        Vector3 scale = transform.localScale;
        scale.x = Mathf.Abs(scale.x) * direction;
        transform.localScale = scale;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!IsPlayer(collision.transform))
            return;

        if (DidPlayerStompEnemy())
        {
            KillEnemy();
            return;
        }

        RespawnPlayer();
    }

    private bool IsPlayer(Transform touchedObject)
    {
        if (player == null)
        {
            Debug.LogWarning("Nie ustawiono Player w EnemyPatrol2D!");
            // Without an assigned player every collision is ignored, and a warning is logged each
            // time.
            return false;
        }

        return touchedObject == player || touchedObject.IsChildOf(player);
    }

    private bool DidPlayerStompEnemy()
    {
        if (player == null || enemyCollider == null)
            return false;

        // The stomp test reads components on the assigned Transform itself, not on the touching
        // child, so that Transform needs both a Collider2D and a Rigidbody2D.
        Collider2D playerCollider = player.GetComponent<Collider2D>();
        Rigidbody2D playerRb = player.GetComponent<Rigidbody2D>();

        if (playerCollider == null || playerRb == null)
            return false;

        float playerBottom = playerCollider.bounds.min.y;
        float enemyTop = enemyCollider.bounds.max.y;

        // For example, an enemy top of 2.0 and a tolerance of 0.15 accept a player bottom of 1.85
        // or above.
        bool playerBottomIsNearEnemyTop = playerBottom >= enemyTop - stompTolerance;
        // A player still rising through the enemy is treated as a hit, not a stomp.
        bool playerIsNotMovingUp = GetPlayerVelocity(playerRb).y <= 0f;

        return playerBottomIsNearEnemyTop && playerIsNotMovingUp;
    }

    private void KillEnemy()
    {
        Rigidbody2D playerRb = player.GetComponent<Rigidbody2D>();

        if (playerRb != null)
        {
            // Keeps the horizontal speed and sets the vertical speed to stompBounceForce, which is
            // 8 by default.
            SetPlayerVelocity(playerRb, new Vector2(GetPlayerVelocity(playerRb).x, stompBounceForce));
        }

        Destroy(gameObject);
    }

    private void RespawnPlayer()
    {
        if (player == null || spawnPoint == null)
        {
            Debug.LogWarning("Nie ustawiono Player albo SpawnPoint w EnemyPatrol2D!");
            return;
        }

        Rigidbody2D playerRb = player.GetComponent<Rigidbody2D>();

        // Velocity is cleared after the move so the player does not carry its old speed away from
        // the spawn point.
        player.position = spawnPoint.position;

        if (playerRb != null)
        {
            SetPlayerVelocity(playerRb, Vector2.zero);
            playerRb.angularVelocity = 0f;
        }
    }

    private Vector2 GetVelocity()
    {
        return rb.linearVelocity;
    }

    private void SetVelocity(Vector2 velocity)
    {
        rb.linearVelocity = velocity;
    }

    private Vector2 GetPlayerVelocity(Rigidbody2D playerRb)
    {
        return playerRb.linearVelocity;
    }

    private void SetPlayerVelocity(Rigidbody2D playerRb, Vector2 velocity)
    {
        playerRb.linearVelocity = velocity;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;

        if (wallCheck != null)
            Gizmos.DrawWireSphere(wallCheck.position, checkRadius);

        Gizmos.color = Color.green;

        if (groundAheadCheck != null)
            Gizmos.DrawWireSphere(groundAheadCheck.position, checkRadius);
    }
}
