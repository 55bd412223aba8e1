/*
 * Draws the signed-in gamer's avatar in place of a model, reusing Render3D's cached scale, offset,
 * rotation and position. OnLoad starts an asynchronous request for the first signed-in gamer's
 * avatar, then runs the base load. The completion callback builds the renderer and picks "Run" as
 * a default animation. OnUpdate positions the renderer and advances the animation only while
 * playing. OnDraw draws whenever both the renderer and an animation player exist.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using ForceData;
using Microsoft.Xna.Framework;

namespace Force.EntityComponents
{
    class RenderAvatar:Render3D
    {
        Microsoft.Xna.Framework.GamerServices.AvatarDescription avatarDescription;
        Microsoft.Xna.Framework.GamerServices.AvatarRenderer avatarRenderer;
        CustomAvatarAnimationPlayer animationPlayer;
        Microsoft.Xna.Framework.GamerServices.AvatarExpression avatarExpression;
        object asyncState;

        public RenderAvatar()
            : base()
        {
            // Keeps the Render3D type, so the avatar occupies the same component slot as a model
            // renderer.
            type = ComponentType.Render3D;

            SetProperty("Name", typeof(RenderAvatar).Name);

            SetProperty("Use animation blending", true);

            SetProperty("Is loping", false);

            SetProperty("Model offset", Vector3.Zero);

            dependancies = new ComponentType[] { ComponentType.Position };
        }

        bool cAnimationPlaying;
        bool cIsLooping;

        public override void OnAction(EntityAction action)
        {
            switch (action.Action)
            {
                case ComponentAction.Play:
                    cAnimationPlaying = true;
                    // Only a value of exactly 1.0 loops; 0.5 or 0 plays once.
                    if (action.DataSingle == 1.0f)
                    {
                        cIsLooping = true;
                    }else{
                        cIsLooping = false;
                    }

                    // Storing the flag lets the load callback, which reads "Is loping", keep a
                    // choice made before the avatar arrives.
                    SetProperty("Is loping", cIsLooping);

                    // An empty or unknown animation name leaves the current player in place.
                    if (action.DataString.Length > 0 && ContentManager.AvatarAnimations.ContainsKey(action.DataString))
                    {
                        CustomAvatarAnimationData data = ContentManager.AvatarAnimations[action.DataString];
                        animationPlayer = new CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);
                    }

                    break;
                case ComponentAction.Resume:
                    cAnimationPlaying = true;
                    break;
                case ComponentAction.Pause:
                    cAnimationPlaying = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Completion callback for the BeginGetFromGamer request. It finishes the request, creates
        /// the renderer and a neutral expression, and takes the looping flag from the property.
        /// </summary>
        public void avatarLoadFinish(IAsyncResult ar)
        {
            avatarDescription = AvatarDescription.EndGetFromGamer(ar);

            avatarRenderer = new AvatarRenderer(avatarDescription,false);

            avatarExpression = new AvatarExpression();

            // "Run" is the starting animation when it is present and Play has not already chosen
            // one; otherwise nothing draws until Play supplies one.
            cIsLooping = GetProperty<bool>("Is loping");

            if(animationPlayer == null && ContentManager.AvatarAnimations.ContainsKey("Run"))
            {
                CustomAvatarAnimationData data = ContentManager.AvatarAnimations["Run"];
                animationPlayer = new CustomAvatarAnimationPlayer(data.Name,data.Length,data.Keyframes);
            }

        }

        public override void OnLoad()
        {
            animationPlayer = null;

            avatarRenderer = null;

            // The loop breaks after the first entry, so only the first signed-in gamer's avatar is
            // requested. With nobody signed in, no request is made and the renderer stays null, so
            // nothing draws.
            foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
            {
                AvatarDescription.BeginGetFromGamer(gamer, avatarLoadFinish, asyncState);
                break;
            }

            // The base load then caches transforms and the Position component used by OnUpdate.
            base.OnLoad();
        }

        public override void OnUpdate(GameTime gameTime)
        {
            base.OnUpdate(gameTime);

            if (cAnimationPlaying && avatarRenderer!=null && animationPlayer!=null)
            {
                // Scale is tripled, so (1,1,1) becomes (3,3,3). A 90° pitch is applied after the
                // offset and before the entity's rotation and placement.
                avatarRenderer.World = Matrix.CreateScale(cScale*3) * Matrix.CreateTranslation(cModelOffset) *Matrix.CreateFromYawPitchRoll(0.0f,MathHelper.ToRadians(90.0f),0.0f)* Matrix.CreateFromQuaternion(cRotation) * Matrix.CreateWorld(cPosition, Vector3.Forward, Vector3.Up);

                avatarRenderer.View = ParentWorld.Cameras.ActiveCamera.CameraViewMatrix;
                avatarRenderer.Projection = ParentWorld.Cameras.ActiveCamera.CameraProjectionMatrix;

                // Advancing only while playing means Pause freezes the pose, while OnDraw keeps
                // drawing the last one.
                animationPlayer.Update(gameTime.ElapsedGameTime, cIsLooping);

            }
        }

        public override void OnDraw(GameTime gameTime)
        {
            if (avatarRenderer!=null && animationPlayer!=null)
            {
                avatarRenderer.Draw(animationPlayer.BoneTransforms, avatarExpression);
            }
        }
    }
}
