namespace WorldBuilder.Plugins
{
    /// <summary>The object inspector of the location view.</summary>
    public interface IUIInspectorController
    {
    }
}
