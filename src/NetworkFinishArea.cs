using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Mety etapu synchronizowane siecią.
///
/// Gdy dowolny gracz wejdzie w obszar mety, cały etap kończy się dla wszystkich.
/// </summary>
[RequireComponent(typeof(NetworkObject))]
[RequireComponent(typeof(Collider2D))]
public class NetworkFinishArea : NetworkBehaviour
{
    /// <summary>
    /// Guards against several players, or several colliders on one player, finishing the level more
    /// than once.
    /// </summary>
    private bool finished;

    private void Reset()
    {
        GetComponent<Collider2D>().isTrigger = true;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!IsServer || finished)
        {
            return;
        }

        NetworkObject networkObject = other.GetComponentInParent<NetworkObject>();

        if (networkObject == null || !networkObject.IsPlayerObject)
        {
            return;
        }

        // Set before calling the manager, so repeated triggers stop here even when no manager
        // exists.
        finished = true;

        if (NetworkLevelGameManager.Instance != null)
        {
            NetworkLevelGameManager.Instance.FinishLevel();
        }
    }
}
