/*
 * Arrow-key platformer movement. Update samples the keyboard each frame, stores the horizontal
 * direction and handles jumps. FixedUpdate turns that direction into horizontal velocity on the
 * Rigidbody2D and keeps whatever vertical velocity the physics produced. A jump is allowed only
 * while a small circle at groundCheck overlaps the ground layer.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerMovement2D : MonoBehaviour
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
    private bool isGrounded;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        Keyboard keyboard = Keyboard.current;

        if (keyboard == null)
            return;

        CheckGround();

        // Ruch lewo/prawo:
        // lewo = -1, prawo = 1, brak klawiszy = 0
        horizontalInput = 0f;

        // Left is checked first, so holding both arrows moves left.
        if (keyboard.leftArrowKey.isPressed)
        {
            horizontalInput = -1f;
        }
        else if (keyboard.rightArrowKey.isPressed)
        {
            horizontalInput = 1f;
        }

        // Skok tylko gdy naciśniesz strzałkę w górę i gracz stoi na ziemi
        if (keyboard.upArrowKey.wasPressedThisFrame && isGrounded)
        {
            Jump();
        }
    }

    private void FixedUpdate()
    {
        // Overwrites x on every physics step: with moveSpeed 6 and left held, x becomes -6 units
        // per second, and with no key x drops to 0 at once.
        SetVelocity(new Vector2(horizontalInput * moveSpeed, GetVelocity().y));
    }

    private void CheckGround()
    {
        if (groundCheck == null)
        {
            isGrounded = false;
            return;
        }

        isGrounded = Physics2D.OverlapCircle(
            groundCheck.position,
            groundCheckRadius,
            groundLayer
        );
    }

    private void Jump()
    {
        // Sets vertical speed directly to jumpForce instead of adding a force, so every jump
        // starts at the same upward speed whatever the current fall speed.
        SetVelocity(new Vector2(GetVelocity().x, jumpForce));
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
            return;

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
    }
}
