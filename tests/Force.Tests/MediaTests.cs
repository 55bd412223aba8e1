/*
 * Checks the avatar renderer and the generic video component through entity actions. The avatar
 * test signs in a gamer and registers a one-second custom animation in
 * ContentManager.AvatarAnimations. It then waits for the renderer's private animationPlayer to be
 * set and reads bone 0's transform after each update and draw. The video test uses the clip that
 * ContentManager.Videos holds from the game's start, and counts VideoStarted and VideoFinished
 * through an ActionController. The extern alias engine names the Video type from that aliased
 * assembly.
 */
extern alias engine;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Force.WorldManager;
using ForceData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Force.Tests
{
    /// <summary>
    /// The avatar and the video, through the stand-ins of stubs/.
    /// </summary>
    [Collection("Game")]
    public class MediaTests
    {
        readonly GameFixture fixture;

        public MediaTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// "Run" moves bone 0 up by 1 at half a second of its one.
        /// </summary>
        [Fact]
        public void SignedInGamersAvatarLoopsPausesAndResumesItsAnimation()
        {
            // The gamer is signed in before the renderer is built. The finally block signs it out
            // and removes the shared "Run" entry.
            SignedInGamer gamer = SignedInGamer.SignIn(PlayerIndex.Four, false, false);
            CustomAvatarAnimationData run = new CustomAvatarAnimationData { Name = "Run", Length = TimeSpan.FromSeconds(1) };
            run.Keyframes.Add(new Keyframe(0, TimeSpan.FromSeconds(0.5), Matrix.CreateTranslation(0, 1, 0)));
            ContentManager.AvatarAnimations["Run"] = run;
            try
            {
                Entity avatar = GameFixture.Placed(fixture.NewWorld("Avatar"), "Avatar", Vector3.Zero, GameFixture.Component("RenderAvatar"));
                EntityComponent renderer = avatar.GetComponent(ComponentType.Render);
                Func<string, object> field = name => renderer.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
                Stopwatch watch = Stopwatch.StartNew();
                // animationPlayer may still be null right after placement. The test polls the
                // private field every millisecond for up to five seconds before stepping.
                while (field("animationPlayer") == null && watch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(1);
                // Each step updates with Time(0, 600), draws, and returns bone 0's transform.
                // Against the 0.5 s keyframe of a one-second clip this gives the pattern asserted
                // below: a looping clip alternates between the moved bone and identity, a paused
                // one holds, and a clip played once stays moved.
                Func<Matrix> step = () =>
                {
                    avatar.OnUpdate(GameFixture.Time(0, 600));
                    avatar.OnDraw(GameFixture.Time(0));
                    return ((CustomAvatarAnimationPlayer)field("animationPlayer")).BoneTransforms[0];
                };
                Matrix up = Matrix.CreateTranslation(0, 1, 0);

                // Before any Play, bone 0 stays at identity.
                Assert.Equal(Matrix.Identity, step());
                // Play with DataSingle 1 and an empty DataString sets "Is loping" true, and the
                // steps that follow move bone 0.
                avatar.DoAction(new EntityAction(ComponentAction.Play) { DataSingle = 1, DataString = "" });
                Assert.True(renderer.GetProperty<bool>("Is loping"));
                Assert.Equal(up, step());
                Assert.Equal(Matrix.Identity, step());
                // Pause holds the pose at identity through a step. Resume continues, and the next
                // step moves the bone again.
                avatar.DoAction(new EntityAction(ComponentAction.Pause));
                Assert.Equal(Matrix.Identity, step());
                avatar.DoAction(new EntityAction(ComponentAction.Resume));
                Assert.Equal(up, step());

                // Played once, the animation stops at its end.
                avatar.DoAction(new EntityAction(ComponentAction.Play) { DataString = "Run" });
                Assert.False(renderer.GetProperty<bool>("Is loping"));
                step();
                Assert.Equal(up, step());
            }
            finally
            {
                // AvatarAnimations is reached through the type, so "Run" is removed here to keep
                // it out of later tests.
                gamer.SignOut();
                ContentManager.AvatarAnimations.Remove("Run");
            }
        }

        /// <summary>
        /// The game's start loaded Content/Videos/Clip, as the content pipeline built it.
        /// </summary>
        [Fact]
        public void VideoFromContentPlaysOnActivationPausesResumesAndReportsItsEnd()
        {
            // The clip's 200 ms duration and 64 by 32 size are checked first, so the waits below
            // rest on a known length.
            engine::Microsoft.Xna.Framework.Media.Video clip = ContentManager.Videos["Clip"];
            Assert.Equal(TimeSpan.FromMilliseconds(200), clip.Duration);
            Assert.Equal(64, clip.Width);
            Assert.Equal(32, clip.Height);
            World world = fixture.NewWorld("Video");
            Entity screen = null, blank = null;
            // Both entities are placed inside fixture.Run. Blank never gets a file name.
            fixture.Run(() => screen = GameFixture.Placed(world, "Screen", Vector3.Zero, GameFixture.Component("GenericVideo")));
            fixture.Run(() => blank = GameFixture.Placed(world, "Blank", Vector3.Zero, GameFixture.Component("GenericVideo")));
            screen.GetComponent(ComponentType.GenericVideo).SetProperty("File name", "Clip");
            screen.GetComponent(ComponentType.GenericVideo).SetProperty("Auto play", true);
            EntityComponent events = GameFixture.AddComponent(screen, ComponentType.ActionController, GameFixture.Component("ActionController"));
            events.SetProperty("Actions", new Dictionary<ComponentEvent, EntityAction>
            {
                { ComponentEvent.VideoStarted, new EntityAction(ComponentAction.AddState1D) { DataSingle = 1 } },
                { ComponentEvent.VideoFinished, new EntityAction(ComponentAction.AddState2D) { DataSingle = 1 } },
            });
            events.OnLoad();
            // Sleeps 250 ms, longer than the 200 ms clip, so a playing clip has had time to end.
            // It then draws inside fixture.Run and updates.
            Action wait = () =>
            {
                Thread.Sleep(250);
                fixture.Run(() => screen.OnDraw(GameFixture.Time(0)));
                screen.OnUpdate(GameFixture.Time(0));
            };

            // With Auto play set, selecting the world starts the video, so State 1D counts one
            // VideoStarted.
            WorldRegister.SelectWorld("Video");
            Assert.Equal(1, screen.GetProperty<float>("State 1D"));
            // While paused through a wait the clip reports no end. Once resumed, it finishes and
            // State 2D counts one VideoFinished.
            screen.DoAction(new EntityAction(ComponentAction.VideoPause));
            wait();
            Assert.Equal(0, screen.GetProperty<float>("State 2D"));
            screen.DoAction(new EntityAction(ComponentAction.VideoResume));
            wait();
            Assert.Equal(1, screen.GetProperty<float>("State 2D"));

            // VideoPlay counts a second start. VideoStop followed by a wait counts the second
            // finish.
            screen.DoAction(new EntityAction(ComponentAction.VideoPlay));
            Assert.Equal(2, screen.GetProperty<float>("State 1D"));
            screen.DoAction(new EntityAction(ComponentAction.VideoStop));
            wait();
            Assert.Equal(2, screen.GetProperty<float>("State 2D"));

            // Started by its action, the video reports its own end too.
            screen.DoAction(new EntityAction(ComponentAction.VideoPlay));
            wait();
            Assert.Equal(3, screen.GetProperty<float>("State 2D"));

            // With no file, there is nothing to play.
            blank.DoAction(new EntityAction(ComponentAction.VideoPlay));
            // Blank has no file name, so this update after its VideoPlay only has to complete
            // without throwing.
            blank.OnUpdate(GameFixture.Time(0));
        }
    }
}
