/*
 * On Awake, gives the player's solid colliders a physics material with no friction and no bounce,
 * and can lock the body's rotation. The player then slides along walls instead of being held on
 * them by friction, and does not tip over. The material is created on first use and shared by
 * every instance of this component.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D))]
public class PlayerWallAntiStick2D : MonoBehaviour
{
    [Header("Collider settings")]
    [SerializeField] private bool includeChildColliders = true;
    [SerializeField] private bool ignoreTriggerColliders = true;

    [Header("Rigidbody settings")]
    [SerializeField] private bool freezeRotation = true;

    private static PhysicsMaterial2D noFrictionMaterial;

    private void Awake()
    {
        ApplyNoFrictionMaterial();
        ConfigureRigidbody();
    }

    private void ApplyNoFrictionMaterial()
    {
        EnsureMaterialExists();

        // Passing true includes colliders on inactive children too.
        Collider2D[] colliders = includeChildColliders
            ? GetComponentsInChildren<Collider2D>(true)
            : GetComponents<Collider2D>();

        foreach (Collider2D currentCollider in colliders)
        {
            if (currentCollider == null)
                continue;

            if (ignoreTriggerColliders && currentCollider.isTrigger)
                continue;

            // Replaces whatever shared material the collider had before.
            currentCollider.sharedMaterial = noFrictionMaterial;
        }
    }

    private void ConfigureRigidbody()
    {
        Rigidbody2D rb = GetComponent<Rigidbody2D>();

        if (rb == null)
            return;

        if (freezeRotation)
        {
            // OR-ing keeps any position constraints already set.
            rb.constraints |= RigidbodyConstraints2D.FreezeRotation;
        }
    }

    private static void EnsureMaterialExists()
    {
        // A destroyed material also compares equal to null in Unity, so it would be created again
        // here.
        if (noFrictionMaterial != null)
            return;

        noFrictionMaterial = new PhysicsMaterial2D("Player No Friction")
        {
            friction = 0f,
            bounciness = 0f,

            // Bardzo ważne:
            // To zapobiega zapisaniu runtime-withowego materiału do Player.prefab.
            hideFlags =
                HideFlags.DontSave |
                HideFlags.NotEditable |
                HideFlags.HideInHierarchy
        };
    }
}
