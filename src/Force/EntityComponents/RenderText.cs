/*
 * Draws a line of text in the 3D world as a flat textured model. The text, colour and font are
 * handed to TextManager under a registration number, and the render target TextManager keeps for
 * that registration becomes the texture of the base2d model. OnLoad must run before OnUpdate and
 * OnDraw, because it fetches the Position component, the registration and the model. Each frame,
 * OnUpdate copies the text and the Position component's transform into fields, and OnDraw builds
 * the world matrix from them. When the named font is not loaded, cFont stays null and the
 * component neither updates its text nor draws.
 */
namespace Force.EntityComponents
{
    using System;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using ForceData;

    public class RenderText : EntityComponent
    {
        /// <summary>
        /// This is the same Model object held in ContentManager.Models, so replacing its effects in
        /// RemapModel changes it for every other user of base2d as well.
        /// </summary>
        private Model baseModel;

        private EntityComponent positionComponent;
        private SpriteFont cFont;
        private string cFontName, cText;
        private Vector2 cOrigin;
        private Vector3 cPosition, cScale, cModelOffset;
        private Quaternion cRotation;
        private Vector3 cObjectOrientation;
        private Color cColor;

        private int registration;

        public RenderText()
            : base()
        {
            type = ForceData.ComponentType.Render;
            SetProperty("Name", typeof(RenderText).Name);

            SetProperty("Text", string.Empty);
            SetProperty("Font", string.Empty);
            SetProperty("Scale", new Vector3(1));
            SetProperty("Origin", Vector2.Zero);
            SetProperty("Color", Color.White);

            // The Position component must exist, because OnLoad reads it from the parent's
            // component slot for that type without a check.
            dependancies = new ForceData.ComponentType[] { ForceData.ComponentType.Position };
        }

        public override void OnLoad()
        {
            cFont = null;

            // The registration is the key into TextManager.Texts that OnUpdate and OnDraw use.
            registration = TextManager.GetRegistration();

            positionComponent = Parent.Components[(int)ComponentType.Position];
            cText = GetProperty("Text") as string;
            cScale = GetProperty<Vector3>("Scale");
            cColor = GetProperty<Color>("Color");
            cOrigin = GetProperty<Vector2>("Origin");
            cFontName = GetProperty("Font") as string;

            baseModel = ContentManager.Models["System\\Models\\base2d"];
            // Every load clones AlphaTestEffect onto each mesh part and disposes the effects it
            // replaces. OnDraw depends on this step, because it treats every effect of the mesh as
            // an AlphaTestEffect.
            RemapModel(baseModel, ContentManager.Effects["AlphaTestEffect"]);

            cRotation = positionComponent.GetProperty<Quaternion>("Rotation");
            cPosition = positionComponent.GetProperty<Vector3>("Position");
            cObjectOrientation = positionComponent.GetProperty<Vector3>("Orientation");

            // Text is registered with TextManager only when the font exists. Otherwise cFont stays
            // null, which switches off OnUpdate and OnDraw.
            if (ContentManager.Fonts.ContainsKey(cFontName))
            {
                cFont = ContentManager.Fonts[cFontName];
                TextManager.AddText(registration, cText);
                TextManager.SetTextColor(registration, cColor);
                TextManager.SetTextFont(registration, cFontName);
            }

            base.OnLoad();
        }

        #region RemapModel
        private void RemapModel(Model model, Effect effect)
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

        private void CopyTextures(Effect source, Effect destination)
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

        public override void OnUpdate(GameTime gameTime)
        {
            // The text is read even when there is no font, but it is only pushed to TextManager
            // when a font was found.
            cText = GetProperty("Text") as string;

            if (cFont != null)
            {
                TextManager.Texts[registration].Text = cText;

                cRotation = positionComponent.GetProperty<Quaternion>("Rotation");
                cScale = GetProperty<Vector3>("Scale");
                cPosition = positionComponent.GetProperty<Vector3>("Position");
                cModelOffset = GetProperty<Vector3>("Model offset");
                cObjectOrientation = positionComponent.GetProperty<Vector3>("Orientation");
            }
        }

        public override void OnDraw(GameTime gameTime)
        {
            if (cFont != null)
            {
                Matrix[] transforms = new Matrix[baseModel.Bones.Count];
                baseModel.CopyAbsoluteBoneTransformsTo(transforms);

                foreach (ModelMesh mesh in baseModel.Meshes)
                {
                    foreach (AlphaTestEffect effect in mesh.Effects)
                    {
                        // In XNA's row-vector order the transforms apply from left to right: bone,
                        // scale, offset, rotation, and then the move to cPosition. CreateWorld
                        // with Forward and Up adds no rotation of its own. Example: a vertex at
                        // (1,0,0) with scale 2 and offset (0,1,0) becomes (2,1,0), is then
                        // rotated, and finally moved to cPosition. The offset therefore turns with
                        // the text.
                        effect.World = transforms[mesh.ParentBone.Index]
                                        * Matrix.CreateScale(cScale)
                                        * Matrix.CreateTranslation(cModelOffset)
                                        * Matrix.CreateFromQuaternion(cRotation)
                                        * Matrix.CreateWorld(cPosition, Vector3.Forward, Vector3.Up);

                        effect.View = ParentWorld.Cameras.ActiveCamera.CameraViewMatrix;
                        effect.Projection = ParentWorld.Cameras.ActiveCamera.CameraProjectionMatrix;

                        // The texture shows whatever TextManager last rendered into this
                        // registration's render target.
                        effect.Texture = TextManager.Texts[registration].RenderTarget;
                    }

                    mesh.Draw();
                }
            }
        }
    }
}
