/*
 * Interface with one parameterless callback, OnPlaced, for implementers to define.
 */
namespace RuntimeGizmos.Scripts
{
    public interface IOnGizmoReleasedHandler
    {
        void OnPlaced();
    }
}
