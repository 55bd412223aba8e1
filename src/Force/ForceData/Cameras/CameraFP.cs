namespace ForceData.Cameras
{
    /// <summary>
    /// First-person camera: it sees from its own position along its rotation, which CameraTarget
    /// sets from the entity it follows.
    /// </summary>
    public class CameraFP : Camera
    {
    }
}
