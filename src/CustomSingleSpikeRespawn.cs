/*
 * Respawns the player through the shared level runtime when it touches this object, whether by
 * trigger or by collision. An assigned player Transform decides who counts as the player. Without
 * one, any object with PlayerMovement2D or CustomSingleRuntimeRespawn in its parents counts, and
 * the object carrying that component is the one that gets moved.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class CustomSingleSpikeRespawn : MonoBehaviour
{
    [Header("Player")]
    [SerializeField] private Transform player;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!IsPlayer(other.transform))
            return;

        Respawn(other.gameObject);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!IsPlayer(collision.transform))
            return;

        Respawn(collision.gameObject);
    }

    private bool IsPlayer(Transform touchedObject)
    {
        if (player != null)
            return touchedObject == player || touchedObject.IsChildOf(player);

        return touchedObject.GetComponentInParent<PlayerMovement2D>() != null ||
               touchedObject.GetComponentInParent<CustomSingleRuntimeRespawn>() != null;
    }

    private void Respawn(GameObject touchedObject)
    {
        GameObject playerObject = player != null
            ? player.gameObject
            : touchedObject.GetComponentInParent<CustomSingleRuntimeRespawn>()?.gameObject;

        // Reached when no player is assigned and no CustomSingleRuntimeRespawn is found; the
        // object with the movement component is tried next.
        if (playerObject == null)
            playerObject = touchedObject.GetComponentInParent<PlayerMovement2D>()?.gameObject;

        if (playerObject == null)
            return;

        if (CustomSingleLevelRuntime.Instance != null)
            CustomSingleLevelRuntime.Instance.RespawnPlayer(playerObject);
    }
}
