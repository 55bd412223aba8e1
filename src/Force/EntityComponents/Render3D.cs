/*
 * Draws a 3D model for an entity, placed by the entity's Position component. The constructor seeds
 * default properties. OnLoad caches them into the `c` fields, resolves the model and render mode
 * from ContentManager, and starts animation players for the "Take 001" clips found in the model's
 * tag data. Each frame, OnUpdate refreshes the cached transforms from properties and advances the
 * players, and OnDraw picks a draw method by render mode. OnLoad must run before OnUpdate or
 * OnDraw, because it sets `positionComponent` and `model`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ForceData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Force.EntityComponents
{
    public class Render3D:EntityComponent
    {
        public Render3D():base()
        {
            type = ComponentType.Render3D;


            SetProperty("Name", typeof(Render3D).Name);

            SetProperty("On", true);

            // "Error" is also the fallback key OnLoad uses when the named model is not loaded.
            SetProperty("Model", "Error");

            // `new Vector3(1)` is (1,1,1), which leaves the model at its authored size.
            SetProperty("Scale", new Vector3(1));

            SetProperty("Model offset", Vector3.Zero);

            SetProperty("Animation playback rate", 1.0f);

            // Read only in the Specyfic playback mode, where it is taken as seconds.
            SetProperty("Animation duration", 1.0f);

            SetProperty("Animation playback", AnimationPlaybackType.Play);


            // OnLoad reads the Position component directly, so the entity must have one.
            dependancies = new ComponentType[] { ComponentType.Position };


        }

        public override void OnLoad()
        {
            // Components is indexed by the enum's integer value, so the Position component has to
            // sit in that slot.
            positionComponent = Parent.Components[(int)ComponentType.Position];

            // Clearing the players and clips first means a reload never keeps players that belong
            // to a previously loaded model.
            animationPlayerRoot = null;
            animationPlayerRigid = null;
            animationPlayerSkinned = null;
            animationClip = null;
            animationRootClip = null;

            cOn = GetProperty<bool>("On");

            cScale = GetProperty<Vector3>("Scale");

            // Unlike the generic reads, this unboxing cast needs "Position" to be stored: a
            // missing value throws instead of yielding zero.
            cPosition = (Vector3)positionComponent.GetProperty("Position");

            cModelOffset = GetProperty<Vector3>("Model offset");

            cRotation = positionComponent.GetProperty<Quaternion>("Rotation");

            cOrientation = positionComponent.GetProperty<Vector3>("Orientation");

            cAnimationPlaybackRate = GetProperty<float>("Animation playback rate");

            // Maps the playback kind to the duration handed to every player: Play passes
            // TimeSpan.Zero, Loop passes TimeSpan.MaxValue, and Specyfic converts the seconds
            // property, so 2.5 becomes 2.5 seconds. Any other value keeps the previous duration,
            // which is zero on a first load.
            switch (GetProperty<AnimationPlaybackType>("Animation playback"))
            {
                case AnimationPlaybackType.Play:
                    cAnimationDuration = TimeSpan.Zero;
                    break;
                case AnimationPlaybackType.Loop:
                    cAnimationDuration = TimeSpan.MaxValue;
                    break;
                case AnimationPlaybackType.Specyfic:
                    cAnimationDuration = TimeSpan.FromSeconds(GetProperty<float>("Animation duration"));
                    break;
                default:
                    break;
            }

            cRenderMode = Render3DModes.Error;

            string modelName = GetProperty("Model") as string;

            // An unknown name falls back to "Error", so ContentManager.Models must contain an
            // "Error" entry for the lookup below to succeed.
            if (!ContentManager.Models.ContainsKey(modelName))
            {
                modelName = "Error";
            }
            model = ContentManager.Models[modelName];

            // Uses the possibly substituted name. A model with no registered mode stays in Error,
            // which OnDraw skips.
            if (ContentManager.ModelsRunTimeRenderMode.ContainsKey(modelName))
            {
                cRenderMode = ContentManager.ModelsRunTimeRenderMode[modelName];
            }
            else
            {
                cRenderMode = Render3DModes.Error;
            }

            // Animation is set up only when the model's Tag is a string-keyed dictionary holding a
            // ModelData under "ModelData"; otherwise the model draws unanimated.
            Dictionary<string,object> tagDictionary=model.Tag as Dictionary<string,object>;

            if (tagDictionary != null)
            {
                if (tagDictionary.ContainsKey("ModelData"))
                {
                    ModelData modelData = tagDictionary["ModelData"] as ModelData;
                    if (modelData != null)
                    {
                        // Whether RootAnimationClips is non-null decides the player kind. With
                        // root clips, the model clips drive a rigid player sized to the bone
                        // count. Without them, the model clips drive a skinned player built from
                        // the bind pose.
                        if (modelData.RootAnimationClips != null)
                        {
                            // Only the clip named "Take 001" is ever used from either clip table.
                            if (modelData.RootAnimationClips != null && modelData.RootAnimationClips.ContainsKey("Take 001"))
                            {
                                animationRootClip = modelData.RootAnimationClips["Take 001"];
                                animationPlayerRoot = new RootAnimationPlayer();
                                // Completion from any player clears `isAnimationPlaying`, so the
                                // flag reflects whichever player finished last.
                                animationPlayerRoot.Completed += new EventHandler(animation_Completed);
                                animationPlayerRoot.StartClip(animationRootClip, cAnimationPlaybackRate, cAnimationDuration);
                                isAnimationPlaying = true;
                            }

                            if (modelData.ModelAnimationClips != null && modelData.ModelAnimationClips.ContainsKey("Take 001"))
                            {
                                animationClip = modelData.ModelAnimationClips["Take 001"];
                                // The rigid player gets one transform per model bone, matching the
                                // indexing by `mesh.ParentBone.Index` in the draw methods.
                                animationPlayerRigid = new RigidAnimationPlayer(model.Bones.Count);
                                animationPlayerRigid.Completed += new EventHandler(animation_Completed);
                                animationPlayerRigid.StartClip(animationClip, cAnimationPlaybackRate, cAnimationDuration);
                                isAnimationPlaying = true;
                            }
                        }
                        else
                        {
                            if (modelData.RootAnimationClips != null && modelData.RootAnimationClips.ContainsKey("Take 001"))
                            {
                                animationRootClip = modelData.RootAnimationClips["Take 001"];
                                animationPlayerRoot = new RootAnimationPlayer();
                                animationPlayerRoot.Completed += new EventHandler(animation_Completed);
                                animationPlayerRoot.StartClip(animationRootClip, cAnimationPlaybackRate, cAnimationDuration);
                                isAnimationPlaying = true;
                            }

                            if (modelData.ModelAnimationClips != null && modelData.ModelAnimationClips.ContainsKey("Take 001"))
                            {
                                animationClip = modelData.ModelAnimationClips["Take 001"];

                                // The skinned player shares `animationClip` with the rigid path;
                                // only one of the two players is created per load.
                                animationPlayerSkinned = new SkinnedAnimationPlayer(modelData.BindPose, modelData.InverseBindPose, modelData.SkeletonHierarchy);
                                animationPlayerSkinned.Completed += new EventHandler(animation_Completed);
                                animationPlayerSkinned.StartClip(animationClip, cAnimationPlaybackRate, cAnimationDuration);
                                isAnimationPlaying = true;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for when an animation clip has completed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void animation_Completed(object sender, EventArgs e)
        {
            isAnimationPlaying = false;
        }

        /// <summary>
        /// Play restarts every existing player from the start with the cached rate and duration,
        /// while Pause and Resume forward to each one. The flag is set even when the model has no
        /// players.
        /// </summary>
        public override void OnAction(EntityAction action)
        {
            switch (action.Action)
            {
                case ComponentAction.Play:
                      if (animationPlayerRoot != null)
                    {
                        animationPlayerRoot.StartClip(animationRootClip, cAnimationPlaybackRate,cAnimationDuration);
                    }

                    if (animationPlayerRigid != null)
                    {
                        animationPlayerRigid.StartClip(animationClip, cAnimationPlaybackRate,cAnimationDuration);
                    }

                    if (animationPlayerSkinned != null)
                    {
                        animationPlayerSkinned.StartClip(animationClip, cAnimationPlaybackRate,cAnimationDuration);
                    }
                    isAnimationPlaying = true;
                    break;
                case ComponentAction.Pause:
                      if (animationPlayerRoot != null)
                    {
                        animationPlayerRoot.PauseClip();
                    }

                    if (animationPlayerRigid != null)
                    {
                        animationPlayerRigid.PauseClip();
                    }

                    if (animationPlayerSkinned != null)
                    {
                        animationPlayerSkinned.PauseClip();
                    }
                    isAnimationPlaying = false;
                    break;
                case ComponentAction.Resume:
                       if (animationPlayerRoot != null)
                    {
                        animationPlayerRoot.ResumeClip();
                    }

                    if (animationPlayerRigid != null)
                    {
                        animationPlayerRigid.ResumeClip();
                    }

                    if (animationPlayerSkinned != null)
                    {
                        animationPlayerSkinned.ResumeClip();
                    }
                    isAnimationPlaying = true;

                    break;
                case ComponentAction.ScaleByVector:
                    // Adds to the current scale: (1,1,1) plus (0.5,0,0) gives (1.5,1,1). Writing
                    // it back to the property matters, because OnUpdate reloads `cScale` from the
                    // property each frame and would otherwise undo the change.
                    cScale += action.DataVector3;
                    SetProperty("Scale", cScale);
                    break;
                case ComponentAction.ScaleBySet:
                    cScale = action.DataVector3;
                    SetProperty("Scale", cScale);
                    break;
                case ComponentAction.MoveBySet:
                    // Picks up a position already written to the Position component, so the next
                    // draw before an update uses it.
                    cPosition = positionComponent.GetProperty<Vector3>("Position");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads properties every frame so that changes made by other components or actions take
        /// effect. When `cOn` is false, both the refresh and the animation advance are skipped, so
        /// animations freeze.
        /// </summary>
        public override void OnUpdate(GameTime gameTime)
        {
            // `cOn` is read from "On" only in OnLoad, so toggling the property takes effect on the
            // next load.
            if (!cOn)
                return;
            cScale = GetProperty<Vector3>("Scale");

            cPosition = positionComponent.GetProperty<Vector3>("Position");

            cModelOffset = GetProperty<Vector3>("Model offset");

            cRotation = positionComponent.GetProperty<Quaternion>("Rotation");

            cOrientation = positionComponent.GetProperty<Vector3>("Orientation");

            if (animationPlayerRoot != null)
            {
                animationPlayerRoot.Update(gameTime.ElapsedGameTime);
            }

            if (animationPlayerRigid != null)
            {
                animationPlayerRigid.Update(gameTime.ElapsedGameTime);
            }

            if(animationPlayerSkinned!=null)
            {
                animationPlayerSkinned.Update(gameTime.ElapsedGameTime);
            }
        }

        public override void OnDraw(GameTime gameTime)
        {
            if (!cOn)
                return;

            // Error mode, which covers models with no registered mode, draws nothing.
            switch (cRenderMode)
            {
                case Render3DModes.Error:
                    break;
                case Render3DModes.Basic:
                    DrawBasicRender(ref gameTime);
                    break;
                case Render3DModes.AlphaTest:
                    DrawAlphaTestRender(ref gameTime);
                    break;
                case Render3DModes.NormalMap:
                    DrawNormalMappedRender(ref gameTime);
                    break;
                case Render3DModes.Skinned:
                    DrawSkinnedRender(ref gameTime);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws the model using AlphaTest Rendering
        /// </summary>
        /// <param name="gameTime">The gameTime object which holds timing information</param>
        private void DrawAlphaTestRender(ref GameTime gameTime)
        {
            // Absolute bone transforms put each mesh's parent bone in model space; the array must
            // hold one entry per bone.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            Matrix[] bones = null;

            if (animationPlayerRigid != null)
                 bones = animationPlayerRigid.GetBoneTransforms();
            
            // Identity when there is no root player, so the product below reduces to the fixed
            // part alone.
            Matrix rootAnimationMatrix = Matrix.Identity;

            if(animationPlayerRoot!=null)
            {
                rootAnimationMatrix = animationPlayerRoot.GetCurrentTransform();
            }

            foreach (ModelMesh mesh in model.Meshes)
            {
                // Each effect is cast to AlphaTestEffect, so a mesh carrying any other effect type
                // throws InvalidCastException here.
                foreach (AlphaTestEffect effect in mesh.Effects)
                {
                     effect.Projection = ParentWorld.Cameras.ActiveCamera.CameraProjectionMatrix;
                    effect.View = ParentWorld.Cameras.ActiveCamera.CameraViewMatrix;

                    // Note that if we do not transform the fixed partr of the hierarchy the final matrix transformation would be identical to the rootTransform matrix
                    Matrix fixedPartOfTheHierarchyTransformation = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(cScale) * Matrix.CreateTranslation(cModelOffset) *
                                      Matrix.CreateFromQuaternion(cRotation) * Matrix.CreateWorld(cPosition, Vector3.Forward, Vector3.Up);

                    if (bones != null)
                    {
                        // The animated bone pose comes first, then root motion, then the fixed
                        // placement.
                        effect.World = bones[mesh.ParentBone.Index] * rootAnimationMatrix * fixedPartOfTheHierarchyTransformation;
                    }
                    else
                    {
                        effect.World = rootAnimationMatrix * fixedPartOfTheHierarchyTransformation;
                    }
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Draws the model using NormalMap Rendering
        /// </summary>
        /// <param name="gameTime">The gameTime object which holds timing information</param>
        private void DrawNormalMappedRender(ref GameTime gameTime)
        {
            // Same transform chain as the alpha-test path, but it sets the effect parameters by
            // name, so the shader must declare every parameter named below.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            Matrix[] bones = null;

            if (animationPlayerRigid != null)
                bones = animationPlayerRigid.GetBoneTransforms();

            Matrix rootAnimationMatrix = Matrix.Identity;

            if (animationPlayerRoot != null)
            {
                rootAnimationMatrix = animationPlayerRoot.GetCurrentTransform();
            }

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["View"].SetValue(ParentWorld.Cameras.ActiveCamera.CameraViewMatrix);
                    effect.Parameters["Projection"].SetValue(ParentWorld.Cameras.ActiveCamera.CameraProjectionMatrix);

                    // Note that if we do not transform the fixed partr of the hierarchy the final matrix transformation would be identical to the rootTransform matrix
                    Matrix fixedPartOfTheHierarchyTransformation = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(cScale) * Matrix.CreateTranslation(cModelOffset) *
                                      Matrix.CreateFromQuaternion(cRotation) * Matrix.CreateWorld(cPosition, Vector3.Forward, Vector3.Up);

                    if (bones != null)
                    {
                        effect.Parameters["World"].SetValue(bones[mesh.ParentBone.Index] * rootAnimationMatrix * fixedPartOfTheHierarchyTransformation);
                    }
                    else
                    {
                        effect.Parameters["World"].SetValue(rootAnimationMatrix * fixedPartOfTheHierarchyTransformation);
                    }

                    // The light direction, color, shininess and specular power are fixed; only the
                    // ambient color comes from the world settings.
                    effect.Parameters["LightDirection"].SetValue(new Vector3(0.0f,100f,500f));
                    effect.Parameters["LightColor"].SetValue(new Vector4(1.0f,1.0f,1.0f,1.0f));
                    effect.Parameters["AmbientLightColor"].SetValue(ParentWorld.Settings.AmbientLight);
                    effect.Parameters["Shininess"].SetValue(0.9f);
                    effect.Parameters["SpecularPower"].SetValue(0.9f);

                }
                mesh.Draw();
            }
        }

         /// <summary>
         /// Skinned meshes take the bone palette through SetBoneTransforms instead of a per-bone
         /// World matrix. Here the root matrix is applied first, ahead of the mesh's bone
         /// transform. OnLoad builds a skinned player only when there are no root clips, so
         /// whenever a skinned player exists, `rootAnimationMatrix` stays identity.
         /// </summary>
         public void DrawSkinnedRender(ref GameTime gameTime)
         {

         
             Matrix[] transforms = new Matrix[model.Bones.Count];

             model.CopyAbsoluteBoneTransformsTo(transforms);

             Matrix[] bonesSkin = null;



             if (animationPlayerSkinned != null)
                 bonesSkin = animationPlayerSkinned.GetSkinTransforms();



             Matrix rootAnimationMatrix = Matrix.Identity;

             if(animationPlayerRoot!=null)
             {
                 rootAnimationMatrix = animationPlayerRoot.GetCurrentTransform();
             }

             // Keeps only the X, Y and Z of the world's ambient light, since the effect's ambient
             // color is a three-component value.
             Vector3 aLight = new Vector3(ParentWorld.Settings.AmbientLight.X, ParentWorld.Settings.AmbientLight.Y, ParentWorld.Settings.AmbientLight.Z);

             foreach (ModelMesh mesh in model.Meshes)
             {
                 
                 foreach (SkinnedEffect effect in mesh.Effects)
                 {
                     // Called before the ambient assignment, so the world's ambient value replaces
                     // the one this call installs.
                     effect.EnableDefaultLighting();

                     effect.AmbientLightColor = aLight;

                     effect.Projection = ParentWorld.Cameras.ActiveCamera.CameraProjectionMatrix;

                     effect.View = ParentWorld.Cameras.ActiveCamera.CameraViewMatrix;

                     // With no skinned player, the effect's bone palette is left unchanged.
                     if (bonesSkin != null)
                        effect.SetBoneTransforms(bonesSkin);


                     effect.World = rootAnimationMatrix * transforms[mesh.ParentBone.Index] * Matrix.CreateScale(cScale) * Matrix.CreateTranslation(cModelOffset)
                 * Matrix.CreateFromQuaternion(cRotation) * Matrix.CreateWorld(cPosition, Vector3.Forward, Vector3.Up);

                     // Zero specular color leaves skinned meshes without highlights.
                     effect.SpecularColor = Vector3.Zero;
                    

                 }
                 mesh.Draw();


             }
         }

         /// <summary>
         /// Draws the model using basic Rendering
         /// </summary>
         /// <param name="gameTime">The gameTime object which holds timing information</param>
         private void DrawBasicRender(ref GameTime gameTime)
        {
            // Unlike the other paths, the mesh loop here is wrapped in a handler that catches
            // every exception and ignores it. A failure on one mesh therefore skips the remaining
            // meshes for that frame without any error.
            Matrix[] transforms = new Matrix[model.Bones.Count];

                model.CopyAbsoluteBoneTransformsTo(transforms);

           
            Matrix[] bones = null;



            if (animationPlayerRigid != null) 
                 bones = animationPlayerRigid.GetBoneTransforms();

            Matrix rootAnimationMatrix = Matrix.Identity;

            if (animationPlayerRoot != null)
            {
                rootAnimationMatrix = animationPlayerRoot.GetCurrentTransform();
            }

            try
            {
                Vector3 aLight = new Vector3(ParentWorld.Settings.AmbientLight.X, ParentWorld.Settings.AmbientLight.Y, ParentWorld.Settings.AmbientLight.Z);
                foreach (ModelMesh mesh in model.Meshes)
                {
                    // Each effect is cast to BasicEffect, so this path suits only meshes built
                    // with BasicEffect.
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.AmbientLightColor = aLight;

                        effect.PreferPerPixelLighting = true;
                        effect.LightingEnabled = true;

                        effect.DirectionalLight0.Enabled = true;
                        // The diffuse color comes to (1.6,2,2) and the specular color below to
                        // (0.2,0.25,0.25). The direction (0,-1,-0.2) normalizes to about
                        // (0,-0.981,-0.196): light from above, tilted slightly along -Z.
                        effect.DirectionalLight0.DiffuseColor = new Vector3(0.8f, 1f, 1f) * 2;
                        effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(0f, -1f, -0.2f));
                        effect.DirectionalLight0.SpecularColor = new Vector3(0.8f, 1f, 1f) * 0.25f;
                        effect.TextureEnabled = true;
                       

                        effect.Projection = ParentWorld.Cameras.ActiveCamera.CameraProjectionMatrix;

                        effect.View = ParentWorld.Cameras.ActiveCamera.CameraViewMatrix;

                                Matrix fixedPartOfTheHierarchyTransformation = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(cScale) * Matrix.CreateTranslation(cModelOffset) *
                                      Matrix.CreateFromQuaternion(cRotation) * Matrix.CreateWorld(cPosition, Vector3.Forward, Vector3.Up);


                                if (bones != null)
                                {
                                    effect.World = bones[mesh.ParentBone.Index] * rootAnimationMatrix * fixedPartOfTheHierarchyTransformation;
                                }
                                else
                                {
                                    effect.World = rootAnimationMatrix * fixedPartOfTheHierarchyTransformation;
                                }
                    }
                    mesh.Draw();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Set only in OnLoad, from ContentManager.ModelsRunTimeRenderMode.
        /// </summary>
        protected ForceData.Render3DModes cRenderMode;

        /// <summary>
        /// Loaded model to draw
        /// </summary>
        Model model;

        /// <summary>
        /// Cached copies of this component's and the Position component's properties, refreshed
        /// each OnUpdate and read by the draw methods.
        /// </summary>
        protected Vector3 cScale;
        protected Quaternion cRotation;
        protected Vector3 cPosition;
        protected Vector3 cModelOffset;
        protected Vector3 cOrientation;

        protected float cAnimationPlaybackRate;
        /// <summary>
        /// Passed unchanged to every StartClip call, both on load and on a Play action.
        /// </summary>
        protected TimeSpan cAnimationDuration;

        protected bool cOn;

        bool isAnimationPlaying=false;

        /// <summary>
        /// Each player is null unless OnLoad found a matching "Take 001" clip; every use checks for
        /// null first.
        /// </summary>
        RootAnimationPlayer animationPlayerRoot;
        RigidAnimationPlayer animationPlayerRigid;
        SkinnedAnimationPlayer animationPlayerSkinned;

        ModelAnimationClip animationClip;
        ModelAnimationClip animationRootClip;

        /// <summary>
        /// Set in OnLoad from the parent's Position slot. OnUpdate and MoveBySet read through it,
        /// so they need OnLoad to have run.
        /// </summary>
        EntityComponent positionComponent;
    }
}
