/*
 * Keeps every player's skin in step across the network. The server holds one skin id per player
 * object in a network variable that all peers read, and each peer applies the skin whenever that
 * value arrives or changes. On spawn, each peer subscribes to changes and shows the current value.
 * The owning peer then reads its locally stored choice and asks the server to set it, and the
 * server checks the id against the skin database before writing it.
 */
using Unity.Netcode;
using Unity.Collections;
using UnityEngine;

[RequireComponent(typeof(UniversalSkinApplier))]
public class NetworkPlayerSkinSync : NetworkBehaviour
{
    private UniversalSkinApplier skinApplier;

    /// <summary>
    /// Starts empty, which ApplyNetworkSkin treats as the default skin, so peers show a skin before
    /// the owner's request reaches the server.
    /// </summary>
    private readonly NetworkVariable<FixedString64Bytes> selectedSkinId =
        new NetworkVariable<FixedString64Bytes>(
            "",
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server
        );

    private void Awake()
    {
        skinApplier = GetComponent<UniversalSkinApplier>();
    }

    public override void OnNetworkSpawn()
    {
        // Subscribing before the first apply means no later change is missed; OnNetworkDespawn
        // removes the same handler.
        selectedSkinId.OnValueChanged += OnSkinChanged;

        // Na starcie pokazuje skin zapisany w zmiennej sieciowej.
        ApplyNetworkSkin(selectedSkinId.Value.ToString());

        // Ale każdy gracz wysyła sam swój lokalnie wybrany skin na serwer.
        if (IsOwner)
        {
            SendLocalSelectedSkinToServer();
        }
    }

    public override void OnNetworkDespawn()
    {
        selectedSkinId.OnValueChanged -= OnSkinChanged;
    }

    private void SendLocalSelectedSkinToServer()
    {
        if (skinApplier == null || skinApplier.SkinDatabase == null)
        {
            Debug.LogWarning("Brak UniversalSkinApplier albo SkinDatabase na graczu multiplayer!");
            return;
        }

        // Falls back to the database default when storage returns nothing; if both are missing, no
        // request is sent and the network value stays as it is.
        SkinEntry localSkin = SkinStorage.GetSelectedSkin(skinApplier.SkinDatabase);

        if (localSkin == null)
        {
            localSkin = skinApplier.SkinDatabase.GetDefaultSkin();
        }

        if (localSkin == null)
        {
            Debug.LogWarning("Nie znaleziono wybranego ani domyślnego skina.");
            return;
        }

        FixedString64Bytes skinId = localSkin.GetId();
        SetSelectedSkinServerRpc(skinId);
    }

    /// <summary>
    /// Runs on the server; with the attribute's default settings only the owning client may invoke
    /// it.
    /// </summary>
    [ServerRpc]
    private void SetSelectedSkinServerRpc(FixedString64Bytes requestedSkinId)
    {
        if (skinApplier == null || skinApplier.SkinDatabase == null)
            return;

        string requestedId = requestedSkinId.ToString();

        // Opcjonalna walidacja: pozwól tylko skiny, które są w bazie.
        if (skinApplier.SkinDatabase.GetSkinById(requestedId) == null)
        {
            SkinEntry defaultSkin = skinApplier.SkinDatabase.GetDefaultSkin();

            if (defaultSkin == null)
                return;

            requestedId = defaultSkin.GetId();
        }

        selectedSkinId.Value = requestedId;
    }

    private void OnSkinChanged(FixedString64Bytes oldSkinId, FixedString64Bytes newSkinId)
    {
        ApplyNetworkSkin(newSkinId.ToString());
    }

    private void ApplyNetworkSkin(string skinId)
    {
        if (skinApplier == null)
            return;

        // Covers the initial empty value as well as any blank id.
        if (string.IsNullOrWhiteSpace(skinId))
        {
            skinApplier.ApplyDefaultSkin();
            return;
        }

        skinApplier.ApplySkinById(skinId);
    }
}
