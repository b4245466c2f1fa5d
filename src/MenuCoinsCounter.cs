/*
 * Shows CoinBank's total in a menu label on start and after ResetCoins, which empties the bank and
 * refreshes the text.
 */
using TMPro;
using UnityEngine;

public class MenuCoinsCounter : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TextMeshProUGUI totalCoinsText;

    private void Start()
    {
        UpdateCoinsText();
    }

    public void UpdateCoinsText()
    {
        if (totalCoinsText != null)
        {
            totalCoinsText.text = "Monety: " + CoinBank.TotalCoins;
        }
    }

    public void ResetCoins()
    {
        CoinBank.ResetCoins();
        UpdateCoinsText();
    }
}
