/*
 * Checks the Entity container and the EntityComponent property bag. It covers an entity's seven
 * slots and how it hands actions, events, updates and draws to its components. It also covers how
 * OnLoad and RemoveComponent repair slots and links, what the bag returns for missing or retyped
 * names, which classes GetAllClasses reports, and how ActionController maps events to actions.
 */
using System;
using System.Collections.Generic;
using Force.EntityComponents;
using Force.WorldManager;
using ForceData;
using Microsoft.Xna.Framework;
using Xunit;

namespace Force.Tests
{
    [Collection("Game")]
    public class EntityTests
    {
        /// <summary>
        /// Records what an entity hands on to it.
        /// </summary>
        class Recorder : EntityComponent
        {
            public List<string> Calls = new List<string>();
            public override void OnAction(EntityAction action) { Calls.Add(action.Action.ToString()); }
            public override void OnEvent(ComponentEvent e) { Calls.Add(e.ToString()); }
            public override void OnUpdate(GameTime gameTime) { Calls.Add("update"); }
            public override void OnDraw(GameTime gameTime) { Calls.Add("draw"); }
        }

        readonly GameFixture fixture;

        public EntityTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void EntityHasSevenSlotsAndHandsActionsEventsUpdatesAndDrawsToEach()
        {
            World world = fixture.NewWorld("Entities");
            Entity entity = new Entity("Box", world);
            for (int slot = 0; slot < 7; slot++)
            {
                // Each slot starts as an EmptyComponent whose Type is the slot's own index.
                Assert.IsType<EmptyComponent>(entity.GetComponent((ComponentType)slot));
                Assert.Equal((ComponentType)slot, entity.Components[slot].Type);
            }
            // ComponentType.Entity lies past the seven slots.
            Assert.Throws<IndexOutOfRangeException>(() => entity.GetComponent(ComponentType.Entity));

            Recorder first = (Recorder)GameFixture.AddComponent(entity, ComponentType.Audio, typeof(Recorder));
            Recorder second = (Recorder)GameFixture.AddComponent(entity, ComponentType.CameraTarget, typeof(Recorder));
            Assert.Same(first, entity.GetComponent(ComponentType.Audio));
            // Adding a component links it to its entity and that entity's world.
            Assert.Same(entity, second.Parent);
            Assert.Same(world, second.ParentWorld);

            // The two state actions are handled by the entity itself: they change its "State 1D"
            // and "State" and never reach the recorders, whose lists start with PlayCue.
            entity.DoAction(new EntityAction(ComponentAction.AddState1D) { DataSingle = 2 });
            entity.DoAction(new EntityAction(ComponentAction.AddState) { DataSingle = 3 });
            entity.DoAction(new EntityAction(ComponentAction.PlayCue));
            entity.OnEvent(ComponentEvent.Collision);
            entity.OnUpdate(GameFixture.Time(0));
            entity.OnDraw(GameFixture.Time(0));
            Assert.Equal(2, entity.GetProperty<float>("State 1D"));
            Assert.Equal(3, entity.GetProperty<float>("State"));
            // Both recorders see the same four calls in the order they were made.
            Assert.Equal(new[] { "PlayCue", "Collision", "update", "draw" }, first.Calls);
            Assert.Equal(first.Calls, second.Calls);

            // A loaded entity's components lost their links; OnLoad sets them again.
            second.Parent = null;
            second.ParentWorld = null;
            entity.OnLoad();
            Assert.Same(entity, second.Parent);
            Assert.Same(world, second.ParentWorld);

            entity.RemoveComponent(ComponentType.Audio);
            Assert.IsType<EmptyComponent>(entity.GetComponent(ComponentType.Audio));
            // Removing leaves an EmptyComponent in the slot, still typed Audio.
            Assert.Equal(ComponentType.Audio, entity.GetComponent(ComponentType.Audio).Type);
        }

        [Fact]
        public void PropertyBagGivesDefaultsForMissingNamesAndKeepsTheLastValue()
        {
            EntityComponent component = new EntityComponent();
            Assert.Null(component.GetProperty("Speed"));
            Assert.Equal(0f, component.GetProperty<float>("Speed"));
            // A missing name gives null untyped, the type's default when typed, and an empty list
            // rather than null for List<int>.
            Assert.Empty(component.GetProperty<List<int>>("Lanes"));
            Assert.Null(component.Name);

            component.SetProperty("Name", "Mover");
            component.SetProperty("Speed", 1.0f);
            component.SetProperty("Speed", 2.0f);
            Assert.Equal(2.0f, component.GetProperty<float>("Speed"));
            // "Name" set through the bag is what Name returns, and the second "Speed" replaced the
            // first.
            Assert.Equal("Mover", component.Name);
            // A stored float is not converted to Vector3, so the cast fails.
            Assert.Throws<InvalidCastException>(() => component.GetProperty<Vector3>("Speed"));
        }

        [Fact]
        public void GetAllClassesListsTheEngineComponents()
        {
            List<Type> classes = EntityComponent.GetAllClasses();
            Assert.Contains(typeof(StandardMover), classes);
            Assert.Contains(typeof(Render3D), classes);
            Assert.All(classes, type => Assert.Equal("Force.EntityComponents", type.Namespace));
            Assert.DoesNotContain(typeof(Entity), classes);
        }

        [Fact]
        public void ActionControllerTurnsItsEventsIntoActionsOnItsEntity()
        {
            Entity entity = new Entity("Lift", fixture.NewWorld("Actions"));
            GameFixture.AddComponent(entity, ComponentType.Mover, typeof(StandardMover));
            // The class is found by name among GetAllClasses.
            EntityComponent controller = EntityComponent.CreateEntityComponent(GameFixture.Component("ActionController"), entity);
            controller.SetProperty("Actions", new Dictionary<ComponentEvent, EntityAction>
            {
                { ComponentEvent.LEFTTHUMBSTICK_UP, new EntityAction(ComponentAction.MoveBy, Vector3.Up) },
            });
            entity.AddComponent(ComponentType.ActionController, controller);

            entity.OnEvent(ComponentEvent.LEFTTHUMBSTICK_UP);
            entity.OnEvent(ComponentEvent.LEFTTHUMBSTICK_UP);
            entity.OnEvent(ComponentEvent.LEFTTHUMBSTICK_DOWN);
            // Two Up events each move by Vector3.Up, giving (0,2,0); Down has no entry in the map
            // and does nothing.
            Assert.Equal(new Vector3(0, 2, 0), entity.GetComponent(ComponentType.Mover).GetProperty<Vector3>("Position"));
        }
    }
}
