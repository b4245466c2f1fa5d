using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// These are properties with expression bodies, so each use runs the lookup again and no
        /// test holds on to an object found before a scene change.
        /// </summary>
        private static LevelEditorManager Editor => Get<LevelEditorManager>();
        private static Tilemap Blocks => Get<Tilemap>("Blocks");
        private static Tilemap Spikes => Get<Tilemap>("Spikes");

        /// <summary>
        /// FindObjectsOfType gives no order the tests rely on, so tests that compare positions sort
        /// them first.
        /// </summary>
        private static CustomLevelPlacedObject[] Placed(CustomPlacedObjectType type)
        {
            return Object.FindObjectsOfType<CustomLevelPlacedObject>().Where(placed => placed.ObjectType == type).ToArray();
        }

        /// <summary>
        /// The editor on an empty grid.
        /// </summary>
        private static void StartEditor()
        {
            Start(Scenes.LevelEditor);
            // The step after ClearLevel comes before any check, so the next test step sees the
            // cleared grid; Job12 asserts the empty state only after such a step.
            Editor.ClearLevel();
            Engine.Step();
        }

        private static void Click(int button, float x, float y)
        {
            // Going through Camera.main lets tests name cells in world units: a click at 2.5, 0.5
            // lands in cell (2,0) wherever the camera is.
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f)));
            // The button is down for one step and up for the next, so the editor sees both a frame
            // with the button held and a frame without it.
            Input.SetMouseButton(button, true);
            Engine.Step();
            Input.SetMouseButton(button, false);
            Engine.Step();
        }

        private static void Place(KeyCode tool, float x, float y)
        {
            Press(tool);
            Click(0, x, y);
        }

        [Fact]
        public void Job11_ToolsPlaceAndEraseOneThingPerCellAndTheCameraPansAndZooms()
        {
            StartEditor();
            Press(KeyCode.Alpha3);
            Assert.StartsWith("Narzędzie: Coin |", Text("ToolText"));
            Editor.SetToolSpike();
            Assert.StartsWith("Narzędzie: Spike |", Text("ToolText"));

            // A click at 2.3, 0.7 floors to cell (2,0), the same cell that the later clicks at
            // 2.5, 0.5 hit. Each placement below therefore replaces what the last one left: a
            // spike replaces the block, an enemy replaces the spike, and a cannon replaces the
            // enemy.
            Place(KeyCode.Alpha1, 2.3f, 0.7f);
            Assert.True(Blocks.HasTile(new Vector3Int(2, 0, 0)));
            Place(KeyCode.Alpha2, 2.5f, 0.5f);
            Assert.True(Spikes.HasTile(new Vector3Int(2, 0, 0)));
            Assert.False(Blocks.HasTile(new Vector3Int(2, 0, 0)));
            Place(KeyCode.Alpha4, 2.5f, 0.5f);
            Assert.False(Spikes.HasTile(new Vector3Int(2, 0, 0)));
            Assert.Equal(new Vector3(2.5f, 0.5f, 0f), Assert.Single(Placed(CustomPlacedObjectType.Enemy)).transform.position);
            Place(KeyCode.Alpha5, 2.5f, 0.5f);
            Assert.Empty(Placed(CustomPlacedObjectType.Enemy));
            Assert.Single(Placed(CustomPlacedObjectType.Cannon));

            // A spawn and a finish exist once each. A second placement leaves only the newer one,
            // at x 4.5 and x 8.5.
            Place(KeyCode.Alpha6, -1.5f, 1.5f);
            Place(KeyCode.Alpha6, 4.5f, 1.5f);
            Assert.Equal(4.5f, Assert.Single(Placed(CustomPlacedObjectType.Spawn)).transform.position.x);
            Place(KeyCode.Alpha8, 7.5f, 1.5f);
            Place(KeyCode.Alpha8, 8.5f, 1.5f);
            Assert.Equal(8.5f, Assert.Single(Placed(CustomPlacedObjectType.Finish)).transform.position.x);

            // Mouse button 1 erases whatever is in the cell, here the cannon. The Alpha9 tool
            // erases with the left button, removing the block at (0,0).
            Click(1, 2.5f, 0.5f);
            Assert.Empty(Placed(CustomPlacedObjectType.Cannon));
            Place(KeyCode.Alpha1, 0.5f, 0.5f);
            Place(KeyCode.Alpha9, 0.5f, 0.5f);
            Assert.False(Blocks.HasTile(Vector3Int.zero));

            Press(KeyCode.Alpha1);
            // While the pointer is over UI, neither button acts: the left click places no block at
            // (0,0), and the right click leaves the finish at 8.5, 1.5 in place.
            EventSystem.current.pointerOverUI = true;
            Click(0, 0.5f, 0.5f);
            Click(1, 8.5f, 1.5f);
            Assert.False(Blocks.HasTile(Vector3Int.zero));
            Assert.Single(Placed(CustomPlacedObjectType.Finish));
            EventSystem.current.pointerOverUI = false;

            Transform camera = Camera.main.transform;
            Hold(KeyCode.D, 10);
            Assert.Equal(2.4f, camera.position.x, 3);
            // A middle-button drag of the mouse 100 pixels to the left, from 500 to 400, moves the
            // camera one unit to the right, from x 2.4 to 3.4, so the view follows the drag.
            Input.SetMousePosition(new Vector3(500f, 500f, 0f));
            Input.SetMouseButton(2, true);
            Engine.Step();
            Input.SetMousePosition(new Vector3(400f, 500f, 0f));
            Engine.Step();
            Input.SetMouseButton(2, false);
            Assert.Equal(3.4f, camera.position.x, 3);

            // A positive scroll lowers orthographicSize by one per step here, from 5 to 4 and then
            // to 3, which zooms in. The negative scroll zooms out, to a size of 20.
            Input.SetScroll(1f);
            Engine.Step();
            Assert.Equal(4f, Camera.main.orthographicSize);
            Input.SetScroll(1f);
            Engine.Step();
            Assert.Equal(3f, Camera.main.orthographicSize);
            Input.SetScroll(-10f);
            Engine.Step();
            Assert.Equal(20f, Camera.main.orthographicSize);
        }

        [Fact]
        public void AtMostTwoCoinsAndTwoCheckpointsStayTheOldestWithAMessage()
        {
            StartEditor();
            // The third coin is refused rather than replacing an older one, so the coins at x 0.5
            // and 1.5 stay and the status text shows the limit.
            Place(KeyCode.Alpha3, 0.5f, 1.5f);
            Place(KeyCode.Alpha3, 1.5f, 1.5f);
            Place(KeyCode.Alpha3, 2.5f, 1.5f);
            Assert.Equal(new[] { 0.5f, 1.5f }, Placed(CustomPlacedObjectType.Coin).Select(coin => coin.transform.position.x).OrderBy(x => x));
            Assert.Equal("Limit monet na mapie wynosi 2.", Text("StatusText"));

            // Checkpoints follow the same rule with their own limit of two and their own message.
            Place(KeyCode.Alpha7, 0.5f, 3.5f);
            Place(KeyCode.Alpha7, 1.5f, 3.5f);
            Place(KeyCode.Alpha7, 2.5f, 3.5f);
            Assert.Equal(2, Placed(CustomPlacedObjectType.Checkpoint).Length);
            Assert.Equal("Limit checkpointów na mapie wynosi 2.", Text("StatusText"));
        }

        [Fact]
        public void ReplacingACoinAtTheLimitKeepsTwoWithoutAMessage()
        {
            StartEditor();
            Place(KeyCode.Alpha3, 0.5f, 1.5f);
            Place(KeyCode.Alpha3, 1.5f, 1.5f);
            // Clicking an occupied coin cell at the limit replaces that coin: the count stays at
            // two, and no limit message is shown, because the replacement is not a third coin.
            Click(0, 0.5f, 1.5f);
            Assert.Equal(new[] { 0.5f, 1.5f }, Placed(CustomPlacedObjectType.Coin).Select(coin => coin.transform.position.x).OrderBy(x => x));
            Assert.DoesNotContain("Limit", Text("StatusText"));
        }

        [Fact]
        public void Job12_SaveWarnsWithoutSpawnOrFinishLoadBringsItBackAndClearEmpties()
        {
            Start(Scenes.LevelEditor);
            // The scene opens with a default level that is 14 cells wide and has two coins. After
            // ClearLevel and a step, cellBounds is empty and reports a width of 0.
            Assert.Equal(14, Blocks.cellBounds.size.x);
            Assert.Equal(2, Placed(CustomPlacedObjectType.Coin).Length);
            Editor.ClearLevel();
            Engine.Step();
            Assert.Equal(0, Blocks.cellBounds.size.x);
            Assert.Empty(Object.FindObjectsOfType<CustomLevelPlacedObject>());

            Place(KeyCode.Alpha1, 0.5f, 0.5f);
            Place(KeyCode.Alpha1, 1.5f, 0.5f);
            Place(KeyCode.Alpha3, 1.5f, 1.5f);
            Place(KeyCode.Alpha3, 2.5f, 1.5f);
            // Saving without a spawn still saves but warns about it. With a spawn and no finish,
            // the warning names the finish. Ctrl+S gives the same result as SaveLevel.
            Editor.SaveLevel();
            Assert.Equal("Uwaga: poziom zapisany bez spawnu.", Text("StatusText"));
            Place(KeyCode.Alpha6, 0.5f, 1.5f);
            Input.SetKey(KeyCode.LeftControl, true);
            Press(KeyCode.S);
            Input.SetKey(KeyCode.LeftControl, false);
            Assert.Equal("Uwaga: poziom zapisany bez mety.", Text("StatusText"));
            Place(KeyCode.Alpha8, 1.5f, 2.5f);
            Editor.SaveLevel();
            Assert.Equal("Poziom zapisany.", Text("StatusText"));

            CustomLevelData saved = CustomLevelStorage.LoadSelectedLevel();
            Assert.Equal(2, saved.blockCells.Count);
            Assert.Equal(2, saved.coinPositions.Count);
            Assert.Equal(1.5f, saved.spawnPosition.y);
            Assert.True(saved.hasFinish);

            // The block at (5,0) is placed after the save, so loading with L removes it and brings
            // back the saved cells, coins and spawn.
            Place(KeyCode.Alpha1, 5.5f, 0.5f);
            Press(KeyCode.L);
            Engine.Step();
            Assert.Equal("Poziom wczytany.", Text("StatusText"));
            Assert.False(Blocks.HasTile(new Vector3Int(5, 0, 0)));
            Assert.True(Blocks.HasTile(new Vector3Int(1, 0, 0)));
            Assert.Equal(2, Placed(CustomPlacedObjectType.Coin).Length);
            Assert.Single(Placed(CustomPlacedObjectType.Spawn));

            // Selecting another level changes only the selected level; the main level keeps the
            // name "Custom Level".
            CustomLevelData other = CustomLevelStorage.CreateDefaultLevel();
            other.levelName = "Inny";
            CustomLevelStorage.SetSelectedLevel(other);
            Assert.Equal("Inny", CustomLevelStorage.LoadSelectedLevel().levelName);
            Assert.Equal("Custom Level", CustomLevelStorage.LoadMainLevel().levelName);
        }

        [Fact]
        public void BrokenJsonGivesTheDefaultLevelAndPartialJsonIsRefilled()
        {
            Start(Scenes.Menu);
            // With nothing saved under the main key, LoadMainLevel gives the default level. Text
            // under CustomLevel_Main that does not parse as JSON also gives the default level,
            // whose 14 block cells match the 14-wide default grid seen in Job12.
            Assert.Equal("Nowy poziom", CustomLevelStorage.LoadMainLevel().levelName);
            PlayerPrefs.SetString("CustomLevel_Main", "{\"levelName\": ");
            Assert.Equal(14, CustomLevelStorage.LoadMainLevel().blockCells.Count);

            // Null lists come back empty. A null spawn gives x 0, and the finish, which is absent
            // from the text, gives x 8.
            CustomLevelData partial = CustomLevelStorage.FromJson("{\"levelName\":\"Stary\",\"coinPositions\":null,\"spawnPosition\":null}");
            Assert.Equal("Stary", partial.levelName);
            Assert.Empty(partial.coinPositions);
            Assert.Empty(partial.blockCells);
            Assert.Equal(0f, partial.spawnPosition.x);
            Assert.Equal(8f, partial.finishPosition.x);
        }
    
        private static GameObject Built(string prefab)
        {
            // An object instantiated from a prefab is named after it with "(Clone)" appended, so
            // the built objects are found by that name.
            return Named(prefab + "(Clone)");
        }

        [Fact]
        public void Job13_ASavedLevelIsPlayedWithItsHazardsCheckpointAndFinish()
        {
            StartEditor();
            Place(KeyCode.Alpha1, 0.5f, 0.5f);
            Place(KeyCode.Alpha2, 3.5f, 0.5f);
            Place(KeyCode.Alpha3, 1.5f, 1.5f);
            Place(KeyCode.Alpha4, 5.5f, 1.5f);
            Place(KeyCode.Alpha5, -4.5f, 1.5f);
            Place(KeyCode.Alpha6, 0.5f, 1.5f);
            Place(KeyCode.Alpha7, 6.5f, 1.5f);
            Place(KeyCode.Alpha8, 9.5f, 1.5f);
            Editor.PlaySinglePlayer();
            // The scene change that PlaySinglePlayer starts happens at the end of a frame, so the
            // test steps before checking the new scene.
            Engine.Step(2);

            Assert.Equal(Scenes.CustomSingleLevel, Scene);
            Assert.True(Blocks.HasTile(Vector3Int.zero));
            Assert.True(Spikes.HasTile(new Vector3Int(3, 0, 0)));
            Vector3 spawn = new Vector3(0.5f, 1.5f, 0f);
            GameObject player = Named("Player");
            Assert.Equal(spawn, player.transform.position);
            Assert.Equal(spawn, Named("RuntimeSpawnPoint").transform.position);

            Trigger(Built("SingleCoin"), player);
            Assert.Equal("Monety: 1", Text("CoinsText"));

            // The spikes, the side of an enemy at 5.5, 1.5, and a cannon projectile each send the
            // player back to the spawn at 0.5, 1.5.
            player.transform.position = new Vector3(3.5f, 0.5f, 0f);
            Trigger(Named("Spikes"), player);
            Assert.Equal(spawn, player.transform.position);

            player.transform.position = new Vector3(4.5f, 1.5f, 0f);
            Collide(Built("SingleEnemy"), player);
            Assert.Equal(spawn, player.transform.position);

            Get<Cannon2D>("SingleCannon(Clone)").Fire();
            player.transform.position = new Vector3(-2f, 1.5f, 0f);
            Trigger(Object.FindObjectsOfType<CannonProjectile2D>()[0].gameObject, player);
            Assert.Equal(spawn, player.transform.position);

            Trigger(Built("SingleCheckpoint"), player);
            // Once the checkpoint is touched, a fall to y -11 respawns the player at the
            // checkpoint, 6.5, 1.5, on the next step instead of at the spawn.
            player.transform.position = new Vector3(7f, -11f, 0f);
            Engine.Step();
            Assert.Equal(new Vector3(6.5f, 1.5f, 0f), player.transform.position);

            // The player is one unit above the enemy and moving down, so the contact counts as a
            // landing on it and bounces the player up to a y velocity of 8.
            player.transform.position = new Vector3(5.5f, 2.5f, 0f);
            Get<Rigidbody2D>("Player").linearVelocity = new Vector2(0f, -1f);
            Collide(Built("SingleEnemy"), player);
            Assert.Equal(8f, Get<Rigidbody2D>("Player").linearVelocity.y);

            Trigger(Built("SingleFinish"), player);
            Assert.Equal("Zebrane monety: 1\nRazem monet: 1", Text("FinishText"));
            Assert.True(Named("FinishPanel").activeSelf);
            // Finishing stops time, and Escape does not open the pause panel while the finish
            // panel is up.
            Assert.Equal(0f, Time.timeScale);
            Press(KeyCode.Escape);
            Assert.False(Named("PausePanel").activeSelf);

            // A restart sets timeScale back to 1 and rebuilds the level's enemies. Back in the
            // menu, CoinBank holds the one coin collected in the run.
            Get<CustomSingleLevelRuntime>().RestartLevel();
            Engine.Step(2);
            Assert.Equal(Scenes.CustomSingleLevel, Scene);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Built("SingleEnemy") != null);
            Get<CustomSingleLevelRuntime>().GoToMenu();
            Engine.Step(2);
            Assert.Equal(Scenes.Menu, Scene);
            Assert.Equal(1, CoinBank.TotalCoins);
        }

        [Fact]
        public void ACustomLevelsBlocksAreGroundItsEnemiesTurnAtTheirEndAndThePlayerWearsTheSkin()
        {
            StartEditor();
            // Blocks at x 0, 1, 3 and 4 leave cell (2,0) empty as a gap.
            foreach (float x in new[] { 0.5f, 1.5f, 3.5f, 4.5f })
                Place(KeyCode.Alpha1, x, 0.5f);
            Place(KeyCode.Alpha4, 3.5f, 1.5f);
            Place(KeyCode.Alpha6, 0.5f, 1.5f);
            SkinStorage.SetSelectedSkin(Assets.Skins.GetSkinById("red"));
            Editor.PlaySinglePlayer();
            Engine.Step(2);
            Assert.Equal("red", Get<UniversalSkinApplier>("Player").CurrentSkinId);

            Rigidbody2D body = Get<Rigidbody2D>("Player");
            // On ground at the spawn, a jump gives a y velocity of 12. At x 2.5, over the empty
            // cell, there is no ground, so the jump leaves the velocity at 0.
            Press(KeyCode.UpArrow);
            Assert.Equal(12f, body.linearVelocity.y);
            body.linearVelocity = Vector2.zero;
            body.transform.position = new Vector3(2.5f, 1.5f, 0f);
            Press(KeyCode.UpArrow);
            Assert.Equal(0f, body.linearVelocity.y);

            GameObject enemy = Built("SingleEnemy");
            Assert.Equal(-2f, enemy.GetComponent<Rigidbody2D>().linearVelocity.x);
            // At x 3.2 the enemy stands over cell (3,0), at the end of its block run next to the
            // gap, so it turns from -2 to +2.
            enemy.transform.position = new Vector3(3.2f, 1.5f, 0f);
            Engine.Step();
            Assert.Equal(2f, enemy.GetComponent<Rigidbody2D>().linearVelocity.x);
        }

        [Fact]
        public void BuildSpawnOnlyGivesJustTheSpawnMarkerAtTheOriginForNoLevel()
        {
            Start(Scenes.CustomSingleLevel);
            CustomLevelBuilder builder = Get<CustomLevelBuilder>();
            builder.ClearBuiltLevel();
            Engine.Step();
            // For no level, the marker goes to the origin and is the only child of its parent
            // after the cleared build.
            Transform marker = builder.BuildSpawnOnly(null);
            Assert.Equal("RuntimeSpawnPoint", marker.name);
            Assert.Equal(Vector3.zero, marker.position);
            Assert.Equal(1, marker.parent.childCount);
        }

        [Fact]
        public void ARespawnBeforeAnySpawnIsIgnored()
        {
            Start(Scenes.Menu);
            CustomSingleLevelRuntime runtime = new GameObject("Runtime").AddComponent<CustomSingleLevelRuntime>();
            Engine.Step();
            GameObject player = new GameObject("Wanderer");
            player.transform.position = new Vector3(3f, 4f, 0f);
            // With no spawn built yet, a respawn leaves the player where it is.
            runtime.RespawnPlayer(player);
            Assert.Equal(new Vector3(3f, 4f, 0f), player.transform.position);
        }

        [Fact]
        public void Job14_PlayMultiplayerSavesAndReturnsToTheMenu()
        {
            StartEditor();
            Place(KeyCode.Alpha6, 0.5f, 1.5f);
            // Playing multiplayer saves the edited level first, so the selected level has the
            // placed spawn, and then returns to the menu.
            Editor.PlayMultiplayer();
            Engine.Step(2);
            Assert.Equal(Scenes.Menu, Scene);
            Assert.True(CustomLevelStorage.LoadSelectedLevel().hasSpawn);
        }
    }
}
