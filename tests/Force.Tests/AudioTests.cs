using System;
using Force.EntityComponents;
using Force.WorldManager;
using ForceData;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Force.Tests
{
    /// <summary>
    /// The game started with the XACT files of shared/testdata in Content/Audio: cues blast_mono,
    /// rock_loop_stereo and bark_mono in the bank "Tests".
    /// </summary>
    [Collection("Game")]
    public class AudioTests
    {
        readonly GameFixture fixture;

        public AudioTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void AudioControllerPlaysItsCueOnActivationAndOnActionAndStopsACategory()
        {
            Assert.Null(AudioManager.GetCue("Missing", "blast_mono"));
            AudioManager.PlayCue("Missing", "blast_mono");

            World world = fixture.NewWorld("Audio");
            Entity radio = GameFixture.AddEntity(world, "Radio");
            EntityComponent controller = EntityComponent.CreateEntityComponent(typeof(AudioController), radio);
            controller.SetProperty("SoundBank", "Tests");
            controller.SetProperty("Auto play", "no_such_cue");
            radio.AddComponent(ComponentType.Audio, controller);

            // The bank refuses a cue it does not hold, which shows that the component asked for it.
            Assert.Throws<ArgumentException>(() => WorldRegister.SelectWorld("Audio"));
            controller.SetProperty("Auto play", "bark_mono");
            controller.OnLoad();
            WorldRegister.SelectWorld("Audio");
            radio.DoAction(new EntityAction(ComponentAction.PlayCue) { DataString = "blast_mono" });
            Assert.Throws<ArgumentException>(() => radio.DoAction(new EntityAction(ComponentAction.PlayCue) { DataString = "no_such_cue" }));

            // The test cues are all of the category Default.
            Cue music = AudioManager.GetCue("Tests", "rock_loop_stereo");
            music.Play();
            radio.DoAction(new EntityAction(ComponentAction.StopCategory) { DataString = "Music" });
            AudioManager.Update();
            Assert.True(music.IsPlaying);
            radio.DoAction(new EntityAction(ComponentAction.StopCategory) { DataString = "Default" });
            AudioManager.Update();
            Assert.True(music.IsStopped);
        }
    }
}
