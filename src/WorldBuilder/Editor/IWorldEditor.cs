namespace WorldBuilder.Editor
{
    /// <summary>Selects and moves the objects of the location view (WorldEditor).</summary>
    public interface IWorldEditor
    {
    }
}
