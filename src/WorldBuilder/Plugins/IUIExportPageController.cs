using System;
using UnityEngine.UIElements;

namespace WorldBuilder.Plugins
{
    /// <summary>The export page; plugins add their buttons whenever it is rebuilt.</summary>
    public interface IUIExportPageController
    {
        event Action OnRebuildUI;

        VisualElement ExportButtonsContainer { get; }
    }
}
