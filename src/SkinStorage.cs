/*
 * Persists skin ownership and the selected skin in PlayerPrefs, keyed by each entry's GetId value,
 * and saves after every write.
 */
using UnityEngine;

public static class SkinStorage
{
    private const string SelectedSkinKey = "SelectedSkinId";
    private const string OwnedSkinPrefix = "OwnedSkin_";

    public static bool IsOwned(SkinEntry skin)
    {
        if (skin == null)
            return false;

        if (skin.ownedByDefault)
            return true;

        // A skin counts as owned only when the stored flag is exactly 1, and a missing key reads
        // as 0; entries flagged ownedByDefault never need a key.
        return PlayerPrefs.GetInt(GetOwnedKey(skin), 0) == 1;
    }

    public static void SetOwned(SkinEntry skin)
    {
        if (skin == null)
            return;

        PlayerPrefs.SetInt(GetOwnedKey(skin), 1);
        PlayerPrefs.Save();
    }

    public static void SetSelectedSkin(SkinEntry skin)
    {
        if (skin == null)
            return;

        PlayerPrefs.SetString(SelectedSkinKey, skin.GetId());
        PlayerPrefs.Save();
    }

    public static SkinEntry GetSelectedSkin(SkinDatabase database)
    {
        if (database == null)
            return null;

        string selectedSkinId = PlayerPrefs.GetString(SelectedSkinKey, "");

        // A blank id, or one no longer in the database, falls through to the default, which is
        // then written back so later reads find it directly.
        if (!string.IsNullOrWhiteSpace(selectedSkinId))
        {
            SkinEntry selectedSkin = database.GetSkinById(selectedSkinId);

            if (selectedSkin != null)
                return selectedSkin;
        }

        SkinEntry defaultSkin = database.GetDefaultSkin();

        if (defaultSkin != null)
        {
            SetSelectedSkin(defaultSkin);
        }

        return defaultSkin;
    }

    private static string GetOwnedKey(SkinEntry skin)
    {
        // Because the key uses GetId, an entry without a skinId whose skinName changes gets a new
        // key and reads as not owned.
        return OwnedSkinPrefix + skin.GetId();
    }
}
