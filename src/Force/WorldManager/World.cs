using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Intermediate;
using Force.EntityComponents;
using Force;
using ForceData;
using ForceData.Cameras;

namespace Force.WorldManager
{
    /// <summary>
    /// Worlds components
    /// </summary>

    public class World
    {        
        // be shure that collision entity | component is running
        [ContentSerializerIgnore]
        public bool ShowCollisionModels;
        /// <summary>
        /// Not serialized, so a loaded world starts inactive until IsActive is set.
        /// </summary>
        [ContentSerializerIgnore]
        bool isActive;
        [ContentSerializerIgnore]
        public bool IsActive
        {
            get 
            {
                return isActive;
            }
            set
            {
                // The event is sent on every set, even if the value did not change.
                isActive = value;
                if (isActive)
                {
                    DispatchEvent(ComponentEvent.OnActive);
                }
                else
                {
                    DispatchEvent(ComponentEvent.OnDeactive);
                }
            }
        }

        /// <summary>
        /// If user press ESC
        /// </summary>
        [ContentSerializerIgnore]
        public bool RequestExit;
        /// <summary>
        /// Colission System
        /// </summary>
        [ContentSerializerIgnore]
        public CollisionDetectionSystem CollisionSystem;
        /// <summary>
        /// Entity dictionary
        /// </summary>        
        public Dictionary<string, Entity> Entities = new Dictionary<string,Entity>();
        /// <summary>
        /// Stores cameras and camera management methods
        /// </summary>
        public CameraManager Cameras = new CameraManager();
        public WorldSettings Settings = new WorldSettings();
        public World()
        {            
        }
        public static World CreateNewWorld()
        {
            World defWorld = new World();
            CameraFP defCamera = new CameraFP();
            defWorld.Cameras.AddCamera("Free Cam(Windows)", defCamera);
            defWorld.Cameras.ActivateCamera("Free Cam(Windows)");
            defWorld.AddDefaultLights();
            return defWorld;
        }
        /// <summary>
        /// Furst call it to set IsActive true
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            // only active world must be check/modify physics and  call component updates
            if (IsActive)
            {
                // Same lock as the renderer's draw loop.
                lock (Entities)
                {
                    foreach (KeyValuePair<string, Entity> entry in Entities)
                    {
                        entry.Value.OnUpdate(gameTime);
                    }
                }
                // CollisionSystem is created by ReloadSettings; an active world that was never
                // reloaded has none.
                CollisionSystem.Update(gameTime);
            }            
            // The camera is refreshed even when the world is inactive, so the view stays valid
            // while paused.
            Cameras.ActiveCamera.RefreshCamera();
        }      
        public void ReloadEntities()
        {
            // Settings are loaded before entities, so the collision system and render modes exist
            // before OnLoad.
            ReloadSettings();
            Cameras.Initialize();
            lock (Entities)
            {
                foreach (KeyValuePair<string, Entity> entry in Entities)
                {
                    // ParentWorld must be set before OnLoad, because components such as
                    // CameraTarget use it there.
                    entry.Value.ParentWorld = this;
                    entry.Value.OnLoad();
                }
            }
        }        
        public void RenameEntity(string oldName, string newName)
        {
            if (oldName == null || newName == null)
            {
                return;
            }
            // This is not locked. A name that another entity already has is not taken, so both
            // entities stay.
            if (Entities.ContainsKey(oldName) && !Entities.ContainsKey(newName))
            {
                Entity tempEntity = Entities[oldName];
                Entities.Remove(oldName);
                tempEntity.SetProperty("Name", newName);
                Entities.Add(newName, tempEntity);
            }
        }

        public void ReloadSettings()
        {
            CollisionSystem = new CollisionDetectionSystem(this);
            // set model render modes
            foreach (RenderModeInfo renderModeInfo in Settings.ModelsRenderMode)
            {
                 ContentManager.SetModelRenderMode(renderModeInfo.ModelName, renderModeInfo.RenderMode);
            }
        }
        /// <summary>
        /// Writes the XNA intermediate XML that the content pipeline's XmlImporter reads, so a
        /// saved world can be built into Content/Worlds.
        /// </summary>
        public static void SaveWorldToXML(string fileName, World worldToSave)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                IntermediateSerializer.Serialize(writer, worldToSave, fileName);
            }
        }
        /// <summary>
        /// Parent links come back as copies; ReloadEntities sets them again.
        /// </summary>
        public static World LoadWorldFromXML(string fileName)
        {
            World world = null;
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                world = IntermediateSerializer.Deserialize<World>(reader, fileName);
            }
            return world;           
        }
        public static World LoadWorld(Game game, string worldName)
        {

            // The game's content pipeline must deserialize World; the device is registered before
            // entities load.
            World world = game.Content.Load<World>("Worlds//"+worldName);
            GraphicsDeviceRegister.Register(world, game.GraphicsDevice);
            world.ReloadEntities();
            return world;
        }
        public void AddDefaultLights()
        {
            // Full white ambient light plus one white directional light facing forward.
            Settings.AmbientLight = Color.White.ToVector4();
            CustumLight customLight1 = new CustumLight();
            customLight1.LightType = CustumLightType.Directional;
            customLight1.Direction = Vector3.Forward;
            customLight1.DiffuseColor = Color.White;
            customLight1.SpecularColor = Color.White;
            Settings.Lights.Add(customLight1);
        }
        /// <summary>
        /// Dispatch event to all entities
        /// </summary>
        /// <param name="e"></param>
        public void DispatchEvent(ComponentEvent e)
        {
            // Not locked, unlike Update; the IsActive setter calls this.
            foreach (KeyValuePair<string, Entity> entry in Entities)
            {                
                entry.Value.OnEvent(e);
            }
        }
    }
}
