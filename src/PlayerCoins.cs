/*
 * Holds one player's coin count for the session and shows it on an optional text label, updated at
 * Start and after every change; it does not write to the persistent CoinBank total.
 */
using TMPro;
using UnityEngine;

public class PlayerCoins : MonoBehaviour
{
    [Header("Coins")]
    [SerializeField] private int coins = 0;

    [Header("UI")]
    [SerializeField] private TextMeshProUGUI coinsText;

    public int Coins
    {
        get
        {
            return coins;
        }
    }

    private void Start()
    {
        UpdateCoinsText();
    }

    public void AddCoin(int amount)
    {
        // The amount is added as given, so a negative value lowers the count.
        coins += amount;
        UpdateCoinsText();
    }

    public void ResetCoins()
    {
        coins = 0;
        UpdateCoinsText();
    }

    private void UpdateCoinsText()
    {
        if (coinsText != null)
        {
            coinsText.text = "Monety: " + coins.ToString();
        }
    }
}
