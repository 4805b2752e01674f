using WorldBuilder.Core.Components.Inspectors;

namespace WorldBuilder.Plugins
{
    /// <summary>The object inspector of the location view; plugins register the inspector views of the data components.</summary>
    public interface IUIInspectorController
    {
        void RegisterInspectorView(DataComponentInspectorViewBase inspectorView);
    }
}
