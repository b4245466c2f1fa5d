/*
 * Handles the server side of player respawning. Each frame, the server checks whether the player
 * has fallen below fallYLimit. It then moves the player to a checkpoint, the initial spawn, a
 * spawn position from the level manager, or the origin, in that order of preference. Every public
 * method does nothing off the server.
 */
using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(NetworkObject))]
[RequireComponent(typeof(Rigidbody2D))]
public class NetworkPlayerRespawn : NetworkBehaviour
{
    [Header("Fall Respawn")]
    [SerializeField] private float fallYLimit = -10f;

    private Rigidbody2D rb;

    private Vector3 initialSpawnPosition;
    private Vector3 checkpointPosition;

    private bool hasInitialSpawn;
    private bool hasCheckpoint;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        if (!IsServer)
        {
            return;
        }

        // With the default limit of -10, a y of -10.5 triggers a respawn. This repeats each frame
        // until the player is back above the limit.
        if (transform.position.y < fallYLimit)
        {
            Respawn();
        }
    }

    /// <summary>
    /// Setting a new initial spawn also drops any checkpoint, so later respawns return here.
    /// </summary>
    public void SetInitialSpawn(Vector3 position)
    {
        if (!IsServer)
        {
            return;
        }

        initialSpawnPosition = position;
        hasInitialSpawn = true;
        hasCheckpoint = false;
    }

    public void SetCheckpoint(Vector3 position)
    {
        if (!IsServer)
        {
            return;
        }

        checkpointPosition = position;
        hasCheckpoint = true;
    }

    public void Respawn()
    {
        if (!IsServer)
        {
            return;
        }

        Vector3 targetPosition;

        if (hasCheckpoint)
        {
            targetPosition = checkpointPosition;
        }
        else if (hasInitialSpawn)
        {
            targetPosition = initialSpawnPosition;
        }
        else if (NetworkLevelGameManager.Instance != null)
        {
            targetPosition = NetworkLevelGameManager.Instance.GetSpawnPosition(OwnerClientId);
        }
        else
        {
            targetPosition = Vector3.zero;
        }

        RespawnTo(targetPosition);
    }

    /// <summary>
    /// Velocity is zeroed so that falling speed does not carry over to the new position.
    /// </summary>
    public void RespawnTo(Vector3 position)
    {
        if (!IsServer)
        {
            return;
        }

        transform.position = position;

        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }
    }

    /// <summary>
    /// Only the vertical speed is replaced; for example, (3, -8) with force 10 becomes (3, 10).
    /// </summary>
    public void Bounce(float force)
    {
        if (!IsServer)
        {
            return;
        }

        if (rb == null)
        {
            return;
        }

        Vector2 velocity = rb.linearVelocity;
        velocity.y = force;
        rb.linearVelocity = velocity;
    }
}
