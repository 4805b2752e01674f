namespace WorldBuilder.Plugins
{
    /// <summary>A plugin that brings a theme (a ThemeStyleSheet in Resources/CustomThemes).</summary>
    public interface ITheme
    {
        string ThemeName { get; }
    }
}
