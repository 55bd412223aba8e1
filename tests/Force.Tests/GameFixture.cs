using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Force.EntityComponents;
using Force.WorldManager;
using ForceData;
using Microsoft.Xna.Framework;
using talneTix;
using Xunit;

namespace Force.Tests
{
    /// <summary>
    /// Starts the game once, as Program does, on a thread of its own, which then does every test's
    /// work: MonoGame's graphics device belongs to the thread that made it.
    /// </summary>
    public class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        public GameEngine Game;
        public ExitScript ExitScript = new ExitScript();

        public GameFixture()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
            Run(() =>
            {
                Game = new GameEngine();
                GlobalRegistry.RegisterScript(ExitScript, true);
                Game.Run();
            });
        }

        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                error.Throw();
        }

        /// <summary>
        /// Runs the queue of graphics work that MonoGame's background loads wait for, as the game
        /// loop does, until the condition holds or the time is up.
        /// </summary>
        public bool Pump(Func<bool> condition, int milliseconds = 10000)
        {
            MethodInfo queue = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            bool done = false;
            Run(() =>
            {
                Stopwatch watch = Stopwatch.StartNew();
                while (!(done = condition()) && watch.ElapsedMilliseconds < milliseconds)
                {
                    queue.Invoke(null, null);
                    Thread.Sleep(1);
                }
            });
            return done;
        }

        /// <summary>
        /// A new world with its camera and collision system, registered and bound to the device.
        /// </summary>
        public World NewWorld(string name)
        {
            World world = World.CreateNewWorld();
            GraphicsDeviceRegister.Register(world, Game.GraphicsDevice);
            world.ReloadEntities();
            WorldRegister.RegisterWorld(name, world);
            return world;
        }

        public static Entity AddEntity(World world, string name)
        {
            Entity entity = new Entity(name, world);
            world.Entities.Add(name, entity);
            return entity;
        }

        public static EntityComponent AddComponent(Entity entity, ComponentType slot, Type type)
        {
            EntityComponent component = EntityComponent.CreateEntityComponent(type, entity);
            entity.AddComponent(slot, component);
            return component;
        }

        /// <summary>
        /// An entity with a StandardMover at the position and the given renderer.
        /// </summary>
        public static Entity Placed(World world, string name, Vector3 position, Type renderer)
        {
            Entity entity = AddEntity(world, name);
            AddComponent(entity, ComponentType.Mover, typeof(StandardMover)).SetProperty("Position", position);
            AddComponent(entity, ComponentType.Render, renderer);
            return entity;
        }

        /// <summary>
        /// A component class of the engine by name, as EntityComponent.GetAllClasses lists them.
        /// </summary>
        public static Type Component(string name)
        {
            return EntityComponent.GetAllClasses().Single(type => type.Name == name);
        }

        public static GameTime Time(double totalMilliseconds, double elapsedMilliseconds = 16)
        {
            return new GameTime(TimeSpan.FromMilliseconds(totalMilliseconds), TimeSpan.FromMilliseconds(elapsedMilliseconds));
        }

        public void Dispose()
        {
            Run(Game.Dispose);
            work.CompleteAdding();
        }
    }

    /// <summary>
    /// Ends the game's run once the selected world has run a few frames, then parks itself.
    /// </summary>
    public class ExitScript : BaseScript
    {
        public int Frames;
        public World ExitedWorld;

        public override void Initialize(World world) { }

        public override bool Execute(GameTime gameTime)
        {
            if (++Frames < 3)
                return false;
            ExitedWorld = WorldRegister.SelectedWorld;
            ExitedWorld.RequestExit = true;
            return true;
        }

        public override void DoAction(EntityAction action) { }
        public override void OnEvent(ComponentEvent e, ComponentEventData eventData) { }
        public override World GetWorld() { return WorldRegister.SelectedWorld; }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
