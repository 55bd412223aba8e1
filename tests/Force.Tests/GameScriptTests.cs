/*
 * Exercises the start screen, restart and tower-brick scripts. Each test builds a world through
 * the fixture, attaches ScriptController components that name a script, reloads the entities
 * inside fixture.Run and selects the world before stepping it. TowerWorld builds the
 * player-and-tower setup that two tests share. Update advances GlobalRegistry and the world
 * together, so registered scripts and entities move in step. The class sits in the xUnit "Game"
 * collection, so it never runs in parallel with the other classes that share static state such as
 * the selected world, the Guide flags and GlobalRegistry's scripts.
 */
using System.Collections.Generic;
using System.Linq;
using Force.EntityComponents;
using Force.WorldManager;
using ForceData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Force.Tests
{
    /// <summary>
    /// The game's scripts, each in a world built as its content would build it.
    /// </summary>
    [Collection("Game")]
    public class GameScriptTests
    {
        readonly GameFixture fixture;

        public GameScriptTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Builds the controller from the type that GameFixture.Component resolves for
        /// "ScriptController", names the script on it and attaches it in the SCRIPT slot.
        /// TowerWorld calls this before ReloadEntities runs.
        /// </summary>
        static void AddScript(Entity entity, string script)
        {
            EntityComponent controller = EntityComponent.CreateEntityComponent(GameFixture.Component("ScriptController"), entity);
            controller.SetProperty("Script", script);
            entity.AddComponent(ComponentType.SCRIPT, controller);
        }

        /// <summary>
        /// Reads the Mover slot by its numeric index into Components, so the entity must have a
        /// component in that slot. Spawned bricks are read this way as well.
        /// </summary>
        static Vector3 Position(Entity entity)
        {
            return entity.Components[(int)ComponentType.Mover].GetProperty<Vector3>("Position");
        }

        static void SetPosition(Entity entity, Vector3 position)
        {
            entity.Components[(int)ComponentType.Mover].SetProperty("Position", position);
        }

        /// <summary>
        /// A world with a player at the given height and the tower's bricks; the player may hold a
        /// script too.
        /// </summary>
        World TowerWorld(string name, float playerHeight, float state, string playerScript = null)
        {
            World world = fixture.NewWorld(name);
            Entity player = GameFixture.AddEntity(world, "Player");
            GameFixture.AddComponent(player, ComponentType.Mover, typeof(StandardMover));
            // Only the height varies between tests. x 0 and z 450 match every checkpoint the
            // restart test expects.
            SetPosition(player, new Vector3(0, playerHeight, 450));
            // State is stored as a float property. The restart test later uses it as the index
            // into its checkpoint table.
            player.SetProperty("State", state);
            if (playerScript != null)
                AddScript(player, playerScript);
            // The tower entity carries TowerActionScript, which the brick test both steps and
            // informs directly by that name.
            AddScript(GameFixture.AddEntity(world, "Tower"), "TowerActionScript");
            // The reload runs through fixture.Run after both entities and their components are in
            // place, so it sees the player's position, its State and both scripts.
            fixture.Run(world.ReloadEntities);
            WorldRegister.SelectWorld(name);
            return world;
        }

        void Update(World world, int passes = 1)
        {
            // All passes run inside one fixture.Run call. Each pass updates GlobalRegistry before
            // the world and hands GameFixture.Time 0, 16, 32 and so on; passes = 2 therefore gives
            // 0 and 16.
            fixture.Run(() =>
            {
                for (int i = 0; i < passes; i++)
                {
                    GlobalRegistry.Update(GameFixture.Time(16 * i));
                    world.Update(GameFixture.Time(16 * i));
                }
            });
        }

        [Fact]
        public void StartScreenShowsTrialOrFullAndAPressOpensTheStoreOrStartsTheGame()
        {
            // IntroSkip is created only so the test can check that a full-version press makes it
            // the selected world.
            World intro = fixture.NewWorld("IntroSkip");
            World world = fixture.NewWorld("StartScreen");
            Entity start = GameFixture.AddEntity(world, "Start");
            GameFixture.AddComponent(start, ComponentType.Mover, typeof(StandardMover));
            GameFixture.AddComponent(start, ComponentType.RENDER2D, typeof(Render2D));
            AddScript(start, "DEMOStartController");
            fixture.Run(world.ReloadEntities);
            WorldRegister.SelectWorld("StartScreen");
            // Pads feeds pad states straight into an InputHandler bound to this world. Its Release
            // in finally resets the pads and the input mode.
            InputTests.Pads pads = new InputTests.Pads(world);

            try
            {
                Update(world);
                // With SimulateTrialMode still on, one update sets the render texture to
                // DEMOStart.
                Assert.Equal("DEMOStart", start.Components[5].GetProperty("Texture"));

                // A trial player's press asks for the store, which fails without LIVE, so the
                // connected pad is asked to sign in.
                pads.Press(0, Buttons.A);
                Assert.True(Guide.IsVisible);
                Assert.Same(world, WorldRegister.SelectedWorld);
                Guide.IsVisible = false;

                // With trial mode turned off, the next update switches the texture to Start, and a
                // press then moves selection to IntroSkip.
                Guide.SimulateTrialMode = false;
                Update(world);
                Assert.Equal("Start", start.Components[5].GetProperty("Texture"));
                pads.Press(0, Buttons.A);
                Assert.Same(intro, WorldRegister.SelectedWorld);
            }
            finally
            {
                // The Guide flags are static, so trial mode and a hidden guide are restored
                // whether or not an assertion failed.
                Guide.SimulateTrialMode = true;
                Guide.IsVisible = false;
                pads.Release();
            }
        }

        [Fact]
        public void RestartMovesThePlayerToTheCheckpointOfItsStateAndRefreshesTheBricks()
        {
            // Both tables are indexed by State. Each of the four states has its own checkpoint,
            // and lanes gives the State 1D value that the restart sets.
            Vector3[] checkpoints = { new Vector3(0, -800, 450), new Vector3(0, 25200, 450), new Vector3(0, 48580, 450), new Vector3(0, 80300, 450) };
            float[] lanes = { 0, 0, 3, 3 };
            // The expected rotation is the lerp between these yaws by lane / 6. Lane 0 gives t =
            // 0, the -45 degree yaw; lane 3 gives t = 0.5, halfway towards 63 degrees.
            Quaternion low = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(-45), 0, 0);
            Quaternion high = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(63), 0, 0);
            World world = TowerWorld("Restart", 0, 2, "RestartLevelScript");
            Entity player = world.Entities["Player"];
            // Naming the script in DataString re-runs the restart for every state after the first.
            EntityAction reactivate = new EntityAction(ComponentAction.REACTIVATE) { DataString = "RestartLevelScript" };

            // State 2 comes first because the world was built with it, so its restart comes from
            // the load. The other states are then set and reactivated out of order, so each
            // checkpoint is reached from a different one.
            foreach (int state in new[] { 2, 0, 3, 1 })
            {
                player.SetProperty("State", (float)state);
                if (state != 2)
                    player.DoAction(reactivate);
                // Recorded before the update, so the removal check below only applies when there
                // were bricks to remove.
                bool bricksAlive = world.Entities.Keys.Any(name => name.StartsWith("brick_"));

                Update(world);

                Assert.Equal(checkpoints[state], Position(player));
                Assert.Equal(lanes[state], player.GetProperty<float>("State 1D"));
                Assert.Equal(Quaternion.Lerp(low, high, lanes[state] / 6.0f), player.Components[(int)ComponentType.Mover].GetProperty<Quaternion>("Rotation"));
                // After its update, the restart script is not left among GlobalRegistry's scripts.
                Assert.DoesNotContain("RestartLevelScript", GlobalRegistry.Scripts.Keys);
                if (state == 2)
                {
                    // Parked, the restart does not run again, and the bricks near the checkpoint
                    // fall towards the player.
                    Update(world, 2);
                    Assert.Equal(checkpoints[2], Position(player));
                    Assert.Contains(world.Entities.Keys, name => name.StartsWith("brick_"));
                }
                else if (bricksAlive)
                {
                    // The refresh takes back every brick above the restarted player.
                    Assert.DoesNotContain(world.Entities.Keys, name => name.StartsWith("brick_"));
                }
            }
        }

        [Fact]
        public void BricksSpawnInTheirWindowFallLeaveBelowThePlayerAndComeBackOnDeath()
        {
            // At height 49000 with State 0, the first update spawns exactly brick_0, brick_1 and
            // brick_2.
            World world = TowerWorld("Bricks", 49000, 0);
            Entity player = world.Entities["Player"];

            Update(world);
            // Keys are sorted before comparing, so the test does not depend on the dictionary's
            // order.
            Assert.Equal(new[] { "brick_0", "brick_1", "brick_2" }, world.Entities.Keys.Where(name => name.StartsWith("brick_")).OrderBy(name => name));
            Vector3 spawn = Position(world.Entities["brick_0"]);
            Assert.Equal(51200.5f, spawn.Y);
            // brick_0 sits 360 units from the tower's axis in the XZ plane, checked to 2 decimal
            // places, on the negative X side.
            Assert.Equal(360, new Vector2(spawn.X, spawn.Z).Length(), 2);
            Assert.True(spawn.X < 0);

            // Two more passes lower brick_0 by exactly 10.
            Update(world, 2);
            Assert.Equal(spawn - new Vector3(0, 10, 0), Position(world.Entities["brick_0"]));

            // At 51300 the player is above brick_0's spawn height of 51200.5. brick_0 is removed
            // while brick_2 stays.
            SetPosition(player, new Vector3(0, 51300, 450));
            Update(world);
            Assert.DoesNotContain("brick_0", world.Entities.Keys);
            Assert.Contains("brick_2", world.Entities.Keys);

            SetPosition(player, new Vector3(0, 49000, 450));
            // InformScript delivers PlayerDie to TowerActionScript with no update. The bricks go
            // at once, and the next update respawns brick_0 at its original spot.
            GlobalRegistry.InformScript("TowerActionScript", new EntityAction(ComponentAction.PlayerDie));
            Assert.DoesNotContain("brick_2", world.Entities.Keys);
            Update(world);
            Assert.Equal(spawn, Position(world.Entities["brick_0"]));

            // Climbing the whole tower, the player passes every brick's window once.
            HashSet<string> spawned = new HashSet<string>();
            // Heights 45000 to 98500 in steps of 500 give 108 positions. The set collects brick
            // names across all of them, so a brick seen at several heights counts once.
            for (float height = 45000; height < 99000; height += 500)
            {
                SetPosition(player, new Vector3(0, height, 450));
                Update(world);
                spawned.UnionWith(world.Entities.Keys.Where(name => name.StartsWith("brick_")));
            }
            // 154 distinct brick names are seen over the whole climb.
            Assert.Equal(154, spawned.Count);
        }
    }
}
