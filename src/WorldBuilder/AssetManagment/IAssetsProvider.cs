namespace WorldBuilder.AssetManagment
{
    /// <summary>A plugin that adds assets to the asset database.</summary>
    public interface IAssetsProvider
    {
        /// <summary>The provider's name (a plugin's full type name).</summary>
        string Name();

        /// <summary>
        /// Called to make the provider add its assets to the database again.
        /// </summary>
        void Refresh();
    }

    public interface IAssetsProviderManager
    {
        System.Collections.Generic.List<IAssetsProvider> AssetProviders { get; }
    }
}
