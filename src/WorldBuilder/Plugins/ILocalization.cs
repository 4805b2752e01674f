namespace WorldBuilder.Plugins
{
    /// <summary>A plugin with its own localization files, in this folder beside its library.</summary>
    public interface ILocalization
    {
        string LocalizationFolderName { get; }
    }
}
