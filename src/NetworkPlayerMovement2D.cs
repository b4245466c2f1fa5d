/*
 * Moves a 2D player under server authority. The owning client reads the arrow keys every frame and
 * sends them in a ServerRpc. The server keeps the latest input and turns it into Rigidbody2D
 * velocity in FixedUpdate. Non-server instances switch off their body's simulation, so only the
 * server runs physics for it. When NetworkLevelGameManager reports the level finished, input is
 * dropped and velocity is zeroed.
 */
using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(NetworkObject))]
[RequireComponent(typeof(Rigidbody2D))]
public class NetworkPlayerMovement2D : NetworkBehaviour
{
    [Header("Movement")]
    [SerializeField] private float moveSpeed = 6f;
    [SerializeField] private float jumpForce = 12f;

    [Header("Ground Check")]
    [SerializeField] private Transform groundCheck;
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private float groundCheckRadius = 0.2f;

    private Rigidbody2D rb;

    private float horizontalInput;
    private bool jumpRequested;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// With simulated set to false, clients do not run physics for this body.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (!IsServer)
        {
            if (rb != null)
            {
                rb.simulated = false;
            }
        }
    }

    /// <summary>
    /// Input is sent every frame, even when it has not changed. If both arrows are held, Left wins
    /// because it is checked first.
    /// </summary>
    private void Update()
    {
        if (!IsOwner)
        {
            return;
        }

        if (IsLevelFinished())
        {
            return;
        }

        float input = 0f;

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            input = -1f;
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            input = 1f;
        }

        bool jumpPressed = Input.GetKeyDown(KeyCode.UpArrow);

        SubmitInputServerRpc(input, jumpPressed);
    }

    /// <summary>
    /// The horizontal speed is replaced each step; for example, input -1 with moveSpeed 6 gives x =
    /// -6. The vertical speed is kept from physics unless a grounded jump sets it to jumpForce (12
    /// by default). The jump flag is cleared every step, so a press made while in the air is
    /// dropped and not buffered.
    /// </summary>
    private void FixedUpdate()
    {
        if (!IsServer)
        {
            return;
        }

        if (IsLevelFinished())
        {
            horizontalInput = 0f;
            jumpRequested = false;
            SetVelocity(Vector2.zero);
            return;
        }

        Vector2 velocity = GetVelocity();

        velocity.x = horizontalInput * moveSpeed;

        if (jumpRequested && IsGrounded())
        {
            velocity.y = jumpForce;
        }

        jumpRequested = false;

        SetVelocity(velocity);
    }

    /// <summary>
    /// This default ServerRpc only accepts calls from the owner. Later calls overwrite
    /// horizontalInput, but jumpRequested stays true until the next FixedUpdate, so a press between
    /// physics steps is not lost.
    /// </summary>
    [ServerRpc]
    private void SubmitInputServerRpc(float input, bool jumpPressed)
    {
        if (IsLevelFinished())
        {
            horizontalInput = 0f;
            jumpRequested = false;
            return;
        }

        horizontalInput = input;

        if (jumpPressed)
        {
            jumpRequested = true;
        }
    }

    public void StopMovementOnServer()
    {
        if (!IsServer)
        {
            return;
        }

        horizontalInput = 0f;
        jumpRequested = false;

        SetVelocity(Vector2.zero);
    }

    private bool IsLevelFinished()
    {
        return NetworkLevelGameManager.Instance != null && NetworkLevelGameManager.Instance.IsLevelFinished;
    }

    /// <summary>
    /// Without a groundCheck the player never counts as grounded and so can never jump.
    /// </summary>
    private bool IsGrounded()
    {
        if (groundCheck == null)
        {
            return false;
        }

        return Physics2D.OverlapCircle(
            groundCheck.position,
            groundCheckRadius,
            groundLayer
        );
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
        if (groundCheck == null)
        {
            return;
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
    }
}
