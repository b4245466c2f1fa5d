/*
 * Turns a CustomLevelData description into scene content: block and spike cells become tiles, and
 * coins, enemies, cannons, checkpoints and the finish become prefab instances. Single-player
 * builds instantiate local prefabs under one runtime parent, while the server-only network build
 * spawns NetworkObject prefabs without that parent. Every object build also creates a spawn
 * marker, exposed as CurrentSpawnPoint. The build methods add objects without removing earlier
 * ones, so callers clear first with ClearBuiltLevel.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Tilemaps;

public class CustomLevelBuilder : MonoBehaviour
{
    [Header("Tilemaps")]
    [SerializeField] private Tilemap blockTilemap;
    [SerializeField] private Tilemap spikeTilemap;

    [SerializeField] private TileBase blockTile;
    [SerializeField] private TileBase spikeTile;

    [Header("Runtime Parents")]
    [SerializeField] private Transform runtimeObjectsParent;

    [Header("Single Player Prefabs")]
    [SerializeField] private GameObject singleCoinPrefab;
    [SerializeField] private GameObject singleEnemyPrefab;
    [SerializeField] private GameObject singleCannonPrefab;
    [SerializeField] private GameObject singleCheckpointPrefab;
    [SerializeField] private GameObject singleFinishPrefab;
    [SerializeField] private GameObject spawnMarkerPrefab;

    [Header("Multiplayer Network Prefabs")]
    [SerializeField] private GameObject networkCoinPrefab;
    [SerializeField] private GameObject networkEnemyPrefab;
    [SerializeField] private GameObject networkCannonPrefab;
    [SerializeField] private GameObject networkCheckpointPrefab;
    [SerializeField] private GameObject networkFinishPrefab;

    /// <summary>
    /// Marker from the latest build, or null after a clear; it is a local object that is never
    /// spawned over the network.
    /// </summary>
    public Transform CurrentSpawnPoint { get; private set; }

    private void Awake()
    {
        EnsureRuntimeParent();
    }

    public void ClearBuiltLevel()
    {
        if (blockTilemap != null)
        {
            blockTilemap.ClearAllTiles();
        }

        if (spikeTilemap != null)
        {
            spikeTilemap.ClearAllTiles();
        }

        EnsureRuntimeParent();

        // Only children of the runtime parent are removed, so network-spawned objects, which are
        // not parented there, survive a clear. Destroy is deferred to the end of the frame, so the
        // old objects still exist until then.
        for (int i = runtimeObjectsParent.childCount - 1; i >= 0; i--)
        {
            Destroy(runtimeObjectsParent.GetChild(i).gameObject);
        }

        CurrentSpawnPoint = null;
    }

    public void BuildStaticTiles(CustomLevelData data)
    {
        if (data == null)
        {
            return;
        }

        if (blockTilemap != null && blockTile != null)
        {
            // Each tilemap is rebuilt only when both the map and its tile are assigned; otherwise
            // its existing tiles stay as they are.
            blockTilemap.ClearAllTiles();

            foreach (CustomVector3Int cell in data.blockCells)
            {
                blockTilemap.SetTile(cell.ToVector3Int(), blockTile);
            }

            // Shrinks the tilemap bounds to the cells actually set, dropping the extent of cleared
            // tiles.
            blockTilemap.CompressBounds();
        }

        if (spikeTilemap != null && spikeTile != null)
        {
            spikeTilemap.ClearAllTiles();

            foreach (CustomVector3Int cell in data.spikeCells)
            {
                spikeTilemap.SetTile(cell.ToVector3Int(), spikeTile);
            }

            spikeTilemap.CompressBounds();
        }
    }

    public Transform BuildSingleLevelObjects(CustomLevelData data)
    {
        EnsureRuntimeParent();

        if (data == null)
        {
            // Null data returns before any marker is created, leaving CurrentSpawnPoint at its
            // previous value.
            return null;
        }

        // A level without a spawn starts players at the world origin.
        Vector3 spawnPosition = data.hasSpawn ? data.spawnPosition.ToVector3() : Vector3.zero;
        CurrentSpawnPoint = CreateSpawnMarker(spawnPosition);

        foreach (CustomVector2 position in data.coinPositions)
        {
            // A missing prefab only logs a warning; the remaining positions and categories are
            // still built.
            SpawnSinglePrefab(singleCoinPrefab, position.ToVector3(), "coin");
        }

        foreach (CustomVector2 position in data.enemyPositions)
        {
            SpawnSinglePrefab(singleEnemyPrefab, position.ToVector3(), "enemy");
        }

        foreach (CustomVector2 position in data.cannonPositions)
        {
            SpawnSinglePrefab(singleCannonPrefab, position.ToVector3(), "cannon");
        }

        foreach (CustomVector2 position in data.checkpointPositions)
        {
            SpawnSinglePrefab(singleCheckpointPrefab, position.ToVector3(), "checkpoint");
        }

        // A finish is created only for a level flagged with one; otherwise finishPosition is
        // ignored.
        if (data.hasFinish)
        {
            SpawnSinglePrefab(singleFinishPrefab, data.finishPosition.ToVector3(), "finish");
        }

        return CurrentSpawnPoint;
    }

    public Transform BuildSpawnOnly(CustomLevelData data)
    {
        EnsureRuntimeParent();

        // Unlike the other builders, this one accepts null data and places the marker at the
        // origin; it creates no tiles or prefabs.
        Vector3 spawnPosition = data != null && data.hasSpawn ? data.spawnPosition.ToVector3() : Vector3.zero;
        CurrentSpawnPoint = CreateSpawnMarker(spawnPosition);

        return CurrentSpawnPoint;
    }

    public Transform BuildNetworkObjectsAsServer(CustomLevelData data)
    {
        // Clients and runs without a NetworkManager get null and build nothing, because only the
        // server may spawn network objects.
        if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
        {
            return null;
        }

        EnsureRuntimeParent();

        if (data == null)
        {
            return null;
        }

        Vector3 spawnPosition = data.hasSpawn ? data.spawnPosition.ToVector3() : Vector3.zero;
        CurrentSpawnPoint = CreateSpawnMarker(spawnPosition);

        foreach (CustomVector2 position in data.coinPositions)
        {
            SpawnNetworkPrefab(networkCoinPrefab, position.ToVector3(), "coin");
        }

        foreach (CustomVector2 position in data.enemyPositions)
        {
            SpawnNetworkPrefab(networkEnemyPrefab, position.ToVector3(), "enemy");
        }

        foreach (CustomVector2 position in data.cannonPositions)
        {
            SpawnNetworkPrefab(networkCannonPrefab, position.ToVector3(), "cannon");
        }

        foreach (CustomVector2 position in data.checkpointPositions)
        {
            SpawnNetworkPrefab(networkCheckpointPrefab, position.ToVector3(), "checkpoint");
        }

        if (data.hasFinish)
        {
            SpawnNetworkPrefab(networkFinishPrefab, data.finishPosition.ToVector3(), "finish");
        }

        return CurrentSpawnPoint;
    }

    private void SpawnSinglePrefab(GameObject prefab, Vector3 position, string label)
    {
        if (prefab == null)
        {
            Debug.LogWarning("Brak single prefaba dla: " + label + ". Sprawdź CustomLevelBuilder w scenie.");
            return;
        }

        // Passing the parent keeps the given position in world space.
        Instantiate(prefab, position, Quaternion.identity, runtimeObjectsParent);
    }

    private void SpawnNetworkPrefab(GameObject prefab, Vector3 position, string label)
    {
        if (prefab == null)
        {
            Debug.LogWarning("Brak network prefaba dla: " + label + ". Sprawdź CustomLevelBuilder w scenie.");
            return;
        }

        // Network instances stay at the scene root rather than under the runtime parent.
        GameObject instance = Instantiate(prefab, position, Quaternion.identity);
        NetworkObject networkObject = instance.GetComponent<NetworkObject>();

        if (networkObject == null)
        {
            Debug.LogWarning("Prefab network '" + prefab.name + "' nie ma NetworkObject. Obiekt zostanie usunięty.");
            // An instance without a NetworkObject cannot be replicated, so it is destroyed rather
            // than left as a local-only copy.
            Destroy(instance);
            return;
        }

        // Spawning with destroyWithScene set to true destroys the object when its scene unloads.
        networkObject.Spawn(true);
    }

    private Transform CreateSpawnMarker(Vector3 position)
    {
        GameObject spawnMarker;

        if (spawnMarkerPrefab != null)
        {
            spawnMarker = Instantiate(spawnMarkerPrefab, position, Quaternion.identity, runtimeObjectsParent);
        }
        else
        {
            // Without a prefab, an empty object becomes the marker; SetParent keeps the world
            // position, and the position is then set in world space.
            spawnMarker = new GameObject("RuntimeSpawnPoint");
            spawnMarker.transform.SetParent(runtimeObjectsParent);
            spawnMarker.transform.position = position;
        }

        // The name is forced so prefab and fallback markers look the same in the hierarchy.
        spawnMarker.name = "RuntimeSpawnPoint";

        return spawnMarker.transform;
    }

    private void EnsureRuntimeParent()
    {
        // Unity reports a destroyed object as null, so a lost parent is recreated at the scene
        // root on the next call.
        if (runtimeObjectsParent != null)
        {
            return;
        }

        GameObject parentObject = new GameObject("RuntimeCustomLevelObjects");
        runtimeObjectsParent = parentObject.transform;
    }
}
