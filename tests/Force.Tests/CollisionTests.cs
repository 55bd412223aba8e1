/*
 * Checks ray collision between a probe and a target entity. The probe's CollisionSkin casts along
 * -Z at the target's placeholder triangle, its ActionController counts collision events into
 * "State 1D", and the registered Listener script records each hit's data. The timeline of updates
 * shows when hits reach the entity and the script, and which skin actions send them where.
 */
using System.Collections.Generic;
using Force.EntityComponents;
using Force.WorldManager;
using ForceData;
using Microsoft.Xna.Framework;
using Xunit;

namespace Force.Tests
{
    [Collection("Game")]
    public class CollisionTests
    {
        class Listener : BaseScript
        {
            public List<string> Hits = new List<string>();
            public override void Initialize(World world) { }
            public override bool Execute(GameTime gameTime) { return false; }
            public override void DoAction(EntityAction action) { }
            /// <summary>
            /// Each hit is kept as the event's name and its data.
            /// </summary>
            public override void OnEvent(ComponentEvent e, ComponentEventData eventData) { Hits.Add(e + " " + eventData.Data); }
            public override World GetWorld() { return null; }
        }

        readonly GameFixture fixture;

        public CollisionTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// A ray from the probe along -Z towards the target's placeholder triangle, which lies in
        /// the target's XY plane around its position.
        /// </summary>
        Entity Probe(World world, CollisionSkinActions actions, float distance)
        {
            Entity target = GameFixture.AddEntity(world, "Target");
            GameFixture.AddComponent(target, ComponentType.Mover, typeof(StandardMover)).SetProperty("Position", new Vector3(5, 0, 0));
            GameFixture.AddComponent(target, ComponentType.COLLISION, typeof(CollisionSkin));

            Entity probe = GameFixture.AddEntity(world, "Probe");
            GameFixture.AddComponent(probe, ComponentType.Mover, typeof(StandardMover));
            // The probe sits at (5,0,distance) over a target at (5,0,0), so the ray meets the
            // triangle after exactly distance units.
            Place(probe, distance);
            EntityComponent skin = EntityComponent.CreateEntityComponent(typeof(CollisionSkin), probe);
            skin.SetProperty("Model", "None");
            skin.SetProperty("Collision object", true);
            skin.SetProperty("Script", "Listener");
            skin.SetProperty("Actions", actions);
            probe.AddComponent(ComponentType.COLLISION, skin);
            EntityComponent counter = GameFixture.AddComponent(probe, ComponentType.ActionController, GameFixture.Component("ActionController"));
            // Each Collision event adds 1 to "State 1D", so it counts the hits the entity
            // received.
            counter.SetProperty("Actions", new Dictionary<ComponentEvent, EntityAction> { { ComponentEvent.Collision, new EntityAction(ComponentAction.AddState1D) { DataSingle = 1 } } });
            counter.OnLoad();
            return probe;
        }

        /// <summary>
        /// Moves the probe, then points it along -Z: the mover points it the way it moved.
        /// </summary>
        static void Place(Entity probe, float distance)
        {
            probe.DoAction(new EntityAction(ComponentAction.MoveTo, new Vector3(5, 0, distance)));
            probe.Components[(int)ComponentType.Mover].SetProperty("Orientation", Vector3.Forward);
        }

        [Fact]
        public void HitWithinTheMarginReachesTheEntityAndTheScriptOnePassLater()
        {
            Listener listener = new Listener();
            GlobalRegistry.RegisterScript(listener, true);
            World world = fixture.NewWorld("Collisions");
            world.IsActive = true;
            Entity probe = Probe(world, CollisionSkinActions.Both, 0.5f);

            world.Update(GameFixture.Time(20));
            Assert.Equal(0, probe.GetProperty<float>("State 1D"));
            world.Update(GameFixture.Time(30));
            Assert.Equal(0, probe.GetProperty<float>("State 1D"));
            world.Update(GameFixture.Time(40));
            // Nothing arrives after the passes at 20 and 30 ms; the hit shows on the pass at 40
            // ms, once in each place.
            Assert.Equal(1, probe.GetProperty<float>("State 1D"));
            Assert.Equal(new[] { @"Collision System\Models\Cube_1cm" }, listener.Hits);

            // Each pass delivers the hits of the pass before.
            probe.Components[(int)ComponentType.COLLISION].SetProperty("Actions", CollisionSkinActions.InformScript);
            // With InformScript alone, the script gets the next hit but the entity's count stays
            // at 1.
            probe.Components[(int)ComponentType.COLLISION].OnLoad();
            world.Update(GameFixture.Time(60));
            Assert.Equal(1, probe.GetProperty<float>("State 1D"));
            Assert.Equal(2, listener.Hits.Count);

            // Beyond the margin of 1 the ray still meets the triangle but is no hit.
            Place(probe, 1.5f);
            world.Update(GameFixture.Time(80));
            world.Update(GameFixture.Time(100));
            // Three, not four: after the move to 1.5, only the hit left over from the pass at 60
            // ms arrives.
            Assert.Equal(3, listener.Hits.Count);
        }
    }
}
