/*
 * Trigger zone that ends the level once, when a collider belonging to an object with PlayerCoins
 * in its parents enters; the finished flag blocks repeated calls.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class CustomSingleFinishArea : MonoBehaviour
{
    private bool finished;

    private void Reset()
    {
        GetComponent<Collider2D>().isTrigger = true;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (finished)
            return;

        if (other.GetComponentInParent<PlayerCoins>() == null)
            return;

        finished = true;

        if (CustomSingleLevelRuntime.Instance != null)
            CustomSingleLevelRuntime.Instance.FinishLevel();
    }
}
