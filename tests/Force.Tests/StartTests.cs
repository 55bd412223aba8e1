/*
 * Checks the state left by the fixture's startup run. The exit script saw three frames and
 * recorded the Default world, which now asks to exit and has an active camera. The game's scripts
 * are registered while the finished exit script is gone. Content loading reports 100 percent with
 * 13 models and an "Error" texture, and a sound cue can be fetched.
 */
using Force.WorldManager;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Force.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture fixture;

        public StartTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The fixture starts the game as Program does; its ExitScript ends the run.
        /// </summary>
        [Fact]
        public void GameLoadsContentAndScriptsRunsFramesAndEndsOnRequestExit()
        {
            World world = fixture.ExitScript.ExitedWorld;
            // The exit script ran for exactly three frames before the world requested exit.
            Assert.Equal(3, fixture.ExitScript.Frames);
            Assert.Same(WorldRegister.Worlds["Default"], world);
            Assert.True(world.RequestExit);
            Assert.NotNull(world.Cameras.ActiveCamera);

            Assert.Contains("TowerActionScript", GlobalRegistry.Scripts.Keys);
            Assert.Contains("RestartLevelScript", GlobalRegistry.Scripts.Keys);
            Assert.Contains("DEMOStartController", GlobalRegistry.Scripts.Keys);
            // ExitScript finished during the run, so it has left the active scripts.
            Assert.DoesNotContain("ExitScript", GlobalRegistry.Scripts.Keys);

            Assert.Equal(13, ContentManager.Models.Count);
            Assert.Contains("System\\Models\\Sphere_0.5cm", ContentManager.Models.Keys);
            Assert.Contains("Error", ContentManager.Textures.Keys);
            Assert.Equal(100, ContentManager.Statistics.GetTotalProgress());

            // Fetches the "blast_mono" cue from the "Tests" sound bank to show audio was loaded.
            Cue cue = AudioManager.GetCue("Tests", "blast_mono");
            Assert.NotNull(cue);
        }
    }
}
