/*
 * Loads the game's content into static dictionaries keyed by asset name, in two stages.
 * LoadStaticContent clears the dictionaries, then loads the error model and texture plus the
 * system models and effects on the calling thread. It then starts a background thread that loads
 * every file of the Textures, Models, Effects, Videos, Fonts and AvatarAnimations folders and, if
 * not stopped, calls the finish callback. ContentLoadStatistics counts files per folder as they
 * load, so progress can be shown. ModelsRunTimeRenderMode records a mode for each model, and
 * SetModelRenderMode switches a model to one of the shared effects by cloning it onto each mesh
 * part. Before each file, the background thread checks that it is still the current loader, and
 * ends itself if not.
 */
namespace Force
{
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Media;
    using System;
    using System.Threading;
    using System.IO;

    using ForceData;

    /// <summary>
    /// Content is loaded through self, which is whichever manager was last passed to the
    /// constructor or to LoadStaticContent.
    /// </summary>
    public class ContentManager : Microsoft.Xna.Framework.Content.ContentManager
    {
        /// <summary>
        /// Store all static data samples here
        /// </summary>
        public static Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();
        public static Dictionary<string, Model> Models = new Dictionary<string, Model>();
        public static Dictionary<string, Effect> Effects = new Dictionary<string, Effect>();
        public static Dictionary<string, Video> Videos = new Dictionary<string, Video>();
        public static Dictionary<string, SpriteFont> Fonts = new Dictionary<string, SpriteFont>();
        public static Dictionary<string, CustomAvatarAnimationData> AvatarAnimations = new Dictionary<string, CustomAvatarAnimationData>();
        public static string GlobalRootDir = "Content";
        public static Dictionary<string, Render3DModes> ModelsRunTimeRenderMode = new Dictionary<string, Render3DModes>();

        /// <summary>
        /// A fresh object is created at each load, so a caller that kept the previous object sees
        /// no further progress.
        /// </summary>
        private static ContentLoadStatistics statistics = new ContentLoadStatistics();

        public static ContentLoadStatistics Statistics
        {
            // The lock is released as soon as the reference is returned, so it does not guard the
            // counts inside the object.
            get { lock (statistics) { return statistics; } }
        }

        private static Microsoft.Xna.Framework.Content.ContentManager self;
        private static ContentLoadFinished LoadFinishd = null;
        /// <summary>
        /// This field is volatile so the loader thread sees at once when StopAsyncLoad or a new
        /// load replaces it. LoadContent compares it with the current thread before each file.
        /// </summary>
        internal static volatile Thread asyncContentLoadThread = null;

        public ContentManager(GameServiceContainer service, string rootDir) : base(service, rootDir)
        {
            // The most recently constructed instance becomes the manager used for loading, until
            // LoadStaticContent replaces it.
            self = this;
        }

        public static void StopAsyncLoad()
        {
            if (asyncContentLoadThread != null)
            {
                // The loader stops at its next file, so a dictionary may be left partly filled and
                // LoadFinishd is never called. It is not joined: MonoGame makes the loader's
                // graphics resources on this thread.
                asyncContentLoadThread = null;
            }
        }

        public static void SetModelRenderMode(string modelName, Render3DModes mode)
        {
            // Unknown model names are ignored, and no mode is recorded for them.
            if (!Models.ContainsKey(modelName))
                return;

            switch (mode)
            {
                case Render3DModes.BasicEffect:
                    // Each effect key must already exist, or the indexer throws
                    // KeyNotFoundException. Only BasicEffect, AlphaTestEffect and SkinnedEffect
                    // are built in code; NormalMapping exists only if the Effects folder holds a
                    // file of that name, which the background pass loads. Greyscale uses
                    // AlphaTestEffect.
                    RemapModel(Models[modelName], Effects["BasicEffect"]);
                    break;

                case Render3DModes.Greyscale:
                    RemapModel(Models[modelName], Effects["AlphaTestEffect"]);
                    break;

                case Render3DModes.NormalMapping:
                    RemapModel(Models[modelName], Effects["NormalMapping"]);
                    break;

                case Render3DModes.SkinnedEffect:
                    RemapModel(Models[modelName], Effects["SkinnedEffect"]);
                    break;
            }

            // Modes not handled by the switch still record the mode but leave the model's effects
            // unchanged. The background load may be filling the same dictionary.
            lock (ModelsRunTimeRenderMode)
                ModelsRunTimeRenderMode[modelName] = mode;
        }

