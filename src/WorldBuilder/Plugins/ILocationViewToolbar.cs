namespace WorldBuilder.Plugins
{
    /// <summary>The location view's top toolbar (UITopToolBar).</summary>
    public interface ILocationViewToolbar
    {
    }
}
