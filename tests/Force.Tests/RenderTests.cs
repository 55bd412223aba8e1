/*
 * Renders a small world through WorldRenderer and reads the back buffer, then checks model
 * animation through BasicEffect's World matrix and through a SkinnedAnimationPlayer. OwnModel
 * loads a separate copy of the Error model under a new name, so a test can change its Tag and
 * effects. WritePostEffect compiles an effect XNB into a temporary root that the renderer reads
 * while ContentManager.GlobalRootDir points there. Clip and Animated build one-second clips and
 * the Render3D entities that play them. Graphics work runs inside fixture.Run; the skinned
 * player's arithmetic is checked outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Force.EntityComponents;
using Force.WorldManager;
using ForceData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Force.Tests
{
    [Collection("Game")]
    public class RenderTests
    {
        readonly GameFixture fixture;

        public RenderTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// A model of its own under the given name: the placeholder triangle, loaded anew.
        /// </summary>
        Model OwnModel(string name, Render3DModes mode)
        {
            // A new framework ContentManager keeps its own cache, so this Load returns a model
            // object distinct from any that an earlier content manager loaded.
            Model model = new Microsoft.Xna.Framework.Content.ContentManager(fixture.Game.Services, "Content").Load<Model>(@"Models\Error");
            ContentManager.Models[name] = model;
            // The render mode is registered under the same name, choosing BasicEffect or
            // SkinnedEffect drawing for this model.
            ContentManager.SetModelRenderMode(name, mode);
            return model;
        }

        /// <summary>
        /// The post-processing effect: MonoGame's own BasicEffect, built to an XNB here, since
        /// MonoGame's effect compiler needs Wine.
        /// </summary>
        static void WritePostEffect(string root)
        {
            // The embedded BasicEffect bytecode is copied from MonoGame's assembly into memory. It
            // is then wrapped as CompiledEffectContent and written by the content compiler as
            // Effects/Post.xnb under root, for DesktopGL and HiDef.
            MemoryStream code = new MemoryStream();
            using (Stream resource = typeof(Game).Assembly.GetManifestResourceStream("Microsoft.Xna.Framework.Platform.Graphics.Effect.Resources.BasicEffect.ogl.mgfxo"))
                resource.CopyTo(code);
            Directory.CreateDirectory(Path.Combine(root, "Effects"));
            using (FileStream stream = File.Create(Path.Combine(root, "Effects", "Post.xnb")))
                new ContentCompiler().Compile(stream, new CompiledEffectContent(code.ToArray()), TargetPlatform.DesktopGL, GraphicsProfile.HiDef, false, root, root);
        }

        [Fact]
        public void FrameShowsTheModelTheQuadAndTheTextUnderThePostProcessingEffect()
        {
            // A unique folder name keeps separate runs apart. The folder is deleted once the frame
            // work inside fixture.Run returns.
            string root = "Render-" + Guid.NewGuid();
            WritePostEffect(root);
            Color plainCorner = Color.Transparent, postCorner = Color.Transparent;
            Color[] centres = new Color[3];
            fixture.Run(() =>
            {
                // A white 512 by 512 texture serves as a one-glyph font. 'A' uses the whole
                // texture as both its bounds and its cropping, with line spacing 512 and kerning
                // (0, 512, 0), so the drawn text is a solid white block.
                Texture2D white = new Texture2D(fixture.Game.GraphicsDevice, 512, 512);
                Color[] pixels = new Color[512 * 512];
                Array.Fill(pixels, Color.White);
                white.SetData(pixels);
                Rectangle glyph = new Rectangle(0, 0, 512, 512);
                ContentManager.Fonts["Block"] = new SpriteFont(white, new List<Rectangle> { glyph }, new List<Rectangle> { glyph }, new List<char> { 'A' }, 512, 0, new List<Vector3> { new Vector3(0, 512, 0) }, null);
                OwnModel("Frame model", Render3DModes.BasicEffect);
                // The 16 by 16 Upright texture takes the first 256 pixels of the buffer: rows 0 to
                // 7 are yellow and rows 8 to 15 red. That is why the point 0.25 above the quad's
                // centre reads yellow.
                Texture2D upright = new Texture2D(fixture.Game.GraphicsDevice, 16, 16);
                Array.Fill(pixels, Color.Yellow, 0, 16 * 8);
                Array.Fill(pixels, Color.Red, 16 * 8, 16 * 8);
                upright.SetData(pixels, 0, 16 * 16);
                ContentManager.Textures["Upright"] = upright;

                World world = fixture.NewWorld("Frame");
                // All three entities sit at z -4: the model at x -1.2, the quad at 0 and the text
                // at 1.2, each in its own region of the frame.
                GameFixture.Placed(world, "Model", new Vector3(-1.2f, 0, -4), typeof(Render3D)).GetComponent(ComponentType.Render).SetProperty("Model", "Frame model");
                EntityComponent quad = GameFixture.Placed(world, "Quad", new Vector3(0, 0, -4), typeof(Render2D)).GetComponent(ComponentType.Render);
                quad.SetProperty("Texture", "Upright");
                quad.OnLoad();
                Entity label = GameFixture.Placed(world, "Label", new Vector3(1.2f, 0, -4), typeof(EmptyComponent));
                // RenderText is created on its own and added in the Render slot of an entity
                // placed with EmptyComponent.
                EntityComponent text = EntityComponent.CreateEntityComponent(typeof(RenderText), label);
                text.SetProperty("Font", "Block");
                text.SetProperty("Text", "A");
                label.AddComponent(ComponentType.Render, text);

                // The renderer is built while GlobalRootDir points at the temporary root, and the
                // shared root is restored right after. The later AddPostprocessingEffect("Post")
                // still finds the XNB written there.
                string contentRoot = ContentManager.GlobalRootDir;
                ContentManager.GlobalRootDir = root;
                WorldRenderer renderer = new WorldRenderer(fixture.Game.Services, world);
                ContentManager.GlobalRootDir = contentRoot;
                renderer.BackgroundColor = Color.Blue;
                // The world is activated and updated once before anything is drawn.
                world.IsActive = true;
                world.Update(GameFixture.Time(16));

                GraphicsDevice device = fixture.Game.GraphicsDevice;
                Color[] frame = new Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
                Camera camera = world.Cameras.ActiveCamera;
                // Projects a world position into the viewport with the active camera's view and
                // projection, then reads that pixel from frame. GetBackBufferData must fill frame
                // first.
                Func<Vector3, Color> at = position =>
                {
                    Vector3 pixel = device.Viewport.Project(position, camera.CameraProjectionMatrix, camera.CameraViewMatrix, Matrix.Identity);
                    return frame[(int)pixel.Y * device.PresentationParameters.BackBufferWidth + (int)pixel.X];
                };

                renderer.Draw(GameFixture.Time(16));
                device.GetBackBufferData(frame);
                centres[0] = at(new Vector3(-1.2f, -0.1f, -4));
                centres[1] = at(new Vector3(0, 0.25f, -4));
                centres[2] = at(new Vector3(1.2f, 0, -4));
                // Width - 2 is a pixel near the right end of the top row, which shows the blue
                // background before post-processing.
                plainCorner = frame[device.PresentationParameters.BackBufferWidth - 2];

                // Loaded from the bytecode alone, the effect's matrix and colour are zero: they are
                // set so that it draws the frame white over the top right quarter of the screen.
                renderer.AddPostprocessingEffect("Post");
                // The effect is read from the private postprocessingEffect field so its parameters
                // can be set directly.
                Effect post = (Effect)typeof(WorldRenderer).GetField("postprocessingEffect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
                post.Parameters["WorldViewProj"].SetValue(Matrix.Identity);
                post.Parameters["DiffuseColor"].SetValue(Vector4.One);
                renderer.Draw(GameFixture.Time(32));
                device.GetBackBufferData(frame);
                postCorner = frame[device.PresentationParameters.BackBufferWidth - 2];
            });
            Directory.Delete(root, true);

            // The model only has to differ from the background, while the quad and the text must
            // match exact colours.
            Assert.NotEqual(Color.Blue, centres[0]);
            Assert.Equal(Color.Yellow, centres[1]);
            Assert.Equal(Color.White, centres[2]);
            Assert.Equal(Color.Blue, plainCorner);
            Assert.Equal(Color.White, postCorner);
        }

        /// <summary>
        /// Two keyframes on one bone: identity at 0 and the given transform at 0.5 s, in a
        /// one-second clip.
        /// </summary>
        static ModelAnimationClip Clip(int bone, Matrix transform)
        {
            ModelAnimationClip clip = new ModelAnimationClip();
            clip.Duration = TimeSpan.FromSeconds(1);
            clip.Keyframes.Add(new Keyframe(bone, TimeSpan.Zero, Matrix.Identity));
            clip.Keyframes.Add(new Keyframe(bone, TimeSpan.FromSeconds(0.5), transform));
            return clip;
        }

        static Entity Animated(World world, string name, string model, AnimationPlaybackType playback)
        {
            // Each entity is a Render3D at (0, 0, -4) with the named model, a playback type and an
            // Animation duration of 1.5. OnLoad runs after these settings.
            Entity entity = GameFixture.Placed(world, name, new Vector3(0, 0, -4), typeof(Render3D));
            EntityComponent renderer = entity.GetComponent(ComponentType.Render);
            renderer.SetProperty("Model", model);
            renderer.SetProperty("Animation playback", playback);
            renderer.SetProperty("Animation duration", 1.5f);
            renderer.OnLoad();
            return entity;
        }

        /// <summary>
        /// Clips of one second: the root moves up by 2 and bone 0 right by 1 at half a second.
        /// </summary>
        [Fact]
        public void ModelPlaysItsClipsOnceLoopedOrForAWhilePausesResumesScalesAndMoves()
        {
            fixture.Run(() =>
            {
                Model model = OwnModel("Animated", Render3DModes.BasicEffect);
                ModelData data = new ModelData();
                // The root clip moves up by 2 and the bone clip right by 1, both under "Take 001".
                // They are stored in the model's Tag dictionary under "ModelData".
                data.RootAnimationClips = new Dictionary<string, ModelAnimationClip> { { "Take 001", Clip(0, Matrix.CreateTranslation(0, 2, 0)) } };
                data.ModelAnimationClips = new Dictionary<string, ModelAnimationClip> { { "Take 001", Clip(0, Matrix.CreateTranslation(1, 0, 0)) } };
                ((Dictionary<string, object>)model.Tag)["ModelData"] = data;

                World world = fixture.NewWorld("Animation");
                Entity once = Animated(world, "Once", "Animated", AnimationPlaybackType.Play);
                Entity loop = Animated(world, "Loop", "Animated", AnimationPlaybackType.Loop);
                Entity timed = Animated(world, "Timed", "Animated", AnimationPlaybackType.Specyfic);
                // All three entities draw the same model, so the World translation of its first
                // effect must be read right after drawing the entity in question.
                Func<Entity, Vector3> at = entity =>
                {
                    entity.OnDraw(GameFixture.Time(0));
                    return ((BasicEffect)model.Meshes[0].Effects[0]).World.Translation;
                };
                // moved is rest plus the root's (0, 2, 0) and bone 0's (1, 0, 0).
                Vector3 rest = new Vector3(0, 0, -4), moved = new Vector3(1, 2, -4);
                Action step = () =>
                {
                    foreach (Entity entity in world.Entities.Values)
                        entity.OnUpdate(GameFixture.Time(0, 600));
                };

                // Each step updates every entity with Time(0, 600). After step 1 all three are
                // moved. After step 2 Once stays moved while Loop and Timed are back at rest. Step
                // 3 moves all three again.
                step();
                Assert.Equal(new[] { moved, moved, moved }, new[] { at(once), at(loop), at(timed) });
                step();
                Assert.Equal(new[] { moved, rest, rest }, new[] { at(once), at(loop), at(timed) });
                step();
                Assert.Equal(new[] { moved, moved, moved }, new[] { at(once), at(loop), at(timed) });
                // Paused, Loop keeps its pose through the next step. Play restarts Once, so before
                // any step it is at rest.
                loop.DoAction(new EntityAction(ComponentAction.Pause));
                once.DoAction(new EntityAction(ComponentAction.Play));
                Assert.Equal(rest, at(once));
                step();
                Assert.Equal(new[] { moved, moved, moved }, new[] { at(once), at(loop), at(timed) });
                loop.DoAction(new EntityAction(ComponentAction.Resume));
                step();
                Assert.Equal(new[] { rest, moved }, new[] { at(loop), at(timed) });

                // ScaleBySet of 2 doubles the animated offset too. Rest (0, 0, -4) plus MoveBy (0,
                // 0, -1) is (0, 0, -5); the (1, 2, 0) offset scaled to (2, 4, 0) gives (2, 4, -5).
                loop.DoAction(new EntityAction(ComponentAction.ScaleBySet, new Vector3(2)));
                loop.DoAction(new EntityAction(ComponentAction.MoveBy, new Vector3(0, 0, -1)));
                // Two steps bring Loop from its rest pose after Resume back to a moved one.
                step();
                step();
                Assert.Equal(new Vector3(2, 4, -5), at(loop));
            });
        }

        /// <summary>
        /// MonoGame cannot read a SkinnedEffect's bones back, so the skinned model is drawn and
        /// its player's rule is checked on a player of its own.
        /// </summary>
        [Fact]
        public void SkinnedModelPosesEachBoneOnItsParent()
        {
            // The clip keeps only the 0.5 s keyframe, which moves bone 0 to (1, 0, 0). Both bones
            // have bind poses up by 1; their inverse binds go down by 1 and 2, and bone 1 is
            // parented to bone 0.
            ModelData data = new ModelData();
            data.ModelAnimationClips = new Dictionary<string, ModelAnimationClip> { { "Take 001", Clip(0, Matrix.CreateTranslation(1, 0, 0)) } };
            data.ModelAnimationClips["Take 001"].Keyframes.RemoveAt(0);
            data.BindPose = new List<Matrix> { Matrix.CreateTranslation(0, 1, 0), Matrix.CreateTranslation(0, 1, 0) };
            data.InverseBindPose = new List<Matrix> { Matrix.CreateTranslation(0, -1, 0), Matrix.CreateTranslation(0, -2, 0) };
            data.SkeletonHierarchy = new List<int> { -1, 0 };
            // The skinned model is drawn once after one update, which only has to complete without
            // error.
            fixture.Run(() =>
            {
                Model model = OwnModel("Skinned", Render3DModes.SkinnedEffect);
                ((Dictionary<string, object>)model.Tag)["ModelData"] = data;
                Entity skinned = Animated(fixture.NewWorld("Skinning"), "Skinned", "Skinned", AnimationPlaybackType.Loop);
                skinned.OnUpdate(GameFixture.Time(0, 600));
                skinned.OnDraw(GameFixture.Time(0));
            });

            // Built from the same data. At 0.4 s no keyframe has been reached, so each bone's bind
            // pose and inverse bind cancel. Bone 0 gives (0, 1, 0) + (0, -1, 0) = 0; bone 1's pose
            // is (0, 2, 0) on its parent, and with (0, -2, 0) that is also 0.
            SkinnedAnimationPlayer player = new SkinnedAnimationPlayer(data.BindPose, data.InverseBindPose, data.SkeletonHierarchy);
            player.StartClip(data.ModelAnimationClips["Take 001"], 1, TimeSpan.MaxValue);
            player.Update(TimeSpan.FromSeconds(0.4));
            Assert.Equal(new[] { Vector3.Zero, Vector3.Zero }, Array.ConvertAll(player.GetSkinTransforms(), bone => bone.Translation));

            // The root bone moves from its bind pose (0, 1, 0) to (1, 0, 0), and its child follows.
            player.Update(TimeSpan.FromSeconds(0.2));
            // At 0.6 s bone 0's pose is (1, 0, 0), and with (0, -1, 0) its skin transform is (1,
            // -1, 0). Bone 1's pose is (0, 1, 0) + (1, 0, 0) = (1, 1, 0), and with (0, -2, 0) it
            // is also (1, -1, 0).
            Assert.Equal(new[] { new Vector3(1, -1, 0), new Vector3(1, -1, 0) }, Array.ConvertAll(player.GetSkinTransforms(), bone => bone.Translation));
        }
    }
}