        #region RemapModel
        /// <summary>
        /// Gives every mesh part its own clone so parameters set on one part do not change the
        /// others, and keeps the part's existing textures. The replaced effect is disposed.
        /// </summary>
        private static void RemapModel(Model model, Effect effect)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    Effect e = effect.Clone();
                    CopyTextures(part.Effect, e);
                    part.Effect.Dispose();
                    part.Effect = e;
                }
            }
        }

        private static void CopyTextures(Effect source, Effect destination)
        {
            if (destination.Parameters["Texture"] != null && source.Parameters["Texture"] != null)
            {
                destination.Parameters["Texture"].SetValue(source.Parameters["Texture"].GetValueTexture2D());
            }

            if (destination.Parameters["NormalMap"] != null && source.Parameters["NormalMap"] != null)
            {
                destination.Parameters["NormalMap"].SetValue(source.Parameters["NormalMap"].GetValueTexture2D());
            }
        }
        #endregion

        #region LoadStaticContent
        public static void LoadStaticContent(GameServiceContainer service, string rootDir, ContentLoadFinished loadFinished)
        {
            LoadFinishd = loadFinished;
            // This overload builds its own XNA manager for the given root directory, while the
            // other overload reuses the caller's manager and its root directory.
            self = new Microsoft.Xna.Framework.Content.ContentManager(service, rootDir);
            GlobalRootDir = rootDir;

            ContinueContentLoad();
        }

        public static void LoadStaticContent(Microsoft.Xna.Framework.Content.ContentManager contentManager, ContentLoadFinished loadFinished)
        {
            LoadFinishd = loadFinished;
            self = contentManager;
            GlobalRootDir = contentManager.RootDirectory;

            ContinueContentLoad();
        }

        private static void ContinueContentLoad()
        {
            // A new statistics object is needed because LoadContent uses Add for each folder name,
            // which would throw for a folder already counted by a previous load.
            statistics = new ContentLoadStatistics();

            // Videos, Fonts and AvatarAnimations are not cleared here. The background pass
            // replaces Fonts and AvatarAnimations as whole dictionaries, while Videos keeps its
            // earlier entries and only gains new names.
            Effects.Clear();
            Models.Clear();
            Textures.Clear();
            ModelsRunTimeRenderMode.Clear();

            // LoadSystemContent
            Models.Add("Error", self.Load<Model>("Models\\Error"));
            // The error assets and the system content load on the calling thread, so a missing one
            // throws from LoadStaticContent itself.
            Textures.Add("Error", self.Load<Texture2D>("Textures\\Error"));

            LoadSystemContent(self);

            lock (ModelsRunTimeRenderMode)
            {
                ModelsRunTimeRenderMode.Clear();
                foreach (KeyValuePair<string, Model> model in Models)
                {
                    // Until the background pass finishes, the system models are marked None; the
                    // background pass then sets every model that has no other mode to BasicEffect.
                    ModelsRunTimeRenderMode.Add(model.Key, Render3DModes.None);
                }
            }

            // The field is assigned before Start, which lets the new thread pass the check in
            // LoadContent. Any previous loader fails that check at its next file and ends with
            // OperationCanceledException.
            asyncContentLoadThread = new Thread(() =>
            {
                try
                {
                    AsyncLoadEntryPoint();
                }
                catch (OperationCanceledException)
                {
                    // StopAsyncLoad or a newer load ended this one.
                }
            });
            asyncContentLoadThread.Start();

            // Waits only until the thread has started, not until it finishes, so callers return
            // while most content is still loading. A loader that has already finished, as one of
            // cached content does, has started too.
            while (asyncContentLoadThread.ThreadState == ThreadState.Unstarted)
                Thread.Sleep(1);

            // Other content can now be loaded in the background
        }
        #endregion

        #region LoadSystemContent
        private static void LoadSystemContent(Microsoft.Xna.Framework.Content.ContentManager contentManager)
        {
            // Models.Add throws for a key that is already present, so this step relies on
            // ContinueContentLoad clearing Models first.
            Models.Add("System\\Models\\MoveX", contentManager.Load<Model>("System\\Models\\MoveX"));
            Models.Add("System\\Models\\MoveY", contentManager.Load<Model>("System\\Models\\MoveY"));
            Models.Add("System\\Models\\MoveZ", contentManager.Load<Model>("System\\Models\\MoveZ"));
            Models.Add("System\\Models\\RotateX", contentManager.Load<Model>("System\\Models\\RotateX"));
            Models.Add("System\\Models\\RotateY", contentManager.Load<Model>("System\\Models\\RotateY"));
            Models.Add("System\\Models\\RotateZ", contentManager.Load<Model>("System\\Models\\RotateZ"));
            Models.Add("System\\Models\\ScaleX", contentManager.Load<Model>("System\\Models\\ScaleX"));
            Models.Add("System\\Models\\ScaleY", contentManager.Load<Model>("System\\Models\\ScaleY"));
            Models.Add("System\\Models\\ScaleZ", contentManager.Load<Model>("System\\Models\\ScaleZ"));
            Models.Add("System\\Models\\base2d", contentManager.Load<Model>("System\\Models\\base2d"));
            Models.Add("System\\Models\\Cube_1cm", contentManager.Load<Model>("System\\Models\\Cube_1cm"));
            Models.Add("System\\Models\\Sphere_0.5cm", contentManager.Load<Model>("System\\Models\\Sphere_0.5cm"));

            // These effects are built in code on the device taken from the manager's graphics
            // service, not loaded from files, so they exist before the background pass starts.
            IGraphicsDeviceService service = (IGraphicsDeviceService)contentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            Effects.Add("BasicEffect", new BasicEffect(service.GraphicsDevice));
            Effects.Add("AlphaTestEffect", new AlphaTestEffect(service.GraphicsDevice));
            Effects.Add("SkinnedEffect", new SkinnedEffect(service.GraphicsDevice));
        }
        #endregion

        #region Load
        public static void AsyncLoadEntryPoint()
        {
            // Textures is replaced by a new dictionary holding only the files of the Textures
            // folder. The "Error" texture added earlier survives only through its own file there.
            lock (Textures) { Textures = self.LoadContent<Texture2D>("Textures"); }

            // Models are merged by name instead of replaced, so the error and system models keep
            // their entries and any folder file with the same name is skipped. The folder loads
            // outside the lock, and each entry is added under it.
            Dictionary<string, Model> models = self.LoadContent<Model>("Models");
            foreach (KeyValuePair<string, Model> m in models)
            {
                lock (Models)
                {
                    if (!Models.ContainsKey(m.Key))
                        Models.Add(m.Key, m.Value);
                }
            }

            lock (Effects)
            {
                // Effects are added with Add, so an effect file must not be named BasicEffect,
                // AlphaTestEffect or SkinnedEffect, or Add throws ArgumentException. The lock is
                // held for the whole folder load.
                Dictionary<string, Effect> effects = self.LoadContent<Effect>("Effects");
                foreach (KeyValuePair<string, Effect> e in effects)
                {
                    Effects.Add(e.Key, e.Value);
                }
            }

            Dictionary<string, Video> videos = self.LoadContent<Video>("Videos");
            foreach (KeyValuePair<string, Video> v in videos)
            {
                lock (Videos)
                {
                    if (!Videos.ContainsKey(v.Key))
                        Videos.Add(v.Key, v.Value);
                }
            }

            // RenderText.OnLoad looks fonts up here, so a text component loaded before this line
            // finds no font and stays hidden.
            lock (Fonts) { Fonts = self.LoadContent<SpriteFont>("Fonts"); }
            lock (AvatarAnimations) { AvatarAnimations = self.LoadContent<CustomAvatarAnimationData>("AvatarAnimations"); }

            // Runs after all models are merged, so every key, including the system models, starts
            // in BasicEffect mode, unless SetModelRenderMode chose a mode during the load.
            lock (ModelsRunTimeRenderMode)
            {
                foreach (KeyValuePair<string, Model> model in Models)
                {
                    if (!ModelsRunTimeRenderMode.ContainsKey(model.Key) || ModelsRunTimeRenderMode[model.Key] == Render3DModes.None)
                        ModelsRunTimeRenderMode[model.Key] = Render3DModes.BasicEffect;
                }
            }

            // The callback runs on the loader thread, not the thread that started the load, and is
            // reached only when every folder finished without cancellation.
            LoadFinishd();
        }
        #endregion

    }

    static class ContentManagerExtensions
    {
        /// <summary>
        /// Loads every file of a folder under the root directory, keyed by its file name without
        /// extension. A missing folder gives an empty dictionary and adds no statistics entry.
        /// Example: Content\Models\Tank.xnb is loaded as "Models\\Tank" and stored under "Tank".
        /// </summary>
        public static Dictionary<string, T> LoadContent<T>(this Microsoft.Xna.Framework.Content.ContentManager contentManager, string contentFolder)
        {
            Dictionary<string, T> ret = new Dictionary<string, T>();

            DirectoryInfo dir = new DirectoryInfo(Path.Combine(contentManager.RootDirectory, contentFolder));
            if (!dir.Exists)
                return ret;

            FileInfo[] Files = dir.GetFiles("*.*");
            // Every file found counts toward the total, whatever its extension.
            ContentManager.Statistics.TotalToLoad.Add(contentFolder, Files.Length);
            ContentManager.Statistics.CurrentLoad.Add(contentFolder, 0);

            string key;
            foreach (FileInfo file in Files)
            {
                // From any thread other than the current loader, including a direct call from the
                // game thread or a stopped or replaced loader, this throws at the first file.
                if (Thread.CurrentThread != ContentManager.asyncContentLoadThread)
                    throw new OperationCanceledException();
                key = Path.GetFileNameWithoutExtension(file.Name);
                // Files that differ only in extension resolve to the same asset name and key, so
                // that entry is just loaded again.
                ret[key] = contentManager.Load<T>(contentFolder + "\\" + key);
                ContentManager.Statistics.CurrentLoad[contentFolder]++;
            }
            
            return ret;
        }
    }
}
