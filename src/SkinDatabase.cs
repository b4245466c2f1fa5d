/*
 * Skin catalogue asset: each entry carries display data, a price and a prefab, and the database
 * looks entries up by a derived id and picks a default.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SkinEntry
{
    [Header("Info")]
    public string skinId;

    public string skinName;

    [Header("Price")]
    public int price = 0;

    public bool ownedByDefault = false;

    [Header("Visuals")]
    public Sprite icon;

    public GameObject skinPrefab;

    /// <summary>
    /// The id falls back from skinId to skinName to the prefab name, then to a fixed text, so
    /// entries that set none of these all share the same id.
    /// </summary>
    public string GetId()
    {
        if (!string.IsNullOrWhiteSpace(skinId))
            return skinId;

        if (!string.IsNullOrWhiteSpace(skinName))
            return skinName;

        if (skinPrefab != null)
            return skinPrefab.name;

        return "Skin";
    }
}

[CreateAssetMenu(fileName = "SkinDatabase", menuName = "Game/Skin Database")]
public class SkinDatabase : ScriptableObject
{
    public List<SkinEntry> skins = new List<SkinEntry>();

    public SkinEntry GetSkinById(string skinId)
    {
        foreach (SkinEntry skin in skins)
        {
            // Exact, case-sensitive match; when ids repeat, the first entry in the list wins.
            if (skin.GetId() == skinId)
                return skin;
        }

        return null;
    }

    public SkinEntry GetDefaultSkin()
    {
        foreach (SkinEntry skin in skins)
        {
            // Returns the first entry flagged ownedByDefault, else the list's first entry, or null
            // for an empty list.
            if (skin.ownedByDefault)
                return skin;
        }

        if (skins.Count > 0)
            return skins[0];

        return null;
    }
}
