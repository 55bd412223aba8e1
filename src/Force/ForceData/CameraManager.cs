using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace ForceData
{
    /// <summary>
    /// Named cameras of a world and the one that is active. The active camera is kept by name, so
    /// a world read from content finds it again in Initialize.
    /// </summary>
    public class CameraManager
    {
        /// <summary>
        /// Width over height of the back buffer; WorldRenderer sets it, and every camera's
        /// projection uses it.
        /// </summary>
        public static float AspectRatio = 4.0f / 3.0f;

        public Dictionary<string, Camera> Cameras = new Dictionary<string, Camera>();
        public string ActiveCameraName = string.Empty;

        Camera activeCamera;

        [ContentSerializerIgnore]
        public Camera ActiveCamera
        {
            get { return activeCamera; }
        }

        public void AddCamera(string name, Camera camera)
        {
            Cameras[name] = camera;
        }

        /// <summary>
        /// Unknown names are ignored, leaving the active camera unchanged.
        /// </summary>
        public void ActivateCamera(string name)
        {
            if (Cameras.ContainsKey(name))
            {
                ActiveCameraName = name;
                activeCamera = Cameras[name];
            }
        }

        /// <summary>
        /// Null for an unknown name.
        /// </summary>
        public Camera GetCamera(string name)
        {
            Camera camera = null;
            Cameras.TryGetValue(name, out camera);
            return camera;
        }

        /// <summary>
        /// Activates the camera named by ActiveCameraName and refreshes every camera.
        /// </summary>
        public void Initialize()
        {
            ActivateCamera(ActiveCameraName);
            foreach (Camera camera in Cameras.Values)
            {
                camera.RefreshCamera();
            }
        }
    }
}
