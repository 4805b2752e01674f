using System;
using UnityEngine.UIElements;

namespace WorldBuilder.Plugins
{
    /// <summary>The asset manager page; plugins add their buttons to its menu whenever it is rebuilt.</summary>
    public interface IUIAssetManagerController
    {
        event Action OnRebuildUI;

        VisualElement MenuContainer { get; }
    }
}
