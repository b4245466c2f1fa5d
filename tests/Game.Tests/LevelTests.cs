/*
 * Exercises the single-player level scene end to end: each test starts a scene through the World
 * helpers, drives it with simulated keys, physics steps and trigger or collision calls, then
 * checks the player's body, transform, UI text and time scale. The Player and Body properties look
 * the player up again on every access, so they still find it after a scene reload. Spawn is the
 * position the tests expect after a fall or a hit when no checkpoint has been taken. The tests
 * share global state such as PlayerPrefs, CoinBank and Time.timeScale, and every test opens by
 * starting a scene.
 */
using Example;
using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Evaluated on each access rather than cached, so it finds the player again after Load
        /// replaces the scene.
        /// </summary>
        private static GameObject Player => Named("Player");
        private static Rigidbody2D Body => Get<Rigidbody2D>("Player");
        /// <summary>
        /// Expected reset point: falls, spikes, side touches with the enemy and cannon hits all
        /// compare against this when no checkpoint is held.
        /// </summary>
        private static readonly Vector3 Spawn = new Vector3(0f, 0.5f, 0f);

        private static void StartLevel()
        {
            Start(Scenes.SinglePlayerLevel);
        }

        [Fact]
        public void Job3_TheChosenSkinIsPutOnThePlayerAndAnUnknownOneGivesTheDefault()
        {
            // The skin is chosen while in the menu and only then is the level loaded, so the test
            // checks that the choice survives a scene change.
            Start(Scenes.Menu);
            SkinStorage.SetSelectedSkin(Assets.Skins.GetSkinById("red"));
            Load(Scenes.SinglePlayerLevel);
            Assert.Equal("red", Get<UniversalSkinApplier>("Player").CurrentSkinId);
            // Exactly one instantiated skin prefab is expected under the Skin object; "(Clone)" is
            // the suffix Unity gives instantiated copies.
            Assert.Equal("Skin_red(Clone)", Named("Skin").transform.GetChild(0).name);

            // Writes an id that no skin has straight into PlayerPrefs, bypassing SkinStorage, to
            // test the fallback when the level loads.
            PlayerPrefs.SetString("SelectedSkinId", "ghost");
            Load(Scenes.SinglePlayerLevel);
            Assert.Equal("default", Get<UniversalSkinApplier>("Player").CurrentSkinId);
            // A single child shows that only the default skin is placed for the unknown id.
            Assert.Equal(1, Named("Skin").transform.childCount);
        }

        [Fact]
        public void Job4_ArrowsMoveUpJumpsOnGroundTheBodyDoesNotStickAndTheCameraFollows()
        {
            StartLevel();
            // After two held frames the horizontal velocity is expected to be exactly the run
            // speed of 6, with no gradual acceleration.
            Hold(KeyCode.RightArrow, 2);
            Assert.Equal(6f, Body.linearVelocity.x);
            // Right stays held while Left is also held; the expected -6 means Left wins when both
            // arrows are down.
            Input.SetKey(KeyCode.RightArrow, true);
            Hold(KeyCode.LeftArrow, 2);
            Assert.Equal(-6f, Body.linearVelocity.x);
            Input.SetKey(KeyCode.RightArrow, false);
            // With both keys released the velocity is expected to be exactly 0 within two steps,
            // so the player does not slide.
            Engine.Step(2);
            Assert.Equal(0f, Body.linearVelocity.x);

            // The player starts grounded at Spawn, so one press of Up is expected to give the jump
            // speed of 12.
            Press(KeyCode.UpArrow);
            Assert.Equal(12f, Body.linearVelocity.y);

            // Zero friction on the collider's shared material plus frozen rotation keep the body
            // from sticking to surfaces or tipping over.
            Assert.Equal(0f, Player.GetComponent<Collider2D>().sharedMaterial.friction);
            Assert.True((Body.constraints & RigidbodyConstraints2D.FreezeRotation) != 0);

            // Teleports the player and runs 80 steps to let the camera settle; the expected camera
            // is at x 10 and y 4, one unit above the player's 3, at z -10, with x and y checked to
            // one decimal place.
            Player.transform.position = new Vector3(10f, 3f, 0f);
            Engine.Step(80);
            Vector3 camera = Named("Main Camera").transform.position;
            Assert.Equal(10f, camera.x, 1);
            Assert.Equal(4f, camera.y, 1);
            Assert.Equal(-10f, camera.z);
        }

        [Fact]
        public void UpDoesNotJumpInTheAir()
        {
            StartLevel();
            // At y 3 the player is above the ground, so Up is expected to add no upward velocity.
            Player.transform.position = new Vector3(0f, 3f, 0f);
            Press(KeyCode.UpArrow);
            Assert.Equal(0f, Body.linearVelocity.y);
        }

        [Fact]
        public void Job5_EachCoinIsPickedOnceAndCountedOnScreen()
        {
            StartLevel();
            GameObject coin = Named("Coin1");
            // A trigger from the enemy must not collect the coin, and the second trigger from the
            // player must not count it again.
            Trigger(coin, Named("Enemy"));
            Trigger(coin, Player);
            Trigger(coin, Player);
            // Unity's Destroy takes effect at the end of the frame, so a step is needed before the
            // coin compares equal to null.
            Engine.Step();
            Assert.True(coin == null);
            Trigger(Named("Coin2"), Player);
            // Two distinct coins give 2 even though Coin1 was triggered by the player twice.
            Assert.Equal(2, Get<PlayerCoins>("Player").Coins);
            Assert.Equal("Monety: 2", Text("CoinsText"));
        }

        [Fact]
        public void Job6_FallingOrSpikesReturnThePlayerToTheSpawnOrTheLatestCheckpoint()
        {
            StartLevel();
            // At y -10.5 and falling fast, a single step is expected to put the player back at
            // Spawn with zero velocity.
            Player.transform.position = new Vector3(3f, -10.5f, 0f);
            Body.linearVelocity = new Vector2(0f, -20f);
            Engine.Step();
            Assert.Equal(Spawn, Player.transform.position);
            Assert.Equal(Vector2.zero, Body.linearVelocity);

            // Taking the checkpoint is expected to show its Active marker and hide its Inactive
            // one.
            Trigger(Named("Checkpoint"), Player);
            Assert.True(Named("Active").activeSelf);
            Assert.False(Named("Inactive").activeSelf);
            // Places the player beside the spikes; the respawn now goes to the checkpoint at (12,
            // 1, 0) instead of Spawn.
            Player.transform.position = new Vector3(6.5f, 0.5f, 0f);
            Trigger(Named("Spikes"), Player);
            Assert.Equal(new Vector3(12f, 1f, 0f), Player.transform.position);

            Player.transform.position = Vector3.zero;
            // A collision, not only a trigger, with the spikes must also send the player to the
            // checkpoint.
            Collide(Named("Spikes"), Player);
            Assert.Equal(new Vector3(12f, 1f, 0f), Player.transform.position);
        }

        [Fact]
        public void ACheckpointIsTakenOnce()
        {
            StartLevel();
            GameObject checkpoint = Named("Checkpoint");
            Trigger(checkpoint, Player);
            // The checkpoint is moved and triggered again; the respawn point must stay at the
            // first recorded (12, 1, 0).
            checkpoint.transform.position = new Vector3(20f, 1f, 0f);
            Trigger(checkpoint, Player);
            // Respawn is called directly, with no hazard involved, to read the stored point.
            Get<FallRespawn>("Player").Respawn();
            Assert.Equal(new Vector3(12f, 1f, 0f), Player.transform.position);
        }

        [Fact]
        public void Job7_EnemiesPatrolAndTurnAStompKillsAndBouncesAnotherTouchSendsBack()
        {
            StartLevel();
            GameObject enemy = Named("Enemy");
            Rigidbody2D enemyBody = enemy.GetComponent<Rigidbody2D>();
            // After one step the patrol is expected to move left at speed 2.
            Engine.Step();
            Assert.Equal(-2f, enemyBody.linearVelocity.x);

            // At x -19.8 the enemy is expected to turn within three steps: velocity becomes +2 and
            // its x scale 1.
            enemy.transform.position = new Vector3(-19.8f, 0.5f, 0f);
            Engine.Step(3);
            Assert.Equal(2f, enemyBody.linearVelocity.x);
            Assert.Equal(1f, enemy.transform.localScale.x);

            // Same height as the enemy counts as a side touch, which sends the player to Spawn.
            Player.transform.position = new Vector3(-19f, 0.5f, 0f);
            Collide(enemy, Player);
            Assert.Equal(Spawn, Player.transform.position);

            // One unit above the enemy and falling at -3 counts as a stomp: x velocity 1 is kept
            // and y is set to the bounce speed of 8.
            Player.transform.position = new Vector3(-19.8f, 1.5f, 0f);
            Body.linearVelocity = new Vector2(1f, -3f);
            Collide(enemy, Player);
            Assert.Equal(new Vector2(1f, 8f), Body.linearVelocity);
            // Steps so the deferred destroy of the stomped enemy completes.
            Engine.Step();
            Assert.True(enemy == null);
        }

        [Fact]
        public void ARisingPlayerOnTopOfTheEnemyIsSentBack()
        {
            StartLevel();
            // Above the enemy but rising at 1: this is not a stomp, so the player is reset and the
            // enemy stays.
            Player.transform.position = new Vector3(8f, 1.5f, 0f);
            Body.linearVelocity = new Vector2(0f, 1f);
            Collide(Named("Enemy"), Player);
            Engine.Step();
            Assert.Equal(Spawn, Player.transform.position);
            Assert.True(Named("Enemy") != null);
        }

        [Fact]
        public void Job8_TheCannonFiresAtTheNearestPlayerAfterItsDelayAndAShotSendsThePlayerBack()
        {
            StartLevel();
            // No shot after 95 steps and exactly one after 105, so the first shot falls between
            // them; it flies at speed 8, mostly along +x and slightly downward.
            Engine.Step(95);
            Assert.Empty(Object.FindObjectsOfType<CannonProjectile2D>());
            Engine.Step(10);
            CannonProjectile2D shot = Assert.Single(Object.FindObjectsOfType<CannonProjectile2D>());
            Vector2 velocity = shot.GetComponent<Rigidbody2D>().linearVelocity;
            Assert.Equal(8f, velocity.magnitude, 3);
            Assert.True(velocity.x > 7.9f && velocity.y < 0f);

            // The player is moved first, yet a hit still resets it to Spawn and destroys the shot
            // after a step.
            Player.transform.position = new Vector3(-3f, 0.5f, 0f);
            Trigger(shot.gameObject, Player);
            Engine.Step();
            Assert.Equal(Spawn, Player.transform.position);
            Assert.True(shot == null);
        }

        [Fact]
        public void AShotPassesItsOwnCannonAndOtherThingsAndStopsAtAnObstacle()
        {
            StartLevel();
            // Fire is called directly so the test does not wait for the cannon's delay.
            Get<Cannon2D>("Cannon").Fire();
            CannonProjectile2D shot = Object.FindObjectsOfType<CannonProjectile2D>()[0];
            // Triggers with its own cannon and with a coin must leave the shot alive after a step;
            // a collision with the ground must remove it.
            Trigger(shot.gameObject, Named("Cannon"));
            Trigger(shot.gameObject, Named("Coin1"));
            Engine.Step();
            Assert.True(shot != null);
            Collide(shot.gameObject, Named("Ground"));
            Engine.Step();
            Assert.True(shot == null);
        }

        [Fact]
        public void Job9_TheFinishBanksTheCoinsOnceShowsThemAndPausesAndItsButtonsWork()
        {
            StartLevel();
            // One coin, then the finish triggered twice; a bank total of 1 shows the coins are
            // banked only once.
            Trigger(Named("Coin1"), Player);
            LevelFinish finish = Get<LevelFinish>("Finish");
            Trigger(finish.gameObject, Player);
            Trigger(finish.gameObject, Player);
            Assert.Equal(1, CoinBank.TotalCoins);
            Assert.Equal("Zebrane monety: 1\nRazem monet: 1", Text("FinishText"));
            Assert.True(Named("FinishPanel").activeSelf);
            // The finish panel pauses the game by setting timeScale to 0.
            Assert.Equal(0f, Time.timeScale);

            // Restart must set timeScale back to 1 and the level counter restarts at 0, while the
            // banked coin stays in CoinBank.
            finish.RestartLevel();
            Engine.Step(2);
            Assert.Equal(Scenes.SinglePlayerLevel, Scene);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Named("FinishPanel").activeSelf);
            Assert.Equal("Monety: 0", Text("CoinsText"));

            // LevelFinish is fetched again because the restart loaded a new scene; the menu
            // counter then shows the banked 1.
            Get<LevelFinish>("Finish").GoToMenu();
            Engine.Step(2);
            Assert.Equal(Scenes.Menu, Scene);
            Assert.Equal("Monety: 1", Text("CoinsText"));
        }

        [Fact]
        public void Job10_EscapePausesAndResumesAndThePausePanelRestartsAndLeaves()
        {
            StartLevel();
            Press(KeyCode.Escape);
            Assert.True(Named("PausePanel").activeSelf);
            Assert.Equal(0f, Time.timeScale);
            // At timeScale 0 holding right must leave the velocity at 0.
            Hold(KeyCode.RightArrow, 3);
            Assert.Equal(0f, Body.linearVelocity.x);
            Press(KeyCode.Escape);
            Assert.False(Named("PausePanel").activeSelf);
            Assert.Equal(1f, Time.timeScale);

            // Pauses again before restarting; the reloaded scene must show the pause panel closed.
            Press(KeyCode.Escape);
            Get<PauseMenu>().RestartLevel();
            Engine.Step(2);
            Assert.Equal(Scenes.SinglePlayerLevel, Scene);
            Assert.False(Named("PausePanel").activeSelf);
            // PauseMenu is looked up again in the reloaded scene; going to the menu leaves
            // timeScale at 1.
            Get<PauseMenu>().GoToMenu();
            Engine.Step(2);
            Assert.Equal(Scenes.Menu, Scene);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void EscapeDoesNotPauseOverTheFinishPanel()
        {
            StartLevel();
            // Finishing opens the finish panel first; Escape must then not open the pause panel
            // over it.
            Trigger(Named("Finish"), Player);
            Press(KeyCode.Escape);
            Assert.False(Named("PausePanel").activeSelf);
        }
    }
}
