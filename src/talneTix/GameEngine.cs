using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Force;
using Force.WorldManager;

namespace talneTix
{
    /// <summary>
    /// Sets the engine going: registers the scripts, loads the content in the background, then
    /// loads the worlds and runs input, scripts, the selected world, audio and rendering each frame.
    /// </summary>
    public class GameEngine : Game
    {
        GraphicsDeviceManager graphics;
        InputHandler inputHandler;
        WorldRenderer worldRenderer;
        bool audioInitialized;
        /// <summary>
        /// Set on the loader thread when the background content load has finished.
        /// </summary>
        volatile bool contentLoaded;
        bool worldsLoaded;

        public GameEngine()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            RegisterScripts();
            InitializeAudio();
            base.Initialize();
        }

        /// <summary>
        /// Every script of the script assembly and namespace is registered to run, so that a
        /// world's ScriptController can initialize it.
        /// </summary>
        void RegisterScripts()
        {
            Assembly scriptAssembly = Assembly.Load(GlobalRegistry.ScriptAssemblyName);
            foreach (Type type in scriptAssembly.GetTypes())
            {
                if (type.Namespace == GlobalRegistry.ScriptBaseNamespace && type.IsSubclassOf(typeof(BaseScript)) && !type.IsAbstract)
                {
                    GlobalRegistry.RegisterScript((BaseScript)Activator.CreateInstance(type), true);
                }
            }
        }

        /// <summary>
        /// Audio runs only when Content/Audio holds an XACT settings file; the wave and sound banks
        /// beside it are loaded by name.
        /// </summary>
        void InitializeAudio()
        {
            string audioDirectory = Path.Combine(Content.RootDirectory, "Audio");
            if (!Directory.Exists(audioDirectory))
                return;

            string[] settings = Directory.GetFiles(audioDirectory, "*.xgs");
            if (settings.Length == 0)
                return;

            AudioManager.Initialize(Path.GetFileNameWithoutExtension(settings[0]));
            foreach (string file in Directory.GetFiles(audioDirectory, "*.xwb"))
                AudioManager.LoadWaveBank(Path.GetFileNameWithoutExtension(file));
            foreach (string file in Directory.GetFiles(audioDirectory, "*.xsb"))
                AudioManager.LoadSoundBank(Path.GetFileNameWithoutExtension(file));
            audioInitialized = true;
        }

        protected override void LoadContent()
        {
            Force.ContentManager.LoadStaticContent(Content, ContentLoadFinished);
        }

        void ContentLoadFinished()
        {
            contentLoaded = true;
        }

        /// <summary>
        /// Every world of Content/Worlds is registered under its file name and the first by name is
        /// selected; with none, a new default world is.
        /// </summary>
        void LoadWorlds()
        {
            WorldRegister.OnWorldSelect = WorldSelected;

            string worldDirectory = Path.Combine(Content.RootDirectory, "Worlds");
            string[] files = Directory.Exists(worldDirectory) ? Directory.GetFiles(worldDirectory, "*.xnb") : new string[0];
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                WorldRegister.RegisterWorld(name, World.LoadWorld(this, name));
            }

            if (files.Length > 0)
            {
                WorldRegister.SelectWorld(Path.GetFileNameWithoutExtension(files[0]));
            }
            else
            {
                World world = World.CreateNewWorld();
                GraphicsDeviceRegister.Register(world, GraphicsDevice);
                world.ReloadEntities();
                WorldRegister.RegisterWorld("Default", world);
                WorldRegister.SelectWorld("Default");
            }
        }

        /// <summary>
        /// Hands the selected world on to the input handler and the renderer.
        /// </summary>
        void WorldSelected()
        {
            World world = WorldRegister.SelectedWorld;
            if (worldRenderer == null)
            {
                inputHandler = new InputHandler(world);
                worldRenderer = new WorldRenderer(Services, world);
            }
            inputHandler.SelectedWorld = world;
            worldRenderer.SelectedWorld = world;
        }

        protected override void Update(GameTime gameTime)
        {
            if (!worldsLoaded)
            {
                if (!contentLoaded)
                {
                    Window.Title = "Loading " + Force.ContentManager.Statistics.GetTotalProgress() + "%";
                    base.Update(gameTime);
                    return;
                }
                LoadWorlds();
                worldsLoaded = true;
                Window.Title = "talneTix";
            }

            // The user's Esc asks the world to exit.
            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                WorldRegister.SelectedWorld.RequestExit = true;

            inputHandler.Update(gameTime);
            GlobalRegistry.Update(gameTime);
            WorldRegister.SelectedWorld.Update(gameTime);
            if (audioInitialized)
                AudioManager.Update();

            if (WorldRegister.SelectedWorld.RequestExit)
                Exit();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            if (worldRenderer != null)
                worldRenderer.Draw(gameTime);
            else
                GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }
    }
}
