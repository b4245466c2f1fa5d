/*
 * Puts a skin prefab under a parent transform, chosen by id from a skin database. ApplySkinById
 * resolves the entry, falling back to the database's default skin, and stops with a warning if
 * anything is missing. Only after every check passes does it clear the old skin, spawn the new one
 * and reset its local transform. ApplyDefaultSkin goes through the same path. ClearCurrentSkin
 * either wipes all children of the parent or only the object this component spawned, depending on
 * clearOldSkin.
 */
using UnityEngine;

public class UniversalSkinApplier : MonoBehaviour
{
    [Header("Database")]
    [SerializeField] private SkinDatabase skinDatabase;

    [Header("Skin Parent")]
    [SerializeField] private Transform skinParent;

    [Header("Options")]
    [SerializeField] private bool clearOldSkin = true;

    private GameObject currentSkinObject;
    private string currentSkinId;

    public SkinDatabase SkinDatabase => skinDatabase;
    public string CurrentSkinId => currentSkinId;

    public void ApplySkinById(string skinId)
    {
        if (skinDatabase == null)
        {
            Debug.LogWarning("Nie ustawiono SkinDatabase w UniversalSkinApplier!");
            return;
        }

        if (skinParent == null)
        {
            Debug.LogWarning("Nie ustawiono SkinParent w UniversalSkinApplier!");
            return;
        }

        SkinEntry skin = null;

        // A blank id or one the database can't match both end up on the default skin.
        if (!string.IsNullOrWhiteSpace(skinId))
        {
            skin = skinDatabase.GetSkinById(skinId);
        }

        if (skin == null)
        {
            skin = skinDatabase.GetDefaultSkin();
        }

        if (skin == null)
        {
            Debug.LogWarning("Brak domyślnego skina w SkinDatabase!");
            return;
        }

        if (skin.skinPrefab == null)
        {
            Debug.LogWarning($"Skin '{skin.GetId()}' nie ma ustawionego Skin Prefab!");
            return;
        }

        // Clearing waits until every check has passed, so a failed apply leaves the previous skin
        // in place.
        ClearCurrentSkin();

        currentSkinObject = Instantiate(skin.skinPrefab, skinParent);
        currentSkinObject.transform.localPosition = Vector3.zero;
        currentSkinObject.transform.localRotation = Quaternion.identity;
        currentSkinObject.transform.localScale = Vector3.one;

        // The id comes from the entry actually used, so after a fallback CurrentSkinId reports the
        // default skin's id, not the requested one.
        currentSkinId = skin.GetId();
    }

    public void ApplyDefaultSkin()
    {
        SkinEntry skin = null;

        if (skinDatabase != null)
        {
            skin = skinDatabase.GetDefaultSkin();
        }

        if (skin != null)
        {
            // With no database or no default entry this does nothing and logs no warning.
            ApplySkinById(skin.GetId());
        }
    }

    public void ClearCurrentSkin()
    {
        if (skinParent == null)
        {
            return;
        }

        // In this mode every child of skinParent is destroyed, including ones this component did
        // not spawn.
        if (clearOldSkin)
        {
            for (int i = skinParent.childCount - 1; i >= 0; i--)
            {
                Destroy(skinParent.GetChild(i).gameObject);
            }

            currentSkinObject = null;
            return;
        }

        if (currentSkinObject != null)
        {
            Destroy(currentSkinObject);
            currentSkinObject = null;
        }
    }
}
