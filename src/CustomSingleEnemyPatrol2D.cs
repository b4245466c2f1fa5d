/*
 * Drives a ground enemy that walks left or right at a constant speed. It reverses when the wall
 * probe touches the ground layer or when the probe ahead finds no ground. FixedUpdate first asks
 * ShouldTurnAround and flips the direction and sprite scale if needed, then writes the horizontal
 * velocity while keeping the vertical part, so gravity still applies. On a collision with anything
 * that has PlayerCoins in its parents, a landing from above bounces the player and destroys the
 * enemy, and any other touch asks the shared level runtime to respawn that player.
 */
using UnityEngine;

/// <summary>
/// Enemy patrol for runtime-generated custom levels.
/// The player is matched by component, so it still works after Exit/New Level.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class CustomSingleEnemyPatrol2D : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float moveSpeed = 2f;
    [SerializeField] private bool startMovingRight;

    [Header("Detection")]
    [SerializeField] private Transform wallCheck;
    [SerializeField] private Transform groundAheadCheck;
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private float checkRadius = 0.12f;

    [Header("Stomp")]
    [SerializeField] private float stompTolerance = 0.15f;
    [SerializeField] private float stompBounceForce = 8f;

    private Rigidbody2D rb;
    private Collider2D enemyCollider;
    /// <summary>
    /// Either 1 or -1; it multiplies both moveSpeed and the sprite's x scale.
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
            TurnAround();

        SetVelocity(new Vector2(direction * moveSpeed, GetVelocity().y));
    }

    private bool ShouldTurnAround()
    {
        bool hitWall = false;
        // With these defaults a missing probe never causes a turn, because no wall is assumed and
        // ground ahead is assumed present.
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
        // Abs keeps the scale's size and only sets its sign, so an x scale of -2 with direction 1
        // becomes 2.
        scale.x = Mathf.Abs(scale.x) * direction;
        transform.localScale = scale;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        PlayerCoins player = collision.transform.GetComponentInParent<PlayerCoins>();

        if (player == null)
            return;

        if (DidPlayerStompEnemy(collision))
        {
            BouncePlayer(collision.rigidbody);
            Destroy(gameObject);
            return;
        }

        if (CustomSingleLevelRuntime.Instance != null)
            CustomSingleLevelRuntime.Instance.RespawnPlayer(player.gameObject);
    }

    private bool DidPlayerStompEnemy(Collision2D collision)
    {
        Collider2D playerCollider = collision.collider;
        Rigidbody2D playerRb = collision.rigidbody;

        if (playerCollider == null || playerRb == null || enemyCollider == null)
            return false;

        float playerBottom = playerCollider.bounds.min.y;
        float enemyTop = enemyCollider.bounds.max.y;
        // With the enemy's top at 1.0 and a tolerance of 0.15, a player whose bottom is at 0.85 or
        // higher counts as being on top.
        bool playerBottomIsNearEnemyTop = playerBottom >= enemyTop - stompTolerance;
        bool playerIsNotMovingUp = playerRb.linearVelocity.y <= 0f;

        return playerBottomIsNearEnemyTop && playerIsNotMovingUp;
    }

    private void BouncePlayer(Rigidbody2D playerRb)
    {
        if (playerRb == null)
            return;

        Vector2 velocity = playerRb.linearVelocity;
        // Only the vertical speed is replaced, so the player keeps its horizontal motion through
        // the bounce.
        velocity.y = stompBounceForce;
        playerRb.linearVelocity = velocity;
    }

    private Vector2 GetVelocity()
    {
        return rb.linearVelocity;
    }

    private void SetVelocity(Vector2 velocity)
    {
        rb.linearVelocity = velocity;
    }
}
