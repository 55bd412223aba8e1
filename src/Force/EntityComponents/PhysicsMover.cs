#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ForceData;
#endregion

namespace Force.EntityComponents
{
    /// <summary>
    /// A dumb physics controller for simple entity object.
    /// </summary>
    class PhysicsMover : EntityComponent
    {
        private Model collisionModel;
        private Matrix cRotationMatrix;
        private Vector3 cCollisionSize;
        private Vector3 cCollisionOffset;
        private Vector3 cMaxVelocity;
        private Vector3 cVelocity;
        private Vector3 cPosition;
        private Quaternion cRotation;
        private float cSpeed;

        public PhysicsMover()
        {
            type = ComponentType.PhysicsMover;
            SetProperty("Name", typeof(PhysicsMover).Name);
            SetProperty("Speed", 0.1f);
            SetProperty("Rotation", Quaternion.Identity);
            SetProperty("Position", Vector3.Zero);
            SetProperty("Velocity", Vector3.Zero);
            SetProperty("Max velocity", new Vector3(2, 2, 2));
            SetProperty("Allowed penetration", 0.0f);
            SetProperty("Bounciness", 0.0f);
            SetProperty("Center of mass", Vector3.Zero);
            SetProperty("Center of mass offset", Vector3.Zero);
            SetProperty("Density", 0.0f);
            SetProperty("Dynamic friction", 0.0f);
            SetProperty("Static friction", 0.0f);
            SetProperty("Is affected by gravity", true);
            SetProperty("Mass", 0.01f);
            SetProperty("Movable", true);
            SetProperty("Constraint", PhysicsConstraintType.None);
            SetProperty("Collision offset", Vector3.Zero);
            SetProperty("Collision primitive", CollisionPrimitiveType.Box);
            SetProperty("Collision sphere size", 1.0f);
            SetProperty("Collision box size", new Vector3(1, 1, 1));
            SetProperty("Model", @"System\Models\Cube_1cm");
        }

        /// <summary>
        /// Speed, max velocity and rotation are read again from the properties on every action, so
        /// property edits take effect at once.
        /// </summary>
        public override void OnAction(EntityAction action)
        {
            cRotation = GetProperty<Quaternion>("Rotation");
            cMaxVelocity = GetProperty<Vector3>("Max velocity");
            cSpeed = GetProperty<float>("Speed");

            switch (action.Action)
            {
                case ComponentAction.MoverAdd:                    
                    // The added vector is scaled by Speed. With the default Speed of 0.1, an input
                    // of (1,0,0) adds 0.1 to X.
                    cVelocity += action.DataVector3 * cSpeed;
                    break;
                case ComponentAction.MoverFront:
                    cVelocity.Z += cSpeed;
                    break;
                case ComponentAction.MoverBack:
                    cVelocity.Z -= cSpeed;
                    break;  
                case ComponentAction.MoverRight:
                    // Right decreases X and Left increases it.
                    cVelocity.X -= cSpeed;
                    break;
                case ComponentAction.MoverLeft:
                    cVelocity.X += cSpeed;
                    break;
                case ComponentAction.MoverUp:
                    cVelocity.Y += cSpeed;
                    break;
                case ComponentAction.MoverDown:
                    cVelocity.Y -= cSpeed;
                    break;
                case ComponentAction.PositionSet:
                    // The property and the cached field are both updated, so OnUpdate, which reads
                    // the property back, keeps the new value.
                    SetProperty("Position", action.DataVector3);
                    cPosition = action.DataVector3;
                    break;
                case ComponentAction.PositionAdd:
                    cPosition += action.DataVector3;
                    SetProperty("Position", cPosition);
                    break;
                case ComponentAction.RotationPitchIncrease:
                    // Speed is an angle in radians: pitch turns about the Y axis and roll about
                    // the X axis. With Speed 0.1, each action turns by about 5.73 degrees.
                    cRotation = Quaternion.Concatenate(cRotation, Quaternion.CreateFromAxisAngle(Vector3.Up, cSpeed));
                    break;
                case ComponentAction.RotationPitchDecrease:
                    cRotation = Quaternion.Concatenate(cRotation, Quaternion.CreateFromAxisAngle(Vector3.Up, -cSpeed));
                    break;
                case ComponentAction.RotationRollIncrease:
                    cRotation = Quaternion.Concatenate(cRotation, Quaternion.CreateFromAxisAngle(Vector3.Right, cSpeed));
                    break;
                case ComponentAction.RotationRollDecrease:
                    cRotation = Quaternion.Concatenate(cRotation, Quaternion.CreateFromAxisAngle(Vector3.Right, -cSpeed));
                    break;
                case ComponentAction.RotationSet:
                    cRotation = action.DataQuaternion;
                    SetProperty("Rotation", cRotation);
                    break;
                case ComponentAction.RotationAdd:
                    // Concatenate applies the current rotation first and the given quaternion
                    // second.
                    cRotation = Quaternion.Concatenate(cRotation, action.DataQuaternion);
                    SetProperty("Rotation", cRotation);
                    break;
                case ComponentAction.MaxVelocitylimit:
                    cVelocity.X = MathHelper.Clamp(cVelocity.X, -cMaxVelocity.X, cMaxVelocity.X);
                    cVelocity.Y = MathHelper.Clamp(cVelocity.Y, -cMaxVelocity.Y, cMaxVelocity.Y);
                    cVelocity.Z = MathHelper.Clamp(cVelocity.Z, -cMaxVelocity.Z, cMaxVelocity.Z);
                    break;
            }

            // Rotation is written back after every action, so the pitch and roll cases, which only
            // change the local copy, are also stored.
            SetProperty("Rotation", cRotation);
        }

