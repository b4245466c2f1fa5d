/*
 * Keeps a persistent coin total in PlayerPrefs under one key, reading it fresh on every access and
 * saving to disk after each change; a missing key reads as 0.
 */
using UnityEngine;

public static class CoinBank
{
    private const string TotalCoinsKey = "TotalCoins";

    public static int TotalCoins
    {
        get
        {
            return PlayerPrefs.GetInt(TotalCoinsKey, 0);
        }
    }

    public static void AddCoins(int amount)
    {
        int currentCoins = TotalCoins;
        int newCoins = currentCoins + amount;

        PlayerPrefs.SetInt(TotalCoinsKey, newCoins);
        PlayerPrefs.Save();
    }

    public static bool CanAfford(int amount)
    {
        return TotalCoins >= amount;
    }

    public static bool SpendCoins(int amount)
    {
        // A purchase the total cannot cover returns false and leaves the total unchanged: with 10
        // coins, spending 4 leaves 6, and spending 15 changes nothing.
        if (!CanAfford(amount))
        {
            return false;
        }

        int currentCoins = TotalCoins;
        int newCoins = currentCoins - amount;

        PlayerPrefs.SetInt(TotalCoinsKey, newCoins);
        PlayerPrefs.Save();

        return true;
    }

    public static void ResetCoins()
    {
        PlayerPrefs.SetInt(TotalCoinsKey, 0);
        PlayerPrefs.Save();
    }
}
