using UnityEngine;

/// <summary>
/// Skin loader for the single-player game.
///
/// It reads the selected skin id from PlayerPrefs and applies it in the scene.
/// If the selected skin is missing, the default skin is used.
/// </summary>
[RequireComponent(typeof(UniversalSkinApplier))]
public class LocalPlayerSkinLoader : MonoBehaviour
{
    private UniversalSkinApplier skinApplier;

    private void Awake()
    {
        skinApplier = GetComponent<UniversalSkinApplier>();
    }

    private void Start()
    {
        ApplySelectedSkin();
    }

    /// <summary>
    /// Does nothing without an applier or database; a selected skin missing from it falls back to
    /// the default.
    /// </summary>
    public void ApplySelectedSkin()
    {
        if (skinApplier == null || skinApplier.SkinDatabase == null)
            return;

        SkinEntry selectedSkin = SkinStorage.GetSelectedSkin(skinApplier.SkinDatabase);

        if (selectedSkin != null)
        {
            skinApplier.ApplySkinById(selectedSkin.GetId());
            return;
        }

        skinApplier.ApplyDefaultSkin();
    }
}
