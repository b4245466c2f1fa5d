/*
 * Server-side cannon that repeatedly spawns networked projectiles, aimed at the nearest spawned
 * player or along a fixed direction. The firing loop starts when the cannon spawns on the server
 * and stops at despawn; while the level is finished it keeps waiting but fires nothing.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

[RequireComponent(typeof(NetworkObject))]
public class NetworkCannon2D : NetworkBehaviour
{
    [Header("Shooting")]
    [SerializeField] private float fireInterval = 2f;
    [SerializeField] private float projectileSpeed = 8f;
    [SerializeField] private float firstShotDelay = 2f;
    [SerializeField] private NetworkCannonProjectile2D projectilePrefab;
    [SerializeField] private Transform firePoint;

    [Header("Aiming")]
    [SerializeField] private bool aimAtNearestPlayer = true;
    [SerializeField] private Vector2 fixedDirection = Vector2.right;

    private Coroutine shootingCoroutine;

    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            // Only the server runs the loop, so clients never spawn projectiles.
            shootingCoroutine = StartCoroutine(ShootingRoutine());
        }
    }

    public override void OnNetworkDespawn()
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

        // The loop ends by itself once the object is no longer spawned.
        while (IsSpawned && IsServer)
        {
            if (NetworkLevelGameManager.Instance == null || !NetworkLevelGameManager.Instance.IsLevelFinished)
            {
                FireOnServer();
            }

            // The interval is floored at 0.05 seconds, e.g. 0 fires every 0.05 seconds, so the
            // loop never yields without waiting.
            yield return new WaitForSeconds(Mathf.Max(0.05f, fireInterval));
        }
    }

    private void FireOnServer()
    {
        if (!IsServer) return;
        if (projectilePrefab == null)
        {
            Debug.LogWarning("Brak Projectile Prefab w NetworkCannon2D na obiekcie: " + name);
            return;
        }

        Transform spawnTransform = firePoint != null ? firePoint : transform;
        Vector2 shootDirection = GetShotDirection(spawnTransform.position);

        NetworkCannonProjectile2D projectileInstance = Instantiate(
            projectilePrefab,
            spawnTransform.position,
            Quaternion.identity
        );

        // Direction, speed and owner are set before Spawn, so the projectile has its velocity when
        // it goes live on the network.
        projectileInstance.InitializeOnServer(shootDirection, projectileSpeed, transform);
        projectileInstance.NetworkObject.Spawn();
    }

    /// <summary>
    /// Aims at the nearest player unless that player sits on the spawn point (squared distance at
    /// most 0.001); otherwise uses fixedDirection, or right when that is zero.
    /// </summary>
    private Vector2 GetShotDirection(Vector3 fromPosition)
    {
        if (aimAtNearestPlayer)
        {
            Transform nearestPlayer = FindNearestPlayer(fromPosition);

            if (nearestPlayer != null)
            {
                Vector2 toPlayer = nearestPlayer.position - fromPosition;

                if (toPlayer.sqrMagnitude > 0.001f)
                {
                    return toPlayer.normalized;
                }
            }
        }

        return fixedDirection.sqrMagnitude < 0.001f ? Vector2.right : fixedDirection.normalized;
    }

    /// <summary>
    /// Rescans the scene on every shot and compares squared distances; only spawned, active players
    /// count, and null is returned if there are none.
    /// </summary>
    private Transform FindNearestPlayer(Vector3 fromPosition)
    {
        NetworkPlayerRespawn[] players = FindObjectsOfType<NetworkPlayerRespawn>();

        Transform nearest = null;
        float nearestDistance = float.MaxValue;

        foreach (NetworkPlayerRespawn player in players)
        {
            if (player == null) continue;
            if (!player.IsSpawned) continue;
            if (!player.gameObject.activeInHierarchy) continue;

            float distance = (player.transform.position - fromPosition).sqrMagnitude;

            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = player.transform;
            }
        }

        return nearest;
    }
}
