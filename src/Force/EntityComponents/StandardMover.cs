/*
 * Entity component that keeps an entity's position, rotation, orientation and velocity as
 * properties and changes them in response to actions. OnAction either sets a fresh velocity or
 * moves or turns the entity at once, and OnUpdate moves the position by that velocity scaled by
 * elapsed seconds. Orientation is the unit direction of the latest change of position and stays as
 * it was when nothing moved. Other components, such as CameraTarget, read Position and Rotation
 * from here.
 */
namespace Force.EntityComponents
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using Force;
    using Force.WorldManager;
    using ForceData;
    public class StandardMover : EntityComponent
    {
        bool cOn;
        float cSpeed;
        Vector3 cVelocity;
        Vector3 cPosition;
        Vector3 cOldPosition;
        Vector3 cNewPosition;
        Vector3 cOrientation;
        Quaternion cRotation;
        Vector3 cMaxVelocity;

        public StandardMover()
            : base()
        {
            type = ComponentType.Mover;
            SetProperty("Name", typeof(StandardMover).Name);
            SetProperty("On", true);
            SetProperty("Speed", 0.1f);
            SetProperty("Orientation",Vector3.Up);
            SetProperty("Rotation", Quaternion.Identity);
            SetProperty("Position", Vector3.Zero);
            SetProperty("Velocity", Vector3.Zero);
            // Speed is both the velocity step for move actions and the turning angle; with these
            // defaults a step of 0.1 never reaches the limit of 2 on any axis.
            SetProperty("Max velocity", new Vector3(2.0f));
        }
        #region Public Methods

        public override void OnLoad()
        {
            // On is read only here, so changing the property later has no effect until the next
            // OnLoad, and OnUpdate does not check it.
            cOn = GetProperty<bool>("On");
        }

        public override void OnAction(EntityAction action)
        {
            if (cOn)
            {
                // Velocity starts from zero on every action, so it holds only the latest move
                // action; any other action leaves it at zero and stops the drift.
                cVelocity = Vector3.Zero;
                cMaxVelocity = GetProperty<Vector3>("Max velocity");
                cSpeed = GetProperty<float>("Speed");
                cRotation = GetProperty<Quaternion>("Rotation");
                cPosition = GetProperty<Vector3>("Position");
                switch (action.Action)
                {
                    case ComponentAction.MoveForward:
                        // Velocity is along the world axes; Rotation is not applied to it, so
                        // turning does not change the direction of MoveForward.
                        cVelocity.Z += cSpeed;
                        break;
                    case ComponentAction.MoveBackward:
                        cVelocity.Z -= cSpeed;
                        break;
                    case ComponentAction.MoveLeft:
                        cVelocity.X -= cSpeed;
                        break;
                    case ComponentAction.MoveRight:
                        cVelocity.X += cSpeed;
                        break;
                    case ComponentAction.MoveBy:
                        cOldPosition = cPosition;
                        cPosition += action.DataVector3;
                        // MoveBy and MoveTo change Position at once, without velocity; orientation
                        // is set only for a nonzero step, since normalizing a zero vector gives no
                        // direction.
                        cOrientation = cPosition - cOldPosition;
                        if (cOrientation != Vector3.Zero)
                        {
                            cOrientation.Normalize();
                            SetProperty("Orientation", cOrientation);
                        }
                        SetProperty("Position", cPosition);
                        break;
                    case ComponentAction.MoveTo:
                        cOldPosition = cPosition;
                        cPosition = action.DataVector3;
                        cOrientation = cPosition - cOldPosition;
                        if (cOrientation != Vector3.Zero)
                        {
                            cOrientation.Normalize();
                            SetProperty("Orientation", cOrientation);
                        }
                        SetProperty("Position", cPosition);
                        break;
                    case ComponentAction.RotateTo:
                        cRotation = action.DataQuaternion;
                        SetProperty("Rotation", cRotation);
                        break;
                    case ComponentAction.RotateBy:
                        // Concatenate applies the current rotation first and then the new one.
                        cRotation = Quaternion.Concatenate(cRotation, action.DataQuaternion);
                        SetProperty("Rotation", cRotation);
                        break;
                    case ComponentAction.RotateRight:
                        // Speed is an angle in radians about the Y axis, or the X axis for up and
                        // down, e.g. Speed 0.1 turns by about 5.73 degrees.
                        cRotation = Quaternion.Concatenate(cRotation, Quaternion.CreateFromAxisAngle(Vector3.Up, cSpeed));
                        SetProperty("Rotation", cRotation);
                        break;
                    case ComponentAction.RotateLeft:
                        cRotation = Quaternion.Concatenate(cRotation, Quaternion.CreateFromAxisAngle(Vector3.Up, -cSpeed));
                        SetProperty("Rotation", cRotation);
                        break;
                    case ComponentAction.RotateUp:
                        cRotation = Quaternion.Concatenate(cRotation, Quaternion.CreateFromAxisAngle(Vector3.Right, cSpeed));
                        SetProperty("Rotation", cRotation);
                        break;
                    case ComponentAction.RotateDown:
                        cRotation = Quaternion.Concatenate(cRotation, Quaternion.CreateFromAxisAngle(Vector3.Right, -cSpeed));
                        SetProperty("Rotation", cRotation);
                        break;

                }
                // Each axis is clamped to plus or minus Max velocity on that axis, e.g. Speed 3
                // with the default limit of 2 gives a Z of 2.
                cVelocity.X = MathHelper.Clamp(cVelocity.X, -cMaxVelocity.X, cMaxVelocity.X);
                cVelocity.Y = MathHelper.Clamp(cVelocity.Y, -cMaxVelocity.Y, cMaxVelocity.Y);
                cVelocity.Z = MathHelper.Clamp(cVelocity.Z, -cMaxVelocity.Z, cMaxVelocity.Z);
                SetProperty("Velocity", cVelocity);
            }
        }

        public override void OnUpdate(GameTime gameTime)
        {
            // cOldPosition is the value cached after the last call, not the property, so a
            // Position changed by another component between updates shows up in the orientation.
            cOldPosition = cPosition;
            cPosition = GetProperty<Vector3>("Position");
            // Dividing elapsed milliseconds by 1000 makes velocity units per second: velocity Z
            // 0.1 over a 16.67 ms frame moves Z by about 0.00167.
            cPosition += (cVelocity * (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0));
            cOrientation = cPosition - cOldPosition;
            if (cOrientation != Vector3.Zero)
            {
                cOrientation.Normalize();
                SetProperty("Orientation", cOrientation);
            }           
            SetProperty("Position", cPosition);
        }      

        #endregion
    }
}
