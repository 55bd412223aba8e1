/*
 * Draws an entity as the base2d model, textured with a named texture through AlphaTestEffect and
 * placed by the entity's POSITION component. OnLoad resolves the texture, swaps every mesh part's
 * effect for an AlphaTestEffect clone and fills the cached transform values. OnUpdate re-reads
 * those values on every update, OnAction changes scale or position in between, and OnDraw builds
 * the world matrix from them plus the active camera's view and projection.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using ForceData;

namespace Force.EntityComponents
{
    public class Render2D : EntityComponent
    {
        private Model baseModel;
        private Texture2D texture;

        /// <summary>
        /// Taken from the parent's component array at the POSITION index in OnLoad, which is why
        /// POSITION is listed as a dependency.
        /// </summary>
        private EntityComponent positionComponent;

        /// <summary>
        /// The c-prefixed fields cache property values so OnDraw reads fields instead of looking up
        /// properties; OnLoad and OnUpdate fill them.
        /// </summary>
        private Quaternion cRotation;
        private Vector3 cScale;
        private Vector3 cPosition;
        private Vector3 cModelOffset;
        private Vector3 cObjectOrientation;

        public Render2D()
            : base()
        {
            this.type = ForceData.ComponentType.RENDER2D;
            SetProperty("Name", this.GetType().Name);
            SetProperty("Texture", "Error");
            SetProperty("Scale", new Vector3(1.0f, 1.0f, 1.0f));

            this.dependancies = new ComponentType[] { ComponentType.POSITION };
        }

        public override void OnLoad()
        {
            this.positionComponent = this.Parent.Components[(int)ForceData.ComponentType.POSITION];

            // Get the texture
            string textureName = GetProperty("Texture") as string;
            // An unknown texture name falls back to "Error", the same name the constructor uses as
            // its default.
            if (!ContentManager.Textures.ContainsKey(textureName))
                textureName = "Error";

            this.texture = ContentManager.Textures[textureName];

            this.baseModel = ContentManager.Models["System\\Models\\base2d"];
            // This must run before OnDraw, whose foreach casts every mesh effect to
            // AlphaTestEffect.
            RemapModel(this.baseModel, ContentManager.Effects[@"AlphaTestEffect"]);

            this.cRotation = positionComponent.GetProperty<Quaternion>("Rotation");
            this.cScale = this.GetProperty<Vector3>("Scale");
            this.cPosition = positionComponent.GetProperty<Vector3>("Position");
            this.cModelOffset = this.GetProperty<Vector3>("Model offset");
            this.cObjectOrientation = positionComponent.GetProperty<Vector3>("Orientation");
        }

        public override void OnAction(EntityAction action)
        {
            switch (action.Action)
            {
                case ComponentAction.ABSOLUTE_MOVE:
                    // The new position is read from the POSITION component, not from the action's
                    // data, so it is whatever that component holds at this moment.
                    cPosition = positionComponent.GetProperty<Vector3>("Position");
                    break;
                case ComponentAction.RELATIVE_SCALE:
                    // Scale is added component by component: (1,1,1) plus (0.5,0,0) gives
                    // (1.5,1,1). It is written back as a property so the next OnUpdate re-read
                    // keeps it.
                    cScale += action.DataVector3;
                    SetProperty("Scale", cScale);
                    break;
                case ComponentAction.ABSOLUTE_SCALE:
                    cScale = action.DataVector3;
                    SetProperty("Scale", cScale);
                    break;
                default:
                    break;
            }
        }

        public override void OnUpdate(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Re-reading everything each update lets property changes made elsewhere show up at
            // the next draw.
            this.cRotation = positionComponent.GetProperty<Quaternion>("Rotation");
            this.cScale = this.GetProperty<Vector3>("Scale");
            this.cPosition = positionComponent.GetProperty<Vector3>("Position");
            this.cModelOffset = this.GetProperty<Vector3>("Model offset");
            this.cObjectOrientation = positionComponent.GetProperty<Vector3>("Orientation");
        }

        public override void OnDraw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            Matrix[] boneTransforms = new Matrix[baseModel.Bones.Count];
            baseModel.CopyAbsoluteBoneTransformsTo(boneTransforms);

            // Pass to shader
            foreach (ModelMesh mesh in this.baseModel.Meshes)
            {
                foreach (AlphaTestEffect effect in mesh.Effects)
                {
                    // XNA applies these left to right: bone, scale, offset, rotation, then the
                    // move to cPosition. Because the offset comes before the rotation, it turns
                    // with the entity: an offset of (0,1,0) under a 90 degree turn about Z ends up
                    // at (-1,0,0) from cPosition. CreateWorld with Forward and Up adds no rotation
                    // of its own, so cRotation alone sets the orientation.
                    effect.World =
                        boneTransforms[mesh.ParentBone.Index] *
                        Matrix.CreateScale(this.cScale) *
                        Matrix.CreateTranslation(this.cModelOffset) *
                        Matrix.CreateFromQuaternion(this.cRotation) *
                        Matrix.CreateWorld(this.cPosition, Vector3.Forward, Vector3.Up);
                    // View and projection are taken from whichever camera is active at draw time,
                    // so a camera switch applies on the next frame.
                    effect.View = this.ParentWorld.Cameras.ActiveCamera.CameraViewMatrix;
                    effect.Projection = this.ParentWorld.Cameras.ActiveCamera.CameraProjectionMatrix;
                    effect.Texture = this.texture;
                }

                mesh.Draw();
            }
        }



        /// <summary>
        /// Gives each mesh part its own clone of the effect, copies Texture and NormalMap over from
        /// the old effect, and only then disposes the old one; reading after disposing would fail.
        /// </summary>
        private void RemapModel(Model model, Effect effect)
        {
            Effect effectDefault;

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    effectDefault = effect.Clone();
                    CopyTextures(meshPart.Effect, effectDefault);
                    meshPart.Effect.Dispose();

                    meshPart.Effect = effectDefault;
                }
            }
        }

        private void CopyTextures(Effect source, Effect destination)
        {
            // Effect parameter lookup by name gives null when the parameter is absent, so a
            // texture is copied only when both effects expose it.
            if (destination.Parameters["Texture"] != null && source.Parameters["Texture"] != null)
                destination.Parameters["Texture"].SetValue(source.Parameters["Texture"].GetValueTexture2D());

            if (destination.Parameters["NormalMap"] != null && source.Parameters["NormalMap"] != null)
                destination.Parameters["NormalMap"].SetValue(source.Parameters["NormalMap"].GetValueTexture2D());
        }
    }
}
