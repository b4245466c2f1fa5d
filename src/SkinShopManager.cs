/*
 * Builds the skin shop from the database and handles purchases. Each time the object is enabled,
 * and after each buy or select, the list is torn down and rebuilt with one row per entry. The coin
 * count and selected-skin preview are refreshed at the same time. Ownership and selection are kept
 * in SkinStorage and coins in CoinBank, so the rows only display that state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SkinShopManager : MonoBehaviour
{
    [Header("Database")]
    [SerializeField] private SkinDatabase skinDatabase;

    [Header("ScrollView")]
    [SerializeField] private Transform skinsContentParent;
    [SerializeField] private SkinShopItemUI skinItemPrefab;

    [Header("Selected Skin Preview")]
    [SerializeField] private Image selectedSkinIcon;

    [Header("Coins UI")]
    [SerializeField] private TextMeshProUGUI totalCoinsText;

    [Header("Optional Status Text")]
    [SerializeField] private TextMeshProUGUI statusText;

    private void OnEnable()
    {
        RefreshShop();
    }

    public void RefreshShop()
    {
        // Coins and the preview are updated before the setup check, so they still refresh when the
        // list cannot be built.
        ClearOldItems();
        UpdateCoinsText();
        UpdateSelectedSkinPreview();

        if (skinDatabase == null || skinItemPrefab == null || skinsContentParent == null)
        {
            Debug.LogWarning("Nie ustawiono SkinDatabase, SkinItemPrefab albo SkinsContentParent w SkinShopManager!");
            return;
        }

        // Read once for the whole loop; rows are compared by id, so the selected mark appears on
        // every entry that shares that id.
        SkinEntry selectedSkin = SkinStorage.GetSelectedSkin(skinDatabase);

        foreach (SkinEntry skin in skinDatabase.skins)
        {
            SkinShopItemUI item = Instantiate(
                skinItemPrefab,
                skinsContentParent
            );

            bool owned = SkinStorage.IsOwned(skin);
            bool selected = selectedSkin != null && selectedSkin.GetId() == skin.GetId();

            item.Setup(this, skin, owned, selected);
        }
    }

    public void BuyOrSelectSkin(SkinEntry skin)
    {
        if (skin == null)
            return;

        if (SkinStorage.IsOwned(skin))
        {
            SkinStorage.SetSelectedSkin(skin);
            SetStatus("Wybrano skina: " + skin.skinName);
            RefreshShop();
            return;
        }

        // SpendCoins must succeed before anything is granted; on failure only the status text
        // changes and the list is not rebuilt.
        if (!CoinBank.SpendCoins(skin.price))
        {
            SetStatus("Za mało monet!");
            return;
        }

        // Ownership is stored before the refresh so the rebuilt row shows the skin as bought and
        // selected.
        SkinStorage.SetOwned(skin);
        SkinStorage.SetSelectedSkin(skin);

        SetStatus("Kupiono skina: " + skin.skinName);
        RefreshShop();
    }

    private void ClearOldItems()
    {
        if (skinsContentParent == null)
            return;

        // Destroy takes effect at the end of the frame, so the old rows are still present until
        // then.
        for (int i = skinsContentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(skinsContentParent.GetChild(i).gameObject);
        }
    }

    private void UpdateSelectedSkinPreview()
    {
        if (selectedSkinIcon == null || skinDatabase == null)
            return;

        SkinEntry selectedSkin = SkinStorage.GetSelectedSkin(skinDatabase);

        if (selectedSkin != null && selectedSkin.icon != null)
        {
            selectedSkinIcon.sprite = selectedSkin.icon;
            selectedSkinIcon.enabled = true;
        }
        else
        {
            selectedSkinIcon.enabled = false;
        }
    }

    private void UpdateCoinsText()
    {
        if (totalCoinsText != null)
        {
            totalCoinsText.text = "Monety: " + CoinBank.TotalCoins;
        }
    }

    private void SetStatus(string message)
    {
        if (statusText != null)
            statusText.text = message;
    }
}
