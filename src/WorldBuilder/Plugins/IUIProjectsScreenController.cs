using System.Collections.Generic;
using WorldBuilder.UI;

namespace WorldBuilder.Plugins
{
    /// <summary>The projects screen; plugins add entries to its profile menu.</summary>
    public interface IUIProjectsScreenController
    {
        List<DropdownItem> ProfileMenuItems { get; }
    }
}
