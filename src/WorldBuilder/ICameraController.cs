namespace WorldBuilder
{
    /// <summary>Moves the camera of the location view (CameraController).</summary>
    public interface ICameraController
    {
    }
}
