/*
 * Runs the engine's static content load on a throwaway copy of Content. It checks the per-folder
 * statistics, the texture records, the render modes given to each model, and that StopAsyncLoad
 * ends a load early. The finally block loads the game's own content again before deleting the
 * copy, so later tests in the collection see the usual content.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ForceData;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Force.Tests
{
    [Collection("Game")]
    public class ContentTests
    {
        readonly GameFixture fixture;

        public ContentTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Starts the engine's load of a content folder; the callback tells when the background
        /// part has finished.
        /// </summary>
        void Load(string root, ManualResetEventSlim finished)
        {
            // The load is posted to the game's thread, where the device lives; finished.Set is the
            // engine's callback.
            fixture.Run(() => ContentManager.LoadStaticContent(new Microsoft.Xna.Framework.Content.ContentManager(fixture.Game.Services, root), finished.Set));
        }

        [Fact]
        public void BackgroundLoadCountsEachFolderKeepsErrorRecordsRenderModesAndStops()
        {
            // Relative, as the game's own "Content": MonoGame turns the engine's backslashes into
            // slashes only below the title's folder.
            string root = "Load-" + Guid.NewGuid();
            foreach (string file in Directory.GetFiles("Content", "*.xnb", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(root, Path.GetRelativePath("Content", file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // A second texture from the same file gives the Textures folder two entries.
            File.Copy(Path.Combine(root, "Textures", "Error.xnb"), Path.Combine(root, "Textures", "Blank.xnb"));

            try
            {
                using (ManualResetEventSlim finished = new ManualResetEventSlim())
                {
                    Load(root, finished);
                    // The loader waits for the game's thread, where a mode is chosen meanwhile.
                    fixture.Run(() => ContentManager.SetModelRenderMode(@"System\Models\MoveX", Render3DModes.Greyscale));
                    // Pump runs MonoGame's queued graphics work while waiting and gives up after
                    // ten seconds.
                    Assert.True(fixture.Pump(() => finished.IsSet));
                }
                Assert.Equal(2, ContentManager.Statistics.TotalToLoad["Textures"]);
                Assert.Equal(1, ContentManager.Statistics.CurrentLoad["Models"]);
                Assert.False(ContentManager.Statistics.TotalToLoad.ContainsKey("Fonts"));
                Assert.Equal(100, ContentManager.Statistics.GetTotalProgress());
                Assert.Contains("Error", ContentManager.Textures.Keys);
                Assert.Contains("Blank", ContentManager.Textures.Keys);
                // The Greyscale request made during the load does not last: MoveX ends with
                // AlphaTest and the other 12 models with BasicEffect.
                Assert.Equal(13, ContentManager.ModelsRunTimeRenderMode.Count);
                Assert.Equal(Render3DModes.AlphaTest, ContentManager.ModelsRunTimeRenderMode[@"System\Models\MoveX"]);
                Assert.Equal(12, ContentManager.ModelsRunTimeRenderMode.Values.Count(mode => mode == Render3DModes.BasicEffect));

                fixture.Run(() => ContentManager.SetModelRenderMode("Error", Render3DModes.SkinnedEffect));
                // Called off the game's thread, an unknown name is ignored: it gets no entry and
                // throws nothing.
                ContentManager.SetModelRenderMode("Missing", Render3DModes.SkinnedEffect);
                // Asking for SkinnedEffect records the mode Skinned and swaps the model's effects.
                Assert.Equal(Render3DModes.Skinned, ContentManager.ModelsRunTimeRenderMode["Error"]);
                Assert.IsType<SkinnedEffect>(ContentManager.Models["Error"].Meshes[0].Effects[0]);
                Assert.False(ContentManager.ModelsRunTimeRenderMode.ContainsKey("Missing"));

                // Stopped at once, the background load leaves most of many textures unread and
                // never reports that it finished.
                for (int i = 0; i < 300; i++)
                    File.Copy(Path.Combine(root, "Textures", "Error.xnb"), Path.Combine(root, "Textures", "Copy" + i + ".xnb"));
                using (ManualResetEventSlim finished = new ManualResetEventSlim())
                {
                    Load(root, finished);
                    ContentManager.StopAsyncLoad();
                    Assert.False(fixture.Pump(() => finished.IsSet, 500));
                }
                // 302 would be Error, Blank and all 300 copies.
                Assert.True(ContentManager.Statistics.CurrentLoad["Textures"] < 302);
            }
            finally
            {
                using (ManualResetEventSlim finished = new ManualResetEventSlim())
                {
                    fixture.Run(() => ContentManager.LoadStaticContent(fixture.Game.Content, finished.Set));
                    fixture.Pump(() => finished.IsSet);
                }
                Directory.Delete(root, true);
            }
        }
    }
}
