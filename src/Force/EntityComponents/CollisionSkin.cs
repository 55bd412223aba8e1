using System;
using System.Collections.Generic;
using ForceData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Force.EntityComponents
{
    /// <summary>
    /// Registers a collision model and, optionally, a ray-casting collision object with the world
    /// system, then forwards hits to the parent entity, a script, or both.
    /// </summary>
    public class CollisionSkin : EntityComponent, ICollisionObserverInterface
    {
        private EntityComponent cPositionController;		
		private CollisionModel cCollisionModel;
        private CollisionObject cCollisionObject;
        private bool cCollisionObjectEnabled = false;
        private Model cModel;
        private string cScript;
        private CollisionSkinActions cActions;
        private Matrix cRotationMatrix;
        private Vector3 cPosition = Vector3.Zero;
        private Quaternion cRotation;

        public CollisionSkin()
		{
            type = ComponentType.CollisionSkin;
            SetProperty("Name", typeof(CollisionSkin).Name);
            SetProperty("Model", @"System\Models\Cube_1cm");
            SetProperty("Script", string.Empty);
            SetProperty("Actions", CollisionSkinActions.None);
            SetProperty("Collision object", false);
            SetProperty("Collision margin", 1.0f);
            // The PhysicsMover supplies position and rotation, and OnLoad looks it up by its slot.
            dependancies = new ComponentType[] { ComponentType.PhysicsMover };
		}

        public override void OnLoad()
        {
            cCollisionObjectEnabled = GetProperty<bool>("Collision object");
            cScript = GetProperty("Script") as string;
            cActions = GetProperty<CollisionSkinActions>("Actions");

            cPositionController = Parent.Components[(int)ComponentType.PhysicsMover];

            // Old registrations are removed before new ones are created, so repeated loads do not
            // stack duplicates. On the first load both values are null.
            ParentWorld.CollisionSystem.Remove(cCollisionModel);
            ParentWorld.CollisionSystem.Remove(cCollisionObject);

            cCollisionModel = null;
            cCollisionObject = null;
            string name = GetProperty("Model") as string;

            if (ContentManager.Models.ContainsKey(name))
            {
                cModel = ContentManager.Models[name];
                cCollisionModel = new CollisionModel(cModel, name);
                ParentWorld.CollisionSystem.Add(cCollisionModel);
            }

            if (cCollisionObjectEnabled)
            {
                // The ray starts at the cached position, which is zero before the first update,
                // and points along the mover's Orientation property.
                cCollisionObject = new CollisionObject(cPosition, cPositionController.GetProperty<Vector3>("Orientation"));
                cCollisionObject.CollisionObserver = this;
                cCollisionObject.CollisionMargin = GetProperty<float>("Collision margin");
                ParentWorld.CollisionSystem.Add(cCollisionObject);
            }
        }

        public override void OnUpdate(GameTime gameTime)
        {
            cRotation = cPositionController.GetProperty<Quaternion>("Rotation");
            cPosition = cPositionController.GetProperty<Vector3>("Position");
            cRotationMatrix = Matrix.CreateFromQuaternion(cRotation);

            if (cCollisionModel != null)
            {
                // Rotation is applied before placement, matching the transform used in OnDraw.
                cCollisionModel.WorldTransform = cRotationMatrix * Matrix.CreateWorld(cPosition, Vector3.Forward, Vector3.Up);
            }

            // Depends on cCollisionObject having been created in OnLoad; the flag and the object
            // are set together there.
            if (cCollisionObjectEnabled)
            {
                cCollisionObject.Position = cPosition;
                cCollisionObject.Direction = cPositionController.GetProperty<Vector3>("Orientation");

                cCollisionObject.Update();
            }
        }        

        public override void OnDraw(GameTime gameTime)
        {
            if (ParentWorld.ShowCollisionModels)
            {
                if (cModel == null)
                    return;

                Matrix[] transforms = new Matrix[cModel.Bones.Count];
                cModel.CopyAbsoluteBoneTransformsTo(transforms);

                foreach (ModelMesh mesh in cModel.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.World = transforms[mesh.ParentBone.Index] *
                            Matrix.CreateFromQuaternion(cRotation) * 
                            Matrix.CreateWorld(cPosition, Vector3.Forward, Vector3.Up);
                        effect.View = ParentWorld.Cameras.ActiveCamera.CameraViewMatrix;
                        effect.Projection = ParentWorld.Cameras.ActiveCamera.CameraProjectionMatrix;
                        effect.EnableDefaultLighting();
                    }
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Called by the collision system one pass after the hit is found; cActions decides who is
        /// told.
        /// </summary>
        public void CollisionDetected(CollisionModel collisionModel, CollisionObject collisionObject)
        {
            switch (cActions)
            {
                case CollisionSkinActions.None:
                    Parent.OnEvent(ComponentEvent.Collision);
                    break;
                case CollisionSkinActions.InformScript:
                    GlobalRegistry.InformScript(cScript, ComponentEvent.Collision, new ComponentEventData(collisionModel.CollisionSkinName));
                    break;
                case CollisionSkinActions.Both:
                    {
                        Parent.OnEvent(ComponentEvent.Collision);
                        GlobalRegistry.InformScript(cScript, ComponentEvent.Collision, new ComponentEventData(collisionModel.CollisionSkinName));
                        break;
                    }
            }
        }
    }
}
