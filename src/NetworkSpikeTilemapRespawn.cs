/*
 * Server-side hazard: when a player's collider touches this object, either as a trigger or by
 * solid contact, the server finds the player's network object and calls Respawn on its
 * NetworkPlayerRespawn component. Clients ignore the contact, so only the server starts a respawn.
 */
using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(Collider2D))]
public class NetworkSpikeTilemapRespawn : NetworkBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!IsServer)
            return;

        // Searches upward because the touching collider may sit on a child of the player object;
        // network objects that are not player objects are skipped.
        NetworkObject networkObject = other.GetComponentInParent<NetworkObject>();

        if (networkObject == null || !networkObject.IsPlayerObject)
            return;

        NetworkPlayerRespawn respawn =
            networkObject.GetComponent<NetworkPlayerRespawn>();

        if (respawn != null)
        {
            respawn.Respawn();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!IsServer)
            return;

        NetworkObject networkObject =
            collision.transform.GetComponentInParent<NetworkObject>();

        if (networkObject == null || !networkObject.IsPlayerObject)
            return;

        NetworkPlayerRespawn respawn =
            networkObject.GetComponent<NetworkPlayerRespawn>();

        if (respawn != null)
        {
            respawn.Respawn();
        }
    }
}
