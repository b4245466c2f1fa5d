/*
 * Fires projectile prefabs on a repeating timer while the component is enabled, aiming each shot
 * at the nearest active player or along a fixed direction. Enabling starts the timing coroutine
 * and disabling stops it, so every re-enable begins again with the first-shot delay. Each shot
 * creates a projectile at the fire point and gives it a direction, a speed and this transform as
 * its owner.
 */
using System.Collections;
using UnityEngine;

public class Cannon2D : MonoBehaviour
{
    [Header("Shooting")]
    [SerializeField] private CannonProjectile2D projectilePrefab;
    [SerializeField] private Transform firePoint;
    [SerializeField] private float fireInterval = 2f;
    [SerializeField] private float projectileSpeed = 8f;
    [SerializeField] private float firstShotDelay = 2f;

    [Header("Aiming")]
    [SerializeField] private bool aimAtNearestPlayer = true;
    [SerializeField] private Vector2 fixedDirection = Vector2.right;

    /// <summary>
    /// Handle of the running firing loop, kept so OnDisable can stop exactly this coroutine.
    /// </summary>
    private Coroutine shootingCoroutine;

    private void OnEnable()
    {
        shootingCoroutine = StartCoroutine(ShootingRoutine());
    }

    private void OnDisable()
    {
        if (shootingCoroutine != null)
        {
            StopCoroutine(shootingCoroutine);
            shootingCoroutine = null;
        }
    }

    private IEnumerator ShootingRoutine()
    {
        if (firstShotDelay > 0f)
        {
            yield return new WaitForSeconds(firstShotDelay);
        }

        while (enabled)
        {
            Fire();
            // The wait is clamped to at least 0.05 s, so a zero or negative interval still pauses
            // between shots instead of firing every frame.
            yield return new WaitForSeconds(Mathf.Max(0.05f, fireInterval));
        }
    }

    public void Fire()
    {
        if (projectilePrefab == null)
        {
            Debug.LogWarning("Brak Projectile Prefab w Cannon2D na obiekcie: " + name);
            return;
        }

        // Without an assigned fire point, shots leave from the cannon's own position.
        Transform spawnPoint = firePoint != null ? firePoint : transform;
        Vector2 shotDirection = GetShotDirection(spawnPoint.position);

        CannonProjectile2D projectile = Instantiate(
            projectilePrefab,
            spawnPoint.position,
            Quaternion.identity
        );

        // Passing the cannon's transform lets the projectile ignore hits on the cannon and its
        // children.
        projectile.Initialize(shotDirection, projectileSpeed, transform);
    }

    private Vector2 GetShotDirection(Vector3 fromPosition)
    {
        if (aimAtNearestPlayer)
        {
            Transform player = FindNearestPlayer(fromPosition);

            if (player != null)
            {
                Vector2 toPlayer = (Vector2)(player.position - fromPosition);

                // A player closer than about 0.03 units gives no usable direction, so aiming falls
                // through to the fixed direction.
                if (toPlayer.sqrMagnitude > 0.001f)
                {
                    return toPlayer.normalized;
                }
            }
        }

        if (fixedDirection.sqrMagnitude < 0.001f)
        {
            // A zero fixed direction cannot be normalized, so shots go right.
            return Vector2.right;
        }

        return fixedDirection.normalized;
    }

    private Transform FindNearestPlayer(Vector3 fromPosition)
    {
        // Scans the scene for players on every shot and compares squared distances, which rank the
        // same as real distances without a square root. Inactive players are skipped, and null is
        // returned when none remain.
        PlayerMovement2D[] players = FindObjectsOfType<PlayerMovement2D>();
        Transform nearestPlayer = null;
        float nearestDistance = float.MaxValue;

        foreach (PlayerMovement2D player in players)
        {
            if (player == null || !player.gameObject.activeInHierarchy)
            {
                continue;
            }

            float distance = (player.transform.position - fromPosition).sqrMagnitude;

            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearestPlayer = player.transform;
            }
        }

        return nearestPlayer;
    }
}
