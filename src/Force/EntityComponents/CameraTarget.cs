/*
 * Entity component that makes a named camera follow the parent entity's Mover component, shifted
 * by a camera offset. OnLoad finds the Mover and the camera and seeds the tracked pose. Each
 * OnUpdate reads the Mover's Position and Rotation, either copies them or eases toward them, and
 * hands the result to the camera. Move actions reach the camera only when one was found.
 */
namespace Force.EntityComponents
{
    using System;
    using System.Reflection;
    using Microsoft.Xna.Framework;
    using Force;
    using ForceData;
    public class CameraTarget : EntityComponent
    {
        Camera camera;
        EntityComponent positionController;
        Quaternion cRotation;
        Quaternion cTargetRotation;
        Vector3 cPosition;
        Vector3 cTargetPosition;
        CameraModes cCameraMode;
        public CameraTarget()
        {
            type = ComponentType.CameraTarget;
            SetProperty("Name", typeof(CameraTarget).Name);
            SetProperty("Camera Name", "");
            SetProperty("Camera offset", Vector3.Zero);
            SetProperty("Camera mode", CameraModes.Rigit);
            // OnLoad indexes Parent.Components by the Mover type, so a Mover must be on the
            // entity.
            dependancies = new ComponentType[] { ComponentType.Mover }; 
        }

        public override void OnAction(EntityAction action)
        {
            if (camera != null)
            {
                switch (action.Action)
                {
                    case ComponentAction.CameraMoveBy:
                        {
                            Vector3 move = action.DataVector3;
                            camera.MoveBy(ref move);
                        }
                        break;
                    case ComponentAction.CameraMoveTo:
                        {
                            Vector3 position = action.DataVector3;
                            camera.MoveTo(ref position);
                        }
                        break;
                }
            }
        }

        public override void OnLoad()
        {
            positionController = Parent.Components[(int)ComponentType.Mover];
            string cameraName = GetProperty("Camera Name") as string;
            // An empty camera name leaves camera null, which turns OnAction and OnUpdate into
            // no-ops.
            if(cameraName.Length>0)
            {
                camera = ParentWorld.Cameras.GetCamera(cameraName); 
            }
            cCameraMode = GetProperty<CameraModes>("Camera mode");
            // Starting from the Mover's pose keeps Elastic mode from easing in from the origin on
            // the first frame.
            cPosition = positionController.GetProperty<Vector3>("Position");
            cRotation = positionController.GetProperty<Quaternion>("Rotation");
        }

        public override void OnUpdate(GameTime gameTime)
        {
            if (camera != null)
            {
                cTargetPosition = positionController.GetProperty<Vector3>("Position");
                cTargetPosition += GetProperty<Vector3>("Camera offset");

                cTargetRotation = positionController.GetProperty<Quaternion>("Rotation");
                switch (cCameraMode)
                {
                    case CameraModes.Rigit:
                        cPosition = cTargetPosition;
                        cRotation = cTargetRotation;
                        break;
                    case CameraModes.Elastic:
                        // Each update closes the fraction camera.Speed of the remaining gap,
                        // regardless of elapsed time: with Speed 0.1, position 0 and target 10, it
                        // goes to 1, then 1.9, then 2.71. Rotation is blended the same way, one
                        // component at a time.
                        cPosition += ((cTargetPosition - cPosition)*camera.Speed);
                        cRotation += ((cTargetRotation - cRotation)* camera.Speed);
                        break;
                }
                camera.SetTarget(ref cPosition, ref cRotation);           
            }
        }
    }
}
