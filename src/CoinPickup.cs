/*
 * Trigger pickup that adds its value to the first touching object with PlayerCoins in its parent
 * chain and then destroys itself; the collected flag blocks a second award before the destruction
 * takes effect.
 */
using UnityEngine;

public class CoinPickup : MonoBehaviour
{
    [Header("Coin")]
    [SerializeField] private int coinValue = 1;

    private bool collected;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (collected)
        {
            return;
        }

        PlayerCoins playerCoins = other.GetComponentInParent<PlayerCoins>();

        if (playerCoins != null)
        {
            collected = true;
            playerCoins.AddCoin(coinValue);
            Destroy(gameObject);
        }
    }
}
