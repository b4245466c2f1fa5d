/*
 * Shares the selected custom level across a networked session. When spawned on the server, it
 * reads the selected level JSON and sends it to every client through a ClientRpc, which clears and
 * rebuilds the tiles locally. After a two-frame wait, the server spawns the network objects and
 * moves all players to the new spawn point. Clients run only the RPC.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public class CustomMultiplayerLevelRuntime : NetworkBehaviour
{
    [Header("Builder")]
    [SerializeField] private CustomLevelBuilder levelBuilder;

    /// <summary>
    /// Set only on the server; clients receive the level as the RPC argument instead.
    /// </summary>
    private string levelJson;

    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            levelJson = CustomLevelStorage.GetSelectedLevelJson();
            BuildStaticLevelClientRpc(levelJson);
            StartCoroutine(BuildServerObjectsAfterClients(levelJson));
        }
    }

    [ClientRpc]
    private void BuildStaticLevelClientRpc(string json)
    {
        CustomLevelData data = CustomLevelStorage.FromJson(json);

        if (levelBuilder == null)
        {
            Debug.LogWarning("Brak CustomLevelBuilder w CustomMultiplayerLevelRuntime.");
            return;
        }

        levelBuilder.ClearBuiltLevel();
        levelBuilder.BuildStaticTiles(data);
    }

    private IEnumerator BuildServerObjectsAfterClients(string json)
    {
        yield return null;
        yield return null;

        CustomLevelData data = CustomLevelStorage.FromJson(json);
        Transform spawnPoint = levelBuilder.BuildNetworkObjectsAsServer(data);

        // Players are moved only when a manager exists and the server build produced a spawn
        // point.
        if (NetworkLevelGameManager.Instance != null && spawnPoint != null)
        {
            NetworkLevelGameManager.Instance.SetSpawnPoints(new Transform[] { spawnPoint });
            NetworkLevelGameManager.Instance.RespawnAllPlayersToSpawnPoints();
        }
    }
}
