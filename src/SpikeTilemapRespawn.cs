/*
 * Local hazard: any trigger or solid contact whose object has a FallRespawn on itself or on a
 * parent calls that component's Respawn.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class SpikeTilemapRespawn : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        TryRespawn(other.transform);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        TryRespawn(collision.transform);
    }

    private void TryRespawn(Transform touchedObject)
    {
        FallRespawn fallRespawn = touchedObject.GetComponentInParent<FallRespawn>();
        if (fallRespawn != null)
        {
            fallRespawn.Respawn();
        }
    }
}
