/*
 * Covers world persistence and runtime behaviour. A sample world with a moving, button-driven
 * player survives a round trip through XML and one through the content pipeline into an XNB file.
 * WorldRegister selection controls which world's entities update and fires the activation events.
 * Further checks cover entity renaming, render-mode overrides and WorldController actions. Steps
 * that reload entities or load content go through fixture.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Force.EntityComponents;
using Force.WorldManager;
using ForceData;
using ForceData.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Force.Tests
{
    [Collection("Game")]
    public class WorldTests
    {
        readonly GameFixture fixture;

        public WorldTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Builds one "Player" entity: a StandardMover at (1, 2, 3), an ActionController that maps
        /// BUTTON_A to AddState1D by 2, and a State property of 2. Both loading tests check these
        /// values afterwards.
        /// </summary>
        static World SampleWorld()
        {
            World world = World.CreateNewWorld();
            Entity player = new Entity("Player", world);
            EntityComponent mover = EntityComponent.CreateEntityComponent(typeof(StandardMover), player);
            mover.SetProperty("Position", new Vector3(1, 2, 3));
            player.AddComponent(ComponentType.Mover, mover);
            EntityComponent actions = EntityComponent.CreateEntityComponent(GameFixture.Component("ActionController"), player);
            actions.SetProperty("Actions", new Dictionary<ComponentEvent, EntityAction> { { ComponentEvent.BUTTON_A, new EntityAction(ComponentAction.AddState1D) { DataSingle = 2 } } });
            player.AddComponent(ComponentType.ActionController, actions);
            player.SetProperty("State", 2.0f);
            world.Entities.Add("Player", player);
            return world;
        }

        [Fact]
        public void WorldSavedToXmlLoadsBackWithItsEntities()
        {
            // A GUID in the temp file name keeps runs apart; the file is deleted right after
            // loading, so the asserts use only the loaded world.
            string file = Path.Combine(Path.GetTempPath(), "force-world-" + Guid.NewGuid() + ".xml");
            World.SaveWorldToXML(file, SampleWorld());
            World world = World.LoadWorldFromXML(file);
            File.Delete(file);

            Entity player = world.Entities["Player"];
            Assert.Equal(2.0f, player.GetProperty<float>("State"));
            Assert.IsType<StandardMover>(player.Components[(int)ComponentType.Mover]);
            Assert.Equal(new Vector3(1, 2, 3), player.Components[(int)ComponentType.Mover].GetProperty<Vector3>("Position"));
            // SampleWorld sets no camera, so this name comes from the world CreateNewWorld
            // produced.
            Assert.Equal("Free Cam(Windows)", world.Cameras.ActiveCameraName);

            fixture.Run(() =>
            {
                world.ReloadEntities();
                player.OnEvent(ComponentEvent.BUTTON_A);
            });
            // BUTTON_A fired AddState1D with DataSingle 2, so "State 1D" goes from unset to 2.
            Assert.Equal(2.0f, player.GetProperty<float>("State 1D"));
            Assert.Same(world.Cameras.Cameras["Free Cam(Windows)"], world.Cameras.ActiveCamera);
        }

        [Fact]
        public void WorldBuiltToXnbLoadsThroughTheGameContent()
        {
            // LoadWorld(game, "Sample") is given a file at Worlds/Sample.xnb under the content
            // root, so that folder is created first.
            string root = Path.Combine(Path.GetTempPath(), "force-content-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(root, "Worlds"));
            string xml = Path.Combine(root, "Sample.xml");
            World.SaveWorldToXML(xml, SampleWorld());

            // XmlImporter reads the saved XML back into an object, and ContentCompiler writes it
            // as an uncompressed DesktopGL HiDef XNB.
            object imported = new XmlImporter().Import(xml, null);
            using (FileStream stream = File.Create(Path.Combine(root, "Worlds", "Sample.xnb")))
            {
                new ContentCompiler().Compile(stream, imported, TargetPlatform.DesktopGL, GraphicsProfile.HiDef, false, root, root);
            }

            World world = null;
            fixture.Run(() =>
            {
                Microsoft.Xna.Framework.Content.ContentManager content = fixture.Game.Content;
                // Game.Content is swapped for a manager rooted at the temp folder and restored in
                // finally, so later tests load from the normal root even if loading throws.
                fixture.Game.Content = new Microsoft.Xna.Framework.Content.ContentManager(fixture.Game.Services, root);
                try { world = World.LoadWorld(fixture.Game, "Sample"); }
                finally { fixture.Game.Content = content; }
            });
            Directory.Delete(root, true);

            Entity player = world.Entities["Player"];
            // Components read from the XNB are wired back to their entity and world, which the
            // BUTTON_A action below relies on.
            Assert.Same(player, player.Components[(int)ComponentType.Mover].Parent);
            Assert.Same(world, player.Components[(int)ComponentType.Mover].ParentWorld);
            player.OnEvent(ComponentEvent.BUTTON_A);
            Assert.Equal(2.0f, player.GetProperty<float>("State 1D"));
        }

        [Fact]
        public void SelectedWorldAloneUpdatesAndHearsItsActivation()
        {
            World first = fixture.NewWorld("Register A");
            // Registering a second world under a taken name keeps the first one.
            WorldRegister.RegisterWorld("Register A", World.CreateNewWorld());
            Assert.Same(first, WorldRegister.Worlds["Register A"]);
            World second = fixture.NewWorld("Register B");
            Entity a = GameFixture.AddEntity(first, "Mover A");
            Entity b = GameFixture.AddEntity(second, "Mover B");
            // Both entities get the same mover and MoveForward, so any difference after updating
            // comes only from which world is selected.
            foreach (Entity entity in new[] { a, b })
            {
                GameFixture.AddComponent(entity, ComponentType.Mover, typeof(StandardMover));
                entity.DoAction(new EntityAction(ComponentAction.MoveForward));
            }
            EntityComponent actions = GameFixture.AddComponent(a, ComponentType.ActionController, GameFixture.Component("ActionController"));
            actions.SetProperty("Actions", new Dictionary<ComponentEvent, EntityAction>
            {
                { ComponentEvent.OnActive, new EntityAction(ComponentAction.AddState1D) { DataSingle = 1 } },
                { ComponentEvent.OnDeactive, new EntityAction(ComponentAction.AddState2D) { DataSingle = 1 } },
            });
            // The controller is loaded here, before the first selection, whose OnActive action the
            // test then checks.
            actions.OnLoad();

            int selections = 0;
            // The engine's handler is swapped for a counter and put back in finally, so other
            // tests keep the original.
            WorldSelectionChanged engine = WorldRegister.OnWorldSelect;
            WorldRegister.OnWorldSelect = () => selections++;
            try
            {
                WorldRegister.SelectWorld("Register A");
                // An unknown name is ignored: the selection stays on first and the handler has run
                // once.
                WorldRegister.SelectWorld("Nowhere");
                Assert.Same(first, WorldRegister.SelectedWorld);
                Assert.Equal(1, selections);
                // Selecting first fired OnActive, so AddState1D by 1 sets "State 1D" to 1.
                Assert.Equal(1, a.GetProperty<float>("State 1D"));

                first.Update(GameFixture.Time(1000, 1000));
                second.Update(GameFixture.Time(1000, 1000));
                // Both worlds got the same update, yet only the selected one moved: a is at 0.1
                // along z and b is still at the origin.
                Assert.Equal(new Vector3(0, 0, 0.1f), a.GetComponent(ComponentType.Mover).GetProperty<Vector3>("Position"));
                Assert.Equal(Vector3.Zero, b.GetComponent(ComponentType.Mover).GetProperty<Vector3>("Position"));

                WorldRegister.SelectWorld("Register B");
                Assert.False(first.IsActive);
                // Selecting another world deactivates first and fires OnDeactive, so AddState2D
                // sets "State 2D" to 1.
                Assert.Equal(1, a.GetProperty<float>("State 2D"));
            }
            finally
            {
                WorldRegister.OnWorldSelect = engine;
            }

            first.RenameEntity("Mover A", "Lift");
            Assert.Same(a, first.Entities["Lift"]);
            Assert.Equal("Lift", a.Name);
            Entity crane = GameFixture.AddEntity(first, "Crane");
            // Renaming onto a taken name is refused; "Lift" and "Crane" keep their entities.
            first.RenameEntity("Lift", "Crane");
            Assert.Same(a, first.Entities["Lift"]);
            Assert.Same(crane, first.Entities["Crane"]);

            // The settings ask for Greyscale on ScaleZ, yet after the reload the model runs in
            // AlphaTest with an AlphaTestEffect on its first mesh.
            first.Settings.ModelsRenderMode.Add(new RenderModeInfo { ModelName = @"System\Models\ScaleZ", RenderMode = Render3DModes.Greyscale });
            fixture.Run(first.ReloadEntities);
            Assert.Equal(Render3DModes.AlphaTest, ContentManager.ModelsRunTimeRenderMode[@"System\Models\ScaleZ"]);
            Assert.IsType<AlphaTestEffect>(ContentManager.Models[@"System\Models\ScaleZ"].Meshes[0].Effects[0]);
        }

        [Fact]
        public void WorldControllerLoadsAWorldSetsGlobalsAndAsksToExit()
        {
            World world = fixture.NewWorld("Level 1");
            World next = fixture.NewWorld("Level 2");
            Entity control = GameFixture.AddEntity(world, "Control");
            // The WorldController in the World slot handles the global-value, exit and
            // world-loading actions below.
            GameFixture.AddComponent(control, ComponentType.World, GameFixture.Component("WorldController"));

            control.DoAction(new EntityAction(ComponentAction.SetGlobalValue) { DataString = "Lives", DataSingle = 3 });
            Assert.Equal(3, GlobalRegistry.GetGlobalVariable("Lives"));
            // A global that was never set reads as 0.
            Assert.Equal(0, GlobalRegistry.GetGlobalVariable("Coins"));
            control.DoAction(new EntityAction(ComponentAction.ExitGame));
            Assert.True(world.RequestExit);
            // LoadWorld selects the registered world whose name is in DataString.
            control.DoAction(new EntityAction(ComponentAction.LoadWorld) { DataString = "Level 2" });
            Assert.Same(next, WorldRegister.SelectedWorld);

            // A new world looks through its own first-person camera in white light.
            Assert.IsType<CameraFP>(next.Cameras.ActiveCamera);
            Assert.Equal(Color.White.ToVector4(), next.Settings.AmbientLight);
            Assert.Single(next.Settings.Lights);
        }
    }
}
