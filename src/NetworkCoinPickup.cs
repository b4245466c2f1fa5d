/*
 * Server-only trigger that reacts to the first object with NetworkPlayerRespawn in its parents. It
 * adds coinValue to the team total through NetworkLevelGameManager and then despawns the coin's
 * network object for all peers.
 */
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Moneta synchronizowana siecią.
///
/// Gdy pierwszy gracz dotknie monety:
/// server dodaje punkty drużynie,
/// a moneta zostaje despawnięta dla wszystkich.
/// </summary>
[RequireComponent(typeof(NetworkObject))]
[RequireComponent(typeof(Collider2D))]
public class NetworkCoinPickup : NetworkBehaviour
{
    [Header("Coin")]
    [SerializeField] private int coinValue = 1;

    /// <summary>
    /// Stops a second trigger contact, arriving before the despawn takes effect, from adding the
    /// value twice.
    /// </summary>
    private bool collected;

    /// <summary>
    /// Unity calls this when the component is added or reset in the editor. Making the collider a
    /// trigger is what lets OnTriggerEnter2D fire.
    /// </summary>
    private void Reset()
    {
        GetComponent<Collider2D>().isTrigger = true;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!IsServer)
        {
            return;
        }

        if (collected)
        {
            return;
        }

        NetworkPlayerRespawn player = other.GetComponentInParent<NetworkPlayerRespawn>();

        if (player == null)
        {
            return;
        }

        collected = true;

        if (NetworkLevelGameManager.Instance != null)
        {
            NetworkLevelGameManager.Instance.AddTeamCoins(coinValue);
        }
        else
        {
            Debug.LogWarning(
                "Brak NetworkLevelGameManager.Instance — moneta nie dodała punktów."
            );
        }

        NetworkObject.Despawn(true);
    }
}
