/*
 * One row of the skin shop. Setup fills the icon, price and button label from the skin and from
 * the owned and selected flags the manager passes in. A click hands the skin back to the manager
 * to buy or select.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SkinShopItemUI : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private Image skinIconImage;
    [SerializeField] private TextMeshProUGUI priceText;
    [SerializeField] private Button actionButton;
    [SerializeField] private TextMeshProUGUI actionButtonText;
    [SerializeField] private GameObject selectedMark;

    private SkinShopManager shopManager;
    private SkinEntry skin;

    public void Setup(
        SkinShopManager manager,
        SkinEntry skinEntry,
        bool isOwned,
        bool isSelected
    )
    {
        shopManager = manager;
        skin = skinEntry;

        if (skinIconImage != null)
        {
            skinIconImage.sprite = skin.icon;
            // Hides the image when the skin has no icon instead of showing an empty sprite.
            skinIconImage.enabled = skin.icon != null;
        }

        if (priceText != null)
        {
            if (isOwned)
            {
                priceText.text = "Kupione";
            }
            else
            {
                priceText.text = "Cena: " + skin.price;
            }
        }

        if (actionButtonText != null)
        {
            // The selected label takes precedence over the owned label, and the owned label over
            // the buy label.
            if (isSelected)
                actionButtonText.text = "Wybrany";
            else if (isOwned)
                actionButtonText.text = "Wybierz";
            else
                actionButtonText.text = "Kup";
        }

        if (selectedMark != null)
            selectedMark.SetActive(isSelected);

        if (actionButton != null)
        {
            // Clearing first keeps a reused row from calling BuyOrSelectSkin more than once per
            // click; listeners added in the Inspector are not removed by this call.
            actionButton.onClick.RemoveAllListeners();
            actionButton.onClick.AddListener(OnButtonClicked);

            actionButton.interactable = !isSelected;
        }
    }

    private void OnButtonClicked()
    {
        if (shopManager != null && skin != null)
        {
            shopManager.BuyOrSelectSkin(skin);
        }
    }
}