        /// <summary>
        /// Chooses the debug collision mesh from the primitive type and falls back to the 1 cm cube
        /// when the asset is not loaded.
        /// </summary>
        public override void OnLoad()
        {
            string assetName;
            var collisionPrimitive = GetProperty<CollisionPrimitiveType>("Collision primitive");
            switch (collisionPrimitive)
            {
                case CollisionPrimitiveType.Box:
                    assetName = @"System\Models\Cube_1cm";
                    break;
                case CollisionPrimitiveType.Sphere:
                    assetName = @"System\Models\Sphere_0.5cm";
                    break;
                case CollisionPrimitiveType.CustomModel:
                    assetName = GetProperty("Model") as string;
                    break;
                default:
                    assetName = @"System\Models\Cube_1cm";
                    break;
            }

            // A missing asset resets both the property and the path, so the lookup below cannot
            // throw.
            if (!ContentManager.Models.ContainsKey(assetName))
            {
                SetProperty("Model", @"System\Models\Cube_1cm");
                assetName = @"System\Models\Cube_1cm";
            }
            else
            {
                // A multi-mesh model still loads here, but the stored property is reset to the
                // cube for the next load.
                if (ContentManager.Models[assetName].Meshes.Count > 1)
                {
                    SetProperty("Model", @"System\Models\Cube_1cm");
                }
            }

            collisionModel = ContentManager.Models[assetName];
            cPosition = GetProperty<Vector3>("Position");
            cRotation = GetProperty<Quaternion>("Rotation");
            cRotationMatrix = Matrix.CreateFromQuaternion(cRotation);            
            cCollisionOffset = GetProperty<Vector3>("Collision offset");
            cCollisionSize = collisionPrimitive == CollisionPrimitiveType.Sphere ? new Vector3(GetProperty<float>("Collision sphere size")) : GetProperty<Vector3>("Collision box size");
        }

        /// <summary>
        /// Re-reads the cached values from the properties each frame, so actions and outside edits
        /// both take effect.
        /// </summary>
        public override void OnUpdate(GameTime gameTime)
        {
            cCollisionOffset = GetProperty<Vector3>("Collision offset");
            cRotation = GetProperty<Quaternion>("Rotation");
            // Velocity is in units per second, as the standard mover's.
            cPosition = GetProperty<Vector3>("Position") + cVelocity * (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0);
            SetProperty("Position", cPosition);

            switch (GetProperty<PhysicsConstraintType>("Constraint"))
            {
                case PhysicsConstraintType.LimitX:
                    // A constraint on an axis pins that coordinate to zero in the local copy only;
                    // the property itself is not rewritten here.
                    cPosition = new Vector3(0, cPosition.Y, cPosition.Z);
                    break;
                case PhysicsConstraintType.LimitY:
                    cPosition = new Vector3(cPosition.X, 0, cPosition.Z);
                    break;
                case PhysicsConstraintType.LimitZ:
                    cPosition = new Vector3(cPosition.X, cPosition.Y, 0);                    
                    break;
            }

            SetProperty("Velocity", cVelocity);
            cRotationMatrix = Matrix.CreateFromQuaternion(cRotation);  
        }

        public override void OnDraw(GameTime gameTime)
        {
            if (ParentWorld.ShowCollisionModels)
            {
                    Matrix[] transforms = new Matrix[collisionModel.Bones.Count];
                    collisionModel.CopyAbsoluteBoneTransformsTo(transforms);

                    foreach (ModelMesh mesh in collisionModel.Meshes)
                    {                        
                        foreach (Effect effect in mesh.Effects)
                        {
                            // World order is bone, rotation, scale, offset and then placement at
                            // the position, so the offset is applied after scaling and is not
                            // scaled.
                            Matrix world =
                                transforms[mesh.ParentBone.Index] *
                                cRotationMatrix * 
                                Matrix.CreateScale(cCollisionSize) *
                                Matrix.CreateTranslation(cCollisionOffset) * 
                                Matrix.CreateWorld(cPosition, Vector3.Forward, Vector3.Up);
                            effect.Parameters["World"].SetValue(world);

                            // Custom effects take a combined WorldViewProj, made from the world
                            // above: an effect's World may not read back as a 4x4 matrix. Any
                            // effect without it is assumed to expose UseSkinning, FarClip, View and
                            // Projection instead.
                            if (effect.Parameters["WorldViewProj"] != null)
                            {
                                effect.Parameters["WorldViewProj"].SetValue(world * ParentWorld.Cameras.ActiveCamera.CameraViewMatrix * ParentWorld.Cameras.ActiveCamera.CameraProjectionMatrix);
                            }
                            else
                            {
                                effect.Parameters["UseSkinning"].SetValue(false);
                                effect.Parameters["FarClip"].SetValue(600000.0f);
                                effect.Parameters["View"].SetValue(ParentWorld.Cameras.ActiveCamera.CameraViewMatrix);
                                effect.Parameters["Projection"].SetValue(ParentWorld.Cameras.ActiveCamera.CameraProjectionMatrix);
                            }
                    }
                    mesh.Draw();
                }
            }
        }
    }
}
