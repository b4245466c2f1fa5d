/*
 * Keeps a respawn position for this object and moves it back there, with its motion stopped,
 * whenever its y falls below fallYLimit. Start sets the position from spawnPoint or, if there is
 * none, from where the object starts. Checkpoints later replace it.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class FallRespawn : MonoBehaviour
{
    [Header("Fall Limit")]
    [SerializeField] private float fallYLimit = -10f;

    [Header("Initial Respawn")]
    [SerializeField] private Transform spawnPoint;

    private Rigidbody2D rb;
    private Vector3 currentRespawnPosition;
    /// <summary>
    /// False until Start or a checkpoint sets a position; Respawn only logs a warning before then.
    /// </summary>
    private bool hasRespawnPosition;

    public Vector3 CurrentRespawnPosition => currentRespawnPosition;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void Start()
    {
        if (spawnPoint != null)
        {
            SetInitialSpawn(spawnPoint.position);
        }
        else
        {
            SetInitialSpawn(transform.position);
            Debug.LogWarning("Nie ustawiono SpawnPoint w FallRespawn. Używam pozycji startowej gracza.");
        }
    }

    private void Update()
    {
        if (transform.position.y < fallYLimit)
        {
            Respawn();
        }
    }

    public void SetInitialSpawn(Vector3 position)
    {
        currentRespawnPosition = position;
        hasRespawnPosition = true;
    }

    /// <summary>
    /// Identical to SetInitialSpawn; the latest call wins.
    /// </summary>
    public void SetCheckpoint(Vector3 position)
    {
        currentRespawnPosition = position;
        hasRespawnPosition = true;
    }

    public void Respawn()
    {
        if (!hasRespawnPosition)
        {
            Debug.LogWarning("Brak pozycji respawnu w FallRespawn.");
            return;
        }

        // Setting the transform places the body directly at the stored point, and zeroing the
        // velocity afterwards stops the fall from continuing.
        transform.position = currentRespawnPosition;

        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }
    }
}
