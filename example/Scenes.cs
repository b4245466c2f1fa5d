// The host's scenes: on each SceneManager.sceneLoaded it builds the scene of that name out of the
// project's components, wired as their fields expect, as Unity would load it from the scene file.
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
    /// <summary>
    /// Maps each scene name to a build method. The helpers at the bottom are shared, so the
    /// single-player and network levels put coins, enemy, cannon, checkpoint, spikes and finish at
    /// the same positions.
    /// </summary>
    public static class Scenes
    {
        public const string Menu = "Menu";
        public const string SinglePlayerLevel = "SinglePlayerLevel";
        public const string LevelEditor = "LevelEditor";
        public const string CustomSingleLevel = "CustomSingleLevel";
        /// <summary>
        /// The multiplayer scene's name is "level1", not the constant's name, so any code that
        /// loads it by string must use "level1".
        /// </summary>
        public const string MultiplayerLevel = "level1";
        public const string CustomMultiplayerLevel = "CustomMultiplayerLevel";

        /// <summary>
        /// Sets the build's scene list and builds each scene as it loads.
        /// </summary>
        public static void Install()
        {
            SceneManager.SetBuildSettings(Menu, SinglePlayerLevel, LevelEditor, CustomSingleLevel, MultiplayerLevel, CustomMultiplayerLevel);
            // The handler is only added here, so Install must run before the first LoadScene, as
            // Program does, or that scene loads empty.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // A scene name not listed here builds nothing.
            switch (scene.name)
            {
                case Menu:
                    BuildMenu();
                    break;
                case SinglePlayerLevel:
                    BuildSinglePlayerLevel();
                    break;
                case LevelEditor:
                    BuildLevelEditor();
                    break;
                case CustomSingleLevel:
                    BuildCustomSingleLevel();
                    break;
                case MultiplayerLevel:
                    BuildMultiplayerLevel();
                    break;
                case CustomMultiplayerLevel:
                    BuildCustomMultiplayerLevel();
                    break;
            }
        }

        /// <summary>
        /// All four panels sit under the one Canvas. MenuManager gets them through fields named
        /// exactly like the panels.
        /// </summary>
        private static void BuildMenu()
        {
            // Only the tag is set, which is what lets the menu camera be found as Camera.main.
            Add<Camera>(Obj("Main Camera")).gameObject.tag = "MainCamera";
            // The EventSystem is what delivers UI events such as button clicks.
            Add<EventSystem>(Obj("EventSystem"));
            Transform canvas = Obj("Canvas").transform;

            GameObject menuPanel = Obj("MenuPanel", 0f, 0f, canvas);
            GameObject skinsPanel = Obj("SkinsPanel", 0f, 0f, canvas);
            GameObject mapPanel = Obj("MapPanel", 0f, 0f, canvas);
            GameObject multiplayerPanel = Obj("MultiplayerPanel", 0f, 0f, canvas);

            GameObject menu = Obj("MenuManager");
            Add<MenuManager>(menu,
                "MenuPanel", menuPanel,
                "SkinsPanel", skinsPanel,
                "MapPanel", mapPanel,
                "MultiplayerPanel", multiplayerPanel);
            // MenuCoinsCounter sits on the manager object, but its text lives inside MenuPanel.
            Add<MenuCoinsCounter>(menu, "totalCoinsText", Text(menuPanel.transform, "CoinsText"));

            // One button per scene goes on MapPanel, named for example "LevelEditorButton". The
            // multiplayer scenes are not in this list.
            foreach (string sceneName in new[] { SinglePlayerLevel, LevelEditor, CustomSingleLevel })
            {
                GameObject button = Obj(sceneName + "Button", 0f, 0f, mapPanel.transform);
                LevelButtonLoader loader = Add<LevelButtonLoader>(button, "levelSceneName", sceneName);
                // The click is wired in code because a built Button has no serialized onClick.
                // Clicking calls the loader's LoadLevel, which holds that scene's name.
                Add<Button>(button).onClick.AddListener(loader.LoadLevel);
            }

            // The shop, its Content parent and all its texts are children of SkinsPanel. The item
            // prefab is the shared Assets.SkinItem.
            Add<SkinShopManager>(Obj("SkinShop", 0f, 0f, skinsPanel.transform),
                "skinDatabase", Assets.Skins,
                "skinsContentParent", Obj("Content", 0f, 0f, skinsPanel.transform).transform,
                "skinItemPrefab", Assets.SkinItem,
                "selectedSkinIcon", Add<Image>(Obj("SelectedSkinIcon", 0f, 0f, skinsPanel.transform)),
                "totalCoinsText", Text(skinsPanel.transform, "ShopCoinsText"),
                "statusText", Text(skinsPanel.transform, "ShopStatusText"));

            GameObject playersPanel = Obj("PlayersPanel", 0f, 0f, multiplayerPanel.transform);
            Add<MultiplayerMenuManager>(Obj("MultiplayerMenu"),
                "lobbyCodeText", Text(multiplayerPanel.transform, "LobbyCodeText"),
                "statusText", Text(multiplayerPanel.transform, "MultiplayerStatusText"),
                "joinCodeInput", Add<TMP_InputField>(Obj("JoinCodeInput", 0f, 0f, multiplayerPanel.transform)),
                "playerLimitText", Text(multiplayerPanel.transform, "PlayerLimitText"),
                "playersPanel", playersPanel);

            // The stub NetworkManager's Awake keeps the first one across scene loads. Reopening
            // Menu builds a second one that destroys itself, so the first one's config stays in
            // use.
            GameObject network = Obj("NetworkManager");
            NetworkManager manager = Add<NetworkManager>(network);
            manager.NetworkConfig.NetworkTransport = Add<UnityTransport>(network);
            // Connecting clients get the plain NetworkPlayer, with UniversalSkinApplier and
            // NetworkPlayerSkinSync, not NetworkPlayerWithSkinApplier.
            manager.NetworkConfig.PlayerPrefab = Assets.NetworkPlayer;
        }

        /// <summary>
        /// The level is laid out along x. The cannon is at -6, the spawn at 0, coins at 3 and 4,
        /// the spike cell at 6, the enemy at 8, the checkpoint at 12 and the finish at 16.
        /// </summary>
        private static void BuildSinglePlayerLevel()
        {
            Transform canvas = Obj("Canvas").transform;
            GameObject finishPanel = Obj("FinishPanel", 0f, 0f, canvas);
            // The ground is 40 wide and centred at 0, so it spans x -20 to 20. Its centre is at y
            // -0.5 with height 1, so its top is at y 0. The player's 1-high box at y 0.5 rests on
            // it.
            Ground("Ground", 0f, -0.5f, 40f, 1f);
            Transform spawn = Obj("SpawnPoint", 0f, 0.5f).transform;

            GameObject player = LocalPlayer(canvas);
            // Wall anti-stick and fall respawn are only added in this level; both use the shared
            // spawn point.
            Add<PlayerWallAntiStick2D>(player);
            Add<FallRespawn>(player, "spawnPoint", spawn);

            Coins<CoinPickup>();
            // Only the single-player enemy gets the player and spawn point fields, which Patrol
            // sets before adding its probes.
            Enemy<EnemyPatrol2D>("player", player.transform, "spawnPoint", spawn);
            Add<Cannon2D>(Cannon(), "projectilePrefab", Assets.Projectile);
            Checkpoint<SinglePlayerCheckpoint>();
            Add<SpikeTilemapRespawn>(Spikes());

            GameObject finish = Obj("Finish", 16f, 1f);
            Box(finish, 1f, 2f, true);
            // The result text is a child of the finish panel, and the same panel is given to
            // PauseMenu below.
            Add<LevelFinish>(finish, "finishPanel", finishPanel, "coinsResultText", Text(finishPanel.transform, "FinishText"));

            Add<PauseMenu>(Obj("PauseMenu"), "pausePanel", Obj("PausePanel", 0f, 0f, canvas), "finishPanel", finishPanel);
        }

        /// <summary>
        /// Both tilemaps are children of the one Grid that is also handed to the manager.
        /// </summary>
        private static void BuildLevelEditor()
        {
            Grid grid = Add<Grid>(Obj("Grid"));
            Transform placed = Obj("PlacedObjects").transform;
            Transform canvas = Obj("Canvas").transform;
            TextMeshProUGUI statusText = Text(canvas, "StatusText");
            Add<EventSystem>(Obj("EventSystem"));

            // An orthographic size of 8 shows 16 world units of height. The camera sits at z -10,
            // in front of the z 0 plane.
            Camera camera = Add<Camera>(Obj("Main Camera"), "orthographic", true, "orthographicSize", 8f);
            camera.gameObject.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);

            GameObject editor = Obj("LevelEditor");
            // The "Editor" prefabs are bare named objects, so placed markers carry no gameplay
            // components.
            Add<LevelEditorManager>(editor,
                "grid", grid,
                "blockTilemap", Add<Tilemap>(Obj("Blocks", 0f, 0f, grid.transform)),
                "spikeTilemap", Add<Tilemap>(Obj("Spikes", 0f, 0f, grid.transform)),
                "blockTile", Assets.BlockTile,
                "spikeTile", Assets.SpikeTile,
                "coinEditorPrefab", Assets.Get("EditorCoin"),
                "enemyEditorPrefab", Assets.Get("EditorEnemy"),
                "cannonEditorPrefab", Assets.Get("EditorCannon"),
                "spawnEditorPrefab", Assets.Get("EditorSpawn"),
                "checkpointEditorPrefab", Assets.Get("EditorCheckpoint"),
                "finishEditorPrefab", Assets.Get("EditorFinish"),
                "placedObjectsParent", placed,
                "editorCamera", camera,
                "toolText", Text(canvas, "ToolText"),
                "statusText", statusText);
            // The limit controller shares the manager's placed-objects parent and the very same
            // status text object.
            Add<LevelEditorObjectLimitController>(editor, "placedObjectsParent", placed, "statusText", statusText);
        }

        /// <summary>
        /// This level has no ground, coins or spawn of its own. Its content comes from
        /// CustomLevelBuilder's tilemaps and the "Single" prefabs, driven by
        /// CustomSingleLevelRuntime.
        /// </summary>
        private static void BuildCustomSingleLevel()
        {
            Transform canvas = Obj("Canvas").transform;
            GameObject finishPanel = Obj("FinishPanel", 0f, 0f, canvas);
            CustomLevelBuilder levelBuilder = LevelBuilder("Single", out GameObject spikes);
            // The spike respawn goes on the Spikes tilemap object that LevelBuilder returns
            // through its out parameter.
            Add<CustomSingleSpikeRespawn>(spikes);

            GameObject player = LocalPlayer(canvas);
            Add<CustomSingleRuntimeRespawn>(player);

            Add<CustomSingleLevelRuntime>(Obj("LevelRuntime"),
                "levelBuilder", levelBuilder,
                "player", player.transform,
                "finishPanel", finishPanel,
                "finishText", Text(finishPanel.transform, "FinishText"));
            Add<PauseMenu>(Obj("PauseMenu"), "pausePanel", Obj("PausePanel", 0f, 0f, canvas), "finishPanel", finishPanel);
        }

        /// <summary>
        /// This level uses the single-player layout with network components and no local player.
        /// Players come from the NetworkManager's PlayerPrefab and use the two spawn points at x -1
        /// and 1.
        /// </summary>
        private static void BuildMultiplayerLevel()
        {
            GameObject finishPanel = NetworkLevelCommon(new[]
            {
                Obj("SpawnPoint1", -1f, 0.5f).transform,
                Obj("SpawnPoint2", 1f, 0.5f).transform
            });
            Ground("Ground", 0f, -0.5f, 40f, 1f);

            Coins<NetworkCoinPickup>();

            GameObject finish = Obj("Finish", 16f, 1f);
            Box(finish, 1f, 2f, true);
            Add<NetworkFinishArea>(finish);

            Checkpoint<NetworkCheckpoint>();
            GameObject spikes = Spikes();
            // The spikes get a NetworkObject of their own, so the host spawns them with the other
            // scene objects.
            Add<NetworkObject>(spikes);
            Add<NetworkSpikeTilemapRespawn>(spikes);
            Enemy<NetworkEnemyPatrol2D>();
            Add<NetworkCannon2D>(Cannon(), "projectilePrefab", Assets.NetworkProjectile);
        }

        private static void BuildCustomMultiplayerLevel()
        {
            // An empty array rather than null is passed, so the manager's spawnPoints field is
            // never null.
            NetworkLevelCommon(new Transform[0]);
            CustomLevelBuilder levelBuilder = LevelBuilder("Network", out GameObject spikes);
            Add<NetworkObject>(spikes);
            Add<NetworkSpikeTilemapRespawn>(spikes);

            GameObject runtime = Obj("LevelRuntime");
            // The runtime carries a NetworkObject, so the host's scene spawn reaches it and calls
            // its OnNetworkSpawn.
            Add<NetworkObject>(runtime);
            Add<CustomMultiplayerLevelRuntime>(runtime, "levelBuilder", levelBuilder);
        }

        /// <summary>
        /// A custom level's builder with its block tilemap (ground, with a tilemap collider), its
        /// spike tilemap and the "Single" or "Network" prefabs of the placed kinds.
        /// </summary>
        private static CustomLevelBuilder LevelBuilder(string prefabs, out GameObject spikes)
        {
            Transform grid = Add<Grid>(Obj("Grid")).transform;
            spikes = Obj("Spikes", 0f, 0f, grid);
            GameObject blocks = Obj("Blocks", 0f, 0f, grid);
            // The blocks are put on the ground layer and given a TilemapCollider2D, so probes that
            // use GroundMask hit placed block tiles.
            blocks.layer = GroundLayer;
            Add<TilemapCollider2D>(blocks);

            CustomLevelBuilder builder = Add<CustomLevelBuilder>(Obj("LevelBuilder"),
                "blockTilemap", Add<Tilemap>(blocks),
                "spikeTilemap", Add<Tilemap>(spikes),
                "blockTile", Assets.BlockTile,
                "spikeTile", Assets.SpikeTile);

            // Field names are built from the mode: "Network" and "Coin" set networkCoinPrefab to
            // Assets.Get("NetworkCoin"). A missing field makes Set throw MissingFieldException.
            foreach (string kind in new[] { "Coin", "Enemy", "Cannon", "Checkpoint", "Finish" })
                Set(builder, prefabs.ToLowerInvariant() + kind + "Prefab", Assets.Get(prefabs + kind));

            return builder;
        }

        /// <summary>
        /// What both multiplayer levels hold: the game manager with its texts and finish panel, the
        /// pause menu and the camera. Returns the finish panel.
        /// </summary>
        private static GameObject NetworkLevelCommon(Transform[] spawnPoints)
        {
            Transform canvas = Obj("Canvas").transform;
            GameObject finishPanel = Obj("FinishPanel", 0f, 0f, canvas);

            GameObject manager = Obj("GameManager");
            Add<NetworkObject>(manager);
            // Both multiplayer levels share this manager. Its coins text sits on the canvas root,
            // while its finish text sits inside the finish panel.
            Add<NetworkLevelGameManager>(manager,
                "spawnPoints", spawnPoints,
                "coinsText", Text(canvas, "CoinsText"),
                "finishPanel", finishPanel,
                "finishCoinsText", Text(finishPanel.transform, "FinishText"));
            Add<NetworkPauseMenu>(Obj("PauseMenu"), "pausePanel", Obj("PausePanel", 0f, 0f, canvas), "finishPanel", finishPanel);
            // A null target leaves the camera without anything to follow, at its start position
            // (0, 1, -10).
            MainCamera(null);
            return finishPanel;
        }

        /// <summary>
        /// The single-player body: moved by the arrows, counting its coins on screen, wearing the
        /// chosen skin, followed by the camera.
        /// </summary>
        private static GameObject LocalPlayer(Transform canvas)
        {
            // The player starts at (0, 0.5), the same place as the single-player spawn point.
            GameObject player = Obj("Player", 0f, 0.5f);
            Box(player, 0.8f, 1f, false);
            // Add returns the existing Rigidbody2D if a RequireComponent already added one, so
            // this never duplicates it.
            Add<Rigidbody2D>(player);
            Add<PlayerMovement2D>(player,
                "groundCheck", Obj("GroundCheck", 0f, -0.5f, player.transform).transform,
                "groundLayer", GroundMask);
            // The coin counter's text sits on the canvas root, outside any panel.
            Add<PlayerCoins>(player, "coinsText", Text(canvas, "CoinsText"));
            Add<UniversalSkinApplier>(player, "skinDatabase", Assets.Skins, "skinParent", Obj("Skin", 0f, 0f, player.transform).transform);
            Add<LocalPlayerSkinLoader>(player);
            MainCamera(player.transform);
            return player;
        }

        /// <summary>
        /// Builds two coins, Coin1 at (3, 1) and Coin2 at (4, 1), each a 0.5 trigger with component
        /// T.
        /// </summary>
        private static void Coins<T>() where T : Component
        {
            for (int i = 0; i < 2; i++)
            {
                GameObject coin = Obj("Coin" + (i + 1), 3f + i, 1f);
                Box(coin, 0.5f, 0.5f, true);
                Add<T>(coin);
            }
        }

        /// <summary>
        /// The enemy stands at (8, 0.5). Any caller fields are passed through Patrol and set before
        /// the probes.
        /// </summary>
        private static void Enemy<T>(params object[] fields) where T : Component
        {
            GameObject enemy = Obj("Enemy", 8f, 0.5f);
            Box(enemy, 1f, 1f, false);
            Add<Rigidbody2D>(enemy);
            Patrol<T>(enemy, fields);
        }

        /// <summary>
        /// The cannon at (-6, 1) is a bare solid box; the caller adds the cannon component with the
        /// matching projectile.
        /// </summary>
        private static GameObject Cannon()
        {
            GameObject cannon = Obj("Cannon", -6f, 1f);
            Box(cannon, 1f, 1f, false);
            return cannon;
        }

        /// <summary>
        /// The checkpoint at (12, 1) is a 1 by 2 trigger with Inactive and Active child visuals.
        /// </summary>
        private static void Checkpoint<T>() where T : Component
        {
            GameObject checkpoint = Obj("Checkpoint", 12f, 1f);
            Box(checkpoint, 1f, 2f, true);
            Add<T>(checkpoint,
                "inactiveVisual", Obj("Inactive", 0f, 0f, checkpoint.transform),
                "activeVisual", Obj("Active", 0f, 0f, checkpoint.transform));
        }

        /// <summary>
        /// A spike tilemap with one spike in cell (6, 0) and a trigger over it.
        /// </summary>
        private static GameObject Spikes()
        {
            // Each call makes a new Grid of its own for the spike tilemap.
            GameObject spikes = Obj("Spikes", 0f, 0f, Add<Grid>(Obj("Grid")).transform);
            Add<Tilemap>(spikes).SetTile(new Vector3Int(6, 0, 0), Assets.SpikeTile);
            // With a cell size of 1, cell (6, 0) spans x 6 to 7 and y 0 to 1. The offset (6.5,
            // 0.5) centres the default 1 by 1 trigger on that spike.
            Add<BoxCollider2D>(spikes, "offset", new Vector2(6.5f, 0.5f), "isTrigger", true);
            return spikes;
        }
    }
}
