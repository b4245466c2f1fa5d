/*
 * Synchronises a player's cosmetic skin. The owner reads its locally stored choice and sends the
 * id to the server. The server checks the id against the database, falls back to the default skin,
 * and writes the result to a NetworkVariable that only the server may write. Every instance
 * applies the current value on spawn and again on each change, by instantiating the skin prefab
 * under skinParent.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class NetworkPlayerSkinApplier : NetworkBehaviour
{
    [Header("Database")]
    [SerializeField] private SkinDatabase skinDatabase;

    [Header("Skin Parent")]
    [SerializeField] private Transform skinParent;

    [Header("Options")]
    [SerializeField] private bool clearOldSkin = true;

    /// <summary>
    /// Starts empty; ApplySkin treats an empty id as a request for the default skin.
    /// </summary>
    private readonly NetworkVariable<FixedString64Bytes> selectedSkinId =
        new NetworkVariable<FixedString64Bytes>(
            new FixedString64Bytes(""),
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server
        );

    /// <summary>
    /// The handler is attached before the current value is applied. OnValueChanged only reports
    /// later changes, so the value already present at spawn must be applied here by hand.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        selectedSkinId.OnValueChanged += OnSkinChanged;
        ApplySkin(selectedSkinId.Value.ToString());

        // Only the owning client reports its own choice; other instances just display what the
        // server sets.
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
        if (skinDatabase == null)
        {
            Debug.LogWarning("Nie ustawiono SkinDatabase w NetworkPlayerSkinApplier!");
            return;
        }

        SkinEntry selectedSkin = SkinStorage.GetSelectedSkin(skinDatabase);

        if (selectedSkin == null)
        {
            Debug.LogWarning("Nie znaleziono wybranego skina.");
            return;
        }

        string skinId = selectedSkin.GetId();

        if (string.IsNullOrWhiteSpace(skinId))
        {
            Debug.LogWarning("Wybrany skin ma puste ID.");
            return;
        }

        SetSelectedSkinServerRpc(skinId);
    }

    /// <summary>
    /// An unknown id is replaced by the default skin's id. If there is no default either, the
    /// variable keeps its previous value.
    /// </summary>
    [ServerRpc]
    private void SetSelectedSkinServerRpc(string skinId)
    {
        if (skinDatabase == null)
        {
            Debug.LogWarning("Nie ustawiono SkinDatabase na serwerze w NetworkPlayerSkinApplier!");
            return;
        }

        SkinEntry skin = skinDatabase.GetSkinById(skinId);

        if (skin == null)
        {
            SkinEntry defaultSkin = skinDatabase.GetDefaultSkin();

            if (defaultSkin == null)
            {
                Debug.LogWarning("Nie znaleziono skina ani domyślnego skina.");
                return;
            }

            skinId = defaultSkin.GetId();
        }

        // Writing the variable raises OnSkinChanged on the server and on clients, which rebuilds
        // the visible skin.
        selectedSkinId.Value = new FixedString64Bytes(skinId);
    }

    private void OnSkinChanged(FixedString64Bytes oldSkinId, FixedString64Bytes newSkinId)
    {
        ApplySkin(newSkinId.ToString());
    }

    /// <summary>
    /// A blank or unknown id falls back to the default skin. If there is no usable prefab, the
    /// current visuals are left as they are.
    /// </summary>
    private void ApplySkin(string skinId)
    {
        if (skinDatabase == null)
        {
            return;
        }

        if (skinParent == null)
        {
            Debug.LogWarning("Nie ustawiono SkinParent w NetworkPlayerSkinApplier!");
            return;
        }

        SkinEntry skin = null;

        if (!string.IsNullOrWhiteSpace(skinId))
        {
            skin = skinDatabase.GetSkinById(skinId);
        }

        if (skin == null)
        {
            skin = skinDatabase.GetDefaultSkin();
        }

        if (skin == null || skin.skinPrefab == null)
        {
            Debug.LogWarning("Brak skina albo prefab skina jest pusty.");
            return;
        }

        // Destroys every existing child of skinParent, walking the indices from last to first.
        if (clearOldSkin)
        {
            for (int i = skinParent.childCount - 1; i >= 0; i--)
            {
                Destroy(skinParent.GetChild(i).gameObject);
            }
        }

        // The local transform is reset so that the skin sits at skinParent's origin with no
        // rotation and unit scale, whatever the prefab itself stores.
        GameObject spawnedSkin = Instantiate(skin.skinPrefab, skinParent);
        spawnedSkin.transform.localPosition = Vector3.zero;
        spawnedSkin.transform.localRotation = Quaternion.identity;
        spawnedSkin.transform.localScale = Vector3.one;
    }
}
