using UnityEngine.UIElements;

namespace WorldBuilder.Plugins.Themes
{
    /// <summary>
    /// Applies the custom UI theme to the documents.
    /// </summary>
    public interface IUIThemeLoader
    {
        void ApplyCustomTheme(UIDocument target);
        void DontAllowThemeSelection();
    }
}
