/*
 * Single-player coin that awards its value to the first touching object with PlayerCoins in its
 * parent chain and then destroys itself; the collected flag stops a repeat award before the
 * destruction takes effect.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class CustomSingleCoinPickup : MonoBehaviour
{
    [SerializeField] private int coinValue = 1;

    private bool collected;

    /// <summary>
    /// Runs in the editor when the component is added or reset, and marks the required collider as
    /// a trigger so OnTriggerEnter2D fires.
    /// </summary>
    private void Reset()
    {
        Collider2D col = GetComponent<Collider2D>();
        col.isTrigger = true;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (collected)
        {
            return;
        }

        PlayerCoins playerCoins = other.GetComponentInParent<PlayerCoins>();

        if (playerCoins == null)
        {
            return;
        }

        collected = true;
        playerCoins.AddCoin(coinValue);
        Destroy(gameObject);
    }
}
