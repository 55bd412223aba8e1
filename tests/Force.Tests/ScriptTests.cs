/*
 * Checks how a script moves through the global registry, using a probe that records every call it
 * receives. Registering it inactive keeps it out of the active set. A ScriptController's
 * REACTIVATE action brings it in and hands it the entity's world. Updates then run it only while
 * that world is selected, and it hears entity actions, events and registry broadcasts. Once
 * Execute returns true the script is parked until something reactivates it.
 */
using Force.WorldManager;
using ForceData;
using Microsoft.Xna.Framework;
using Xunit;

namespace Force.Tests
{
    /// <summary>
    /// The "Game" collection makes xUnit run these tests one after another with the other game
    /// tests, since they all share the static registries.
    /// </summary>
    [Collection("Game")]
    public class ScriptTests
    {
        /// <summary>
        /// Each override only records its argument or counts the call, so the assertions can see
        /// which hooks the registry and controller invoked.
        /// </summary>
        class Probe : BaseScript
        {
            public World World;
            public int Executions;
            /// <summary>
            /// Returned from Execute; the Update that gets true is the last one to run the script
            /// before it is parked.
            /// </summary>
            public bool Finish;
            public EntityAction LastAction;
            public ComponentEvent LastEvent;

            public override void Initialize(World world) { World = world; }
            public override bool Execute(GameTime gameTime) { Executions++; return Finish; }
            public override void DoAction(EntityAction action) { LastAction = action; }
            public override void OnEvent(ComponentEvent e, ComponentEventData eventData) { LastEvent = e; }
            public override World GetWorld() { return World; }
        }

        readonly GameFixture fixture;

        public ScriptTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ScriptRunsInItsSelectedWorldParksWhenDoneAndComesBackOnReactivate()
        {
            World world = fixture.NewWorld("Scripted");
            World other = fixture.NewWorld("Unscripted");
            Probe probe = new Probe();
            // Passing false registers the script without activating it, so it is absent from
            // Scripts until reactivated.
            GlobalRegistry.RegisterScript(probe, false);
            Assert.DoesNotContain("Probe", GlobalRegistry.Scripts.Keys);

            // A ScriptController reactivates a waiting script and initializes the one it names.
            Entity entity = GameFixture.AddEntity(world, "Holder");
            EntityComponent controller = EntityComponent.CreateEntityComponent(GameFixture.Component("ScriptController"), entity);
            controller.SetProperty("Script", "Probe");
            entity.AddComponent(ComponentType.SCRIPT, controller);
            Assert.Null(probe.World);
            // The REACTIVATE action names the script in DataString; only after ReloadEntities has
            // Initialize given the probe this world.
            entity.DoAction(new EntityAction(ComponentAction.REACTIVATE) { DataString = "Probe" });
            world.ReloadEntities();
            Assert.Same(world, probe.World);
            // A second active Probe does not replace the first: the "Probe" key still maps to the
            // original instance.
            GlobalRegistry.RegisterScript(new Probe(), true);
            Assert.Same(probe, GlobalRegistry.Scripts["Probe"]);

            // With another world selected, Update leaves Executions at 0; selecting the script's
            // world runs it once.
            WorldRegister.SelectWorld("Unscripted");
            GlobalRegistry.Update(GameFixture.Time(0));
            Assert.Equal(0, probe.Executions);
            WorldRegister.SelectWorld("Scripted");
            GlobalRegistry.Update(GameFixture.Time(0));
            Assert.Equal(1, probe.Executions);

            // The entity passes its own actions and events to the controller's script, and
            // registry broadcasts reach the script too.
            entity.DoAction(new EntityAction(ComponentAction.PlayerDie));
            entity.OnEvent(ComponentEvent.Collision);
            Assert.Equal(ComponentAction.PlayerDie, probe.LastAction.Action);
            Assert.Equal(ComponentEvent.Collision, probe.LastEvent);
            GlobalRegistry.InformAllScripts(new EntityAction(ComponentAction.DoNothing));
            GlobalRegistry.InformAllScripts(ComponentEvent.VideoFinished, null);
            Assert.Equal(ComponentAction.DoNothing, probe.LastAction.Action);
            Assert.Equal(ComponentEvent.VideoFinished, probe.LastEvent);

            probe.Finish = true;
            // The first Update runs the probe a last time (Executions 2) and parks it, so the
            // second one finds nothing to run.
            GlobalRegistry.Update(GameFixture.Time(0));
            GlobalRegistry.Update(GameFixture.Time(0));
            Assert.Equal(2, probe.Executions);
            Assert.DoesNotContain("Probe", GlobalRegistry.Scripts.Keys);
            // A named InformScript no longer reaches a parked script, so LastEvent keeps
            // VideoFinished.
            GlobalRegistry.InformScript("Probe", ComponentEvent.Collision, null);
            Assert.Equal(ComponentEvent.VideoFinished, probe.LastEvent);

            // A second REACTIVATE before the script runs leaves it active.
            entity.DoAction(new EntityAction(ComponentAction.REACTIVATE) { DataString = "Probe" });
            // Two requests still give one active entry, so one Update raises Executions only from
            // 2 to 3.
            entity.DoAction(new EntityAction(ComponentAction.REACTIVATE) { DataString = "Probe" });
            GlobalRegistry.Update(GameFixture.Time(0));
            Assert.Equal(3, probe.Executions);

            // A new instance of a parked script's type is parked in its place, when it finishes
            // or when it is queued.
            Probe next = new Probe { World = world, Finish = true };
            GlobalRegistry.RegisterScript(next, true);
            GlobalRegistry.Update(GameFixture.Time(0));
            entity.DoAction(new EntityAction(ComponentAction.REACTIVATE) { DataString = "Probe" });
            // Reactivation returned next, not probe, so the new instance took the parked place.
            Assert.Same(next, GlobalRegistry.Scripts["Probe"]);
            GlobalRegistry.RegisterScript(new Probe(), false);
        }
    }
}
