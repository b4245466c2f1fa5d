/*
 * Tests for the multiplayer levels that work end to end: each one hosts a room from the menu and
 * then checks positions, velocities, UI text and spawn state. Every test begins with Play, which
 * calls World.Start to reset the engine and PlayerPrefs, loads the menu, sets the player prefab,
 * hosts, starts the chosen level and steps four frames. After that, the World helpers press keys,
 * send trigger and collision messages and step frames. The static properties below are evaluated
 * on each access, so they always reflect the scene that is currently loaded. Tests run one at a
 * time because World.cs turns off parallel execution.
 */
using System.Reflection;
using Example;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
    public class NetworkTests
    {
        private static NetworkManager Network => NetworkManager.Singleton;
        /// <summary>
        /// The first connected client's player object, looked up again each time, so it follows
        /// reloads and a second Play in the same test.
        /// </summary>
        private static GameObject Player => Network.ConnectedClientsList[0].PlayerObject.gameObject;
        private static Rigidbody2D Body => Player.GetComponent<Rigidbody2D>();
        /// <summary>
        /// World.Get includes inactive objects and throws through First if no manager exists yet.
        /// </summary>
        private static NetworkLevelGameManager Game => Get<NetworkLevelGameManager>();
        /// <summary>
        /// Where the single host player is expected to stand after Play, and where it returns after
        /// a respawn when no checkpoint is set.
        /// </summary>
        private static readonly Vector3 Spawn = new Vector3(-1f, 0.5f, 0f);

        /// <summary>
        /// From the menu: host a room and start the level, then run until the players are placed.
        /// </summary>
        private static void Play(string level, GameObject playerPrefab = null, System.Action setup = null)
        {
            Start(Scenes.Menu);
            // Runs after Start has cleared PlayerPrefs, so values written here reach the level,
            // and runs before hosting.
            setup?.Invoke();
            // A null prefab falls back to the default network player.
            Get<NetworkManager>().NetworkConfig.PlayerPrefab = playerPrefab ?? Assets.NetworkPlayer;
            MultiplayerMenuManager menu = Get<MultiplayerMenuManager>();
            menu.HostGame();
            menu.SelectLevel(level);
            menu.StartSelectedLevel();
            // Four frames are enough for the level to load and the players to be placed, which
            // every test's first assertion depends on.
            Engine.Step(4);
        }

        [Fact]
        public void Job20_PlayersArePlacedTheOwnersArrowsMoveTheBodyAndTheCameraFollows()
        {
            Play(Scenes.MultiplayerLevel);
            Assert.Equal(Spawn, Player.transform.position);

            Hold(KeyCode.RightArrow, 2);
            Assert.Equal(6f, Body.linearVelocity.x);
            Engine.Step(2);
            // Two frames after the key is released the horizontal speed is back to zero, so
            // movement lasts only while the key is held.
            Assert.Equal(0f, Body.linearVelocity.x);
            Press(KeyCode.UpArrow);
            Engine.Step();
            Assert.Equal(12f, Body.linearVelocity.y);

            Body.linearVelocity = Vector2.zero;
            // The player is lifted into the air, so the next Up press must not jump; a jump needs
            // ground.
            Player.transform.position = new Vector3(5f, 3f, 0f);
            Press(KeyCode.UpArrow);
            Engine.Step();
            Assert.Equal(0f, Body.linearVelocity.y);

            Engine.Step(100);
            // The camera has 100 frames to reach x = 5, compared to one decimal place.
            Assert.Equal(5f, Named("Main Camera").transform.position.x, 1);
        }

        [Fact]
        public void WithMorePlayersThanSpawnPointsTheyStandOnTheFallbackRow()
        {
            Play(Scenes.MultiplayerLevel);
            // Two extra clients make three players. Respawning places player i at x = -2.5 + 1.5i,
            // which gives -2.5, -1 and 0.5.
            Network.ConnectClient();
            Network.ConnectClient();
            Game.RespawnAllPlayersToSpawnPoints();

            for (int i = 0; i < 3; i++)
                Assert.Equal(new Vector3(-2.5f + 1.5f * i, 0.5f, 0f), Network.ConnectedClientsList[i].PlayerObject.transform.position);
        }

        [Fact]
        public void Job21_CoinsCountOnceForTheTeamAndTheFinishStopsShowsAndBanksOnce()
        {
            Play(Scenes.MultiplayerLevel);
            GameObject coin = Named("Coin1");
            Trigger(coin, Player);
            // A second trigger before the destroy takes effect must not count the coin twice.
            Trigger(coin, Player);
            Engine.Step();
            // The comparison uses Unity's overloaded equality, which treats destroyed objects as
            // null.
            Assert.True(coin == null);
            Assert.Equal("Monety: 1", Text("CoinsText"));

            Body.linearVelocity = new Vector2(6f, 0f);
            Trigger(Named("Finish"), Player);
            // The finish is hit twice, yet the text below shows one banked run.
            Trigger(Named("Finish"), Player);
            Assert.Equal(Vector2.zero, Body.linearVelocity);
            Assert.True(Named("FinishPanel").activeSelf);
            Assert.Equal("Zebrane monety: 1\nRazem monet: 1", Text("FinishText"));
            // Once the level is finished, new coins no longer change the count.
            Trigger(Named("Coin2"), Player);
            Assert.Equal("Monety: 1", Text("CoinsText"));
            Hold(KeyCode.RightArrow, 3);
            Assert.Equal(0f, Body.linearVelocity.x);

            Game.RestartLevel();
            Engine.Step(4);
            Assert.Equal("Monety: 0", Text("CoinsText"));
            Assert.False(Named("FinishPanel").activeSelf);
            // This finish comes after a restart with zero coins, so the bank total stays at the 1
            // from the first finish.
            Trigger(Named("Finish"), Player);
            Assert.Equal(1, CoinBank.TotalCoins);

            Game.GoToMenu();
            Engine.Step(4);
            Assert.Equal(Scenes.Menu, Scene);
            // Returning to the menu also shuts down networking.
            Assert.False(Network.IsListening);
        }

        [Fact]
        public void Job22_CheckpointSpikesFallsEnemiesAndShotsAreDecidedByTheServer()
        {
            Play(Scenes.MultiplayerLevel);
            // Dropping to y = -11 counts as a fall, and the server puts the player back at the
            // spawn.
            Player.transform.position = new Vector3(0f, -11f, 0f);
            Engine.Step();
            Assert.Equal(Spawn, Player.transform.position);

            Player.transform.position = new Vector3(7f, 0.5f, 0f);
            // A contact from the side at (7, 0.5) sends the player back to the spawn.
            Collide(Named("Enemy"), Player);
            Assert.Equal(Spawn, Player.transform.position);

            Trigger(Named("Checkpoint"), Player);
            Assert.True(Named("Active").activeSelf);
            Trigger(Named("Spikes"), Player);
            // With the checkpoint active, the spikes respawn the player at the checkpoint instead
            // of the spawn.
            Assert.Equal(new Vector3(12f, 1f, 0f), Player.transform.position);

            Player.transform.position = new Vector3(8f, 1.5f, 0f);
            // Falling onto the enemy from above is a stomp: the player bounces up at 8 and the
            // enemy is destroyed.
            Body.linearVelocity = new Vector2(0f, -2f);
            GameObject enemy = Named("Enemy");
            Collide(enemy, Player);
            Engine.Step();
            Assert.Equal(8f, Body.linearVelocity.y);
            Assert.True(enemy == null);

            Engine.Step(100);
            // After 100 frames exactly one cannon shot exists.
            NetworkCannonProjectile2D shot = Assert.Single(Object.FindObjectsOfType<NetworkCannonProjectile2D>());
            Assert.True(shot.IsSpawned);
            Trigger(shot.gameObject, Named("Cannon"));
            // Touching the cannon that fired it does not despawn the shot.
            Assert.True(shot.IsSpawned);
            Player.transform.position = Vector3.zero;
            Trigger(shot.gameObject, Player);
            Assert.False(shot.IsSpawned);
            // A hit on the player despawns the shot and respawns the player at the checkpoint set
            // earlier.
            Assert.Equal(new Vector3(12f, 1f, 0f), Player.transform.position);
        }

        [Fact]
        public void ACheckpointComesBeforeTheSpawnAndANewSpawnClearsIt()
        {
            Play(Scenes.MultiplayerLevel);
            NetworkPlayerRespawn respawn = Player.GetComponent<NetworkPlayerRespawn>();
            respawn.SetInitialSpawn(new Vector3(2f, 1f, 0f));
            respawn.SetCheckpoint(new Vector3(9f, 1f, 0f));
            respawn.Respawn();
            Assert.Equal(new Vector3(9f, 1f, 0f), Player.transform.position);
            // Setting the spawn again clears the checkpoint, so the next respawn goes to the
            // spawn.
            respawn.SetInitialSpawn(new Vector3(2f, 1f, 0f));
            respawn.Respawn();
            Assert.Equal(new Vector3(2f, 1f, 0f), Player.transform.position);
        }

        [Fact]
        public void ARestartSendsPlayersBackToTheSpawnNotToLastRunsCheckpoint()
        {
            Play(Scenes.MultiplayerLevel);
            Trigger(Named("Checkpoint"), Player);
            // The restart must drop the checkpoint from the previous run.
            Game.RestartLevel();
            Engine.Step(4);
            Trigger(Named("Spikes"), Player);
            Assert.Equal(Spawn, Player.transform.position);
        }

        [Fact]
        public void Job23_EscapeOpensAndClosesThePauseRestartReloadsAndMenuLeaves()
        {
            Play(Scenes.MultiplayerLevel);
            Press(KeyCode.Escape);
            Assert.True(Named("PausePanel").activeSelf);
            Press(KeyCode.Escape);
            Assert.False(Named("PausePanel").activeSelf);

            NetworkLevelGameManager before = Game;
            Press(KeyCode.Escape);
            // Restarting from the pause menu reloads the scene. The old manager is destroyed and
            // the pause panel starts closed.
            Get<NetworkPauseMenu>().RestartLevel();
            Engine.Step(2);
            Assert.Equal(Scenes.MultiplayerLevel, Scene);
            Assert.True(before == null);
            Assert.False(Named("PausePanel").activeSelf);

            Get<NetworkPauseMenu>().GoToMenu();
            Engine.Step(4);
            Assert.Equal(Scenes.Menu, Scene);
            Assert.False(Network.IsListening);
        }

        [Fact]
        public void Job24_EachPlayersChosenSkinGoesToTheServerAndShows()
        {
            // The skin id is written before hosting, so the player sends it to the server on
            // spawn.
            Play(Scenes.MultiplayerLevel, null, () => PlayerPrefs.SetString("SelectedSkinId", "blue"));
            Assert.Equal("blue", Player.GetComponent<UniversalSkinApplier>().CurrentSkinId);
            Assert.Equal("Skin_blue(Clone)", Player.transform.Find("Skin").GetChild(0).name);

            Play(Scenes.MultiplayerLevel, Assets.NetworkPlayerWithSkinApplier, () => PlayerPrefs.SetString("SelectedSkinId", "red"));
            Transform skin = Player.transform.Find("Skin");
            // Right after spawn the newest child of Skin is the red instance, and one frame later
            // it is the only child.
            Assert.Equal("Skin_red(Clone)", skin.GetChild(skin.childCount - 1).name);
            Engine.Step();
            Assert.Equal(1, skin.childCount);
        }

        [Fact]
        public void AnUnknownSkinIdFromAClientIsReplacedByTheDefault()
        {
            foreach (GameObject prefab in new[] { Assets.NetworkPlayer, Assets.NetworkPlayerWithSkinApplier })
            {
                Play(Scenes.MultiplayerLevel, prefab);
                // Each prefab carries one of the two skin components, and the cast lets ?? pick
                // whichever is present.
                NetworkBehaviour skins = (NetworkBehaviour)Player.GetComponent<NetworkPlayerSkinSync>() ?? Player.GetComponent<NetworkPlayerSkinApplier>();
                // The RPC is not public, so it is called through reflection.
                MethodInfo rpc = skins.GetType().GetMethod("SetSelectedSkinServerRpc", BindingFlags.Instance | BindingFlags.NonPublic);
                // The argument is built to match the parameter, either a string or a
                // FixedString64Bytes.
                rpc.Invoke(skins, new object[] { rpc.GetParameters()[0].ParameterType == typeof(string) ? "ghost" : (object)new Unity.Collections.FixedString64Bytes("ghost") });
                Engine.Step();
                Transform skin = Player.transform.Find("Skin");
                // The unknown id "ghost" is shown as the default skin.
                Assert.Equal("Skin_default(Clone)", skin.GetChild(skin.childCount - 1).name);
            }
        }

        [Fact]
        public void Job25_TheSelectedCustomLevelIsBuiltAndItsObjectsSpawnedWithPlayersAtItsSpawn()
        {
            // The default level is extended with a spawn, spikes, an enemy, a cannon and a
            // checkpoint. It is saved in setup, after the reset and before the level is hosted.
            CustomLevelData level = CustomLevelStorage.CreateDefaultLevel();
            level.spawnPosition = new CustomVector2(new Vector2(2f, 1.5f));
            level.spikeCells.Add(new CustomVector3Int(new Vector3Int(5, 0, 0)));
            level.enemyPositions.Add(new CustomVector2(new Vector2(6f, 1f)));
            level.cannonPositions.Add(new CustomVector2(new Vector2(-2f, 1f)));
            level.checkpointPositions.Add(new CustomVector2(new Vector2(4f, 1f)));
            Play(Scenes.CustomMultiplayerLevel, null, () => CustomLevelStorage.SaveMainLevel(level));

            // Cell (10, 0) is not added here, so its block comes from the default level itself.
            Assert.True(Get<UnityEngine.Tilemaps.Tilemap>("Blocks").HasTile(new Vector3Int(10, 0, 0)));
            Assert.True(Get<UnityEngine.Tilemaps.Tilemap>("Spikes").HasTile(new Vector3Int(5, 0, 0)));
            Assert.Equal(new Vector3(2f, 1.5f, 0f), Player.transform.position);
            foreach (string prefab in new[] { "NetworkCoin", "NetworkEnemy", "NetworkCannon", "NetworkCheckpoint", "NetworkFinish" })
                Assert.True(Get<NetworkObject>(prefab + "(Clone)").IsSpawned);

            Trigger(Named("NetworkCoin(Clone)"), Player);
            Assert.Equal("Monety: 1", Text("CoinsText"));
            Trigger(Named("Spikes"), Player);
            // No checkpoint was touched, so the spikes send the player back to the custom spawn.
            Assert.Equal(new Vector3(2f, 1.5f, 0f), Player.transform.position);
            Trigger(Named("NetworkFinish(Clone)"), Player);
            Assert.True(Game.IsLevelFinished);
        }
    }
}
