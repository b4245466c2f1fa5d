/*
 * Server-side trigger that gives a touching player's NetworkPlayerRespawn a respawn position and
 * sets a server-written NetworkVariable to true. Every peer subscribes to that variable when it
 * spawns and toggles its two optional visual objects from the value. Because of this, activation
 * by any player shows the active look on all clients.
 */
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Checkpoint synchronizowany siecią.
///
/// Po aktywacji przez dowolnego gracza staje się aktywny dla całej drużyny.
/// Gracze, którzy odrodzą się później, zaczną od tego checkpointu.
/// </summary>
[RequireComponent(typeof(NetworkObject))]
[RequireComponent(typeof(Collider2D))]
public class NetworkCheckpoint : NetworkBehaviour
{
    [Header("Respawn Position")]
    [Tooltip("Opcjonalny punkt, w którym gracz ma się odrodzić. Gdy pusty, używana jest pozycja checkpointu.")]
    [SerializeField] private Transform respawnPoint;

    [Header("Visuals - optional")]
    [SerializeField] private GameObject inactiveVisual;
    [SerializeField] private GameObject activeVisual;

    /// <summary>
    /// Only the server writes this and everyone can read it. Nothing in this class sets it back to
    /// false, so once activated the checkpoint stays shown as active.
    /// </summary>
    private readonly NetworkVariable<bool> activatedByAnyone = new NetworkVariable<bool>(
        false,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server
    );

    public override void OnNetworkSpawn()
    {
        activatedByAnyone.OnValueChanged += OnActivationChanged;
        // Applies the value the variable already holds at spawn, because OnValueChanged only
        // reports later changes.
        UpdateVisuals(activatedByAnyone.Value);
    }

    public override void OnNetworkDespawn()
    {
        // Mirrors the subscription made at spawn so a despawned object stops handling value
        // changes.
        activatedByAnyone.OnValueChanged -= OnActivationChanged;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!IsServer)
        {
            return;
        }

        // Searches up the parent chain, so a collider on a child object of the player still
        // counts.
        NetworkObject networkObject = other.GetComponentInParent<NetworkObject>();

        if (networkObject == null || !networkObject.IsPlayerObject)
        {
            return;
        }

        NetworkPlayerRespawn player = networkObject.GetComponent<NetworkPlayerRespawn>();

        if (player == null)
        {
            return;
        }

        // Falls back to the checkpoint's own position when no respawn point is assigned.
        Vector3 checkpointPosition =
            respawnPoint != null
                ? respawnPoint.position
                : transform.position;

        // Runs on every entry, not only the first, so each player who touches the checkpoint gets
        // this position.
        player.SetCheckpoint(checkpointPosition);

        // Checkpoint jest współdzielony - aktywacja widoczna od razu dla wszystkich.
        activatedByAnyone.Value = true;
    }

    private void OnActivationChanged(bool oldValue, bool newValue)
    {
        UpdateVisuals(newValue);
    }

    private void UpdateVisuals(bool isActive)
    {
        if (inactiveVisual != null)
        {
            inactiveVisual.SetActive(!isActive);
        }

        if (activeVisual != null)
        {
            activeVisual.SetActive(isActive);
        }
    }
}
