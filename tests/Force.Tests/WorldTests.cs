using System;
using System.Collections.Generic;
using System.IO;
using Force.EntityComponents;
using Force.WorldManager;
using ForceData;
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
            string file = Path.Combine(Path.GetTempPath(), "force-world-" + Guid.NewGuid() + ".xml");
            World.SaveWorldToXML(file, SampleWorld());
            World world = World.LoadWorldFromXML(file);
            File.Delete(file);

            Entity player = world.Entities["Player"];
            Assert.Equal(2.0f, player.GetProperty<float>("State"));
            Assert.IsType<StandardMover>(player.Components[(int)ComponentType.Mover]);
            Assert.Equal(new Vector3(1, 2, 3), player.Components[(int)ComponentType.Mover].GetProperty<Vector3>("Position"));
            Assert.Equal("Free Cam(Windows)", world.Cameras.ActiveCameraName);

            fixture.Run(() =>
            {
                world.ReloadEntities();
                player.OnEvent(ComponentEvent.BUTTON_A);
            });
            Assert.Equal(2.0f, player.GetProperty<float>("State 1D"));
            Assert.Same(world.Cameras.Cameras["Free Cam(Windows)"], world.Cameras.ActiveCamera);
        }

        [Fact]
        public void WorldBuiltToXnbLoadsThroughTheGameContent()
        {
            string root = Path.Combine(Path.GetTempPath(), "force-content-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(root, "Worlds"));
            string xml = Path.Combine(root, "Sample.xml");
            World.SaveWorldToXML(xml, SampleWorld());

            object imported = new XmlImporter().Import(xml, null);
            using (FileStream stream = File.Create(Path.Combine(root, "Worlds", "Sample.xnb")))
            {
                new ContentCompiler().Compile(stream, imported, TargetPlatform.DesktopGL, GraphicsProfile.HiDef, false, root, root);
            }

            World world = null;
            fixture.Run(() =>
            {
                Microsoft.Xna.Framework.Content.ContentManager content = fixture.Game.Content;
                fixture.Game.Content = new Microsoft.Xna.Framework.Content.ContentManager(fixture.Game.Services, root);
                try { world = World.LoadWorld(fixture.Game, "Sample"); }
                finally { fixture.Game.Content = content; }
            });
            Directory.Delete(root, true);

            Entity player = world.Entities["Player"];
            Assert.Same(player, player.Components[(int)ComponentType.Mover].Parent);
            Assert.Same(world, player.Components[(int)ComponentType.Mover].ParentWorld);
            player.OnEvent(ComponentEvent.BUTTON_A);
            Assert.Equal(2.0f, player.GetProperty<float>("State 1D"));
        }
    }
}
