using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ForceData
{
    /// <summary>
    /// A camera at Position looking along Forward turned by Rotation; RefreshCamera rebuilds its
    /// view and projection.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// Share of the gap to the target that CameraTarget's elastic mode closes each frame.
        /// </summary>
        public float Speed = 0.1f;
        public Vector3 Position = Vector3.Zero;
        public Quaternion Rotation = Quaternion.Identity;

        /// <summary>
        /// The tower spans about 100000 units, so the far plane lies beyond it.
        /// </summary>
        const float NearPlane = 1.0f;
        const float FarPlane = 600000.0f;

        Matrix cViewMatrix = Matrix.Identity;
        Matrix cProjectionMatrix = Matrix.Identity;

        [ContentSerializerIgnore]
        public Matrix CameraViewMatrix
        {
            get { return cViewMatrix; }
        }

        [ContentSerializerIgnore]
        public Matrix CameraProjectionMatrix
        {
            get { return cProjectionMatrix; }
        }

        public void MoveBy(ref Vector3 move)
        {
            Position += move;
        }

        public void MoveTo(ref Vector3 position)
        {
            Position = position;
        }

        public void SetTarget(ref Vector3 position, ref Quaternion rotation)
        {
            Position = position;
            Rotation = rotation;
        }

        public void RefreshCamera()
        {
            Vector3 forward = Vector3.Transform(Vector3.Forward, Rotation);
            Vector3 up = Vector3.Transform(Vector3.Up, Rotation);
            cViewMatrix = Matrix.CreateLookAt(Position, Position + forward, up);
            cProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, CameraManager.AspectRatio, NearPlane, FarPlane);
        }
    }
}
