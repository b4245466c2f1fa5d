/*
 * Checkpoint trigger for single-player mode. When a player collider enters, it hands the respawn
 * position to whichever respawn system that player uses and switches its visuals from inactive to
 * active. A FallRespawn component found on the player takes priority; otherwise a player with
 * CustomSingleRuntimeRespawn updates the shared CustomSingleLevelRuntime instance.
 */
using UnityEngine;

/// <summary>
/// Lokalny checkpoint dla trybu pojedynczego gracza.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class SinglePlayerCheckpoint : MonoBehaviour
{
    [Header("Respawn Position")]
    [Tooltip("Opcjonalny punkt, w którym gracz ma się odrodzić. Gdy pusty, używana jest pozycja checkpointu.")]
    [SerializeField] private Transform respawnPoint;

    [Header("Options")]
    [SerializeField] private bool activateOnlyOnce = true;

    [Header("Visuals - optional")]
    [SerializeField] private GameObject inactiveVisual;
    [SerializeField] private GameObject activeVisual;

    private bool activated;

    private void Start()
    {
        // Every checkpoint starts with the inactive look.
        UpdateVisuals(false);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // With activateOnlyOnce off, each new entry sets the checkpoint again.
        if (activateOnlyOnce && activated)
            return;

        Vector3 checkpointPosition = GetRespawnPosition();

        FallRespawn fallRespawn = other.GetComponentInParent<FallRespawn>();
        if (fallRespawn != null)
        {
            fallRespawn.SetCheckpoint(checkpointPosition);
            Activate();
            return;
        }

        CustomSingleRuntimeRespawn customRespawn = other.GetComponentInParent<CustomSingleRuntimeRespawn>();
        // Contact from an object with neither component changes nothing and does not use up a
        // once-only checkpoint.
        if (customRespawn != null && CustomSingleLevelRuntime.Instance != null)
        {
            CustomSingleLevelRuntime.Instance.SetCheckpoint(checkpointPosition);
            Activate();
        }
    }

    private Vector3 GetRespawnPosition()
    {
        if (respawnPoint != null)
            return respawnPoint.position;

        return transform.position;
    }

    private void Activate()
    {
        activated = true;
        UpdateVisuals(true);
    }

    private void UpdateVisuals(bool isActive)
    {
        if (inactiveVisual != null)
            inactiveVisual.SetActive(!isActive);

        if (activeVisual != null)
            activeVisual.SetActive(isActive);
    }
}
