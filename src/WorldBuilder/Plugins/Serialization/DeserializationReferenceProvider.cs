namespace WorldBuilder.Plugins.Serialization
{
    /// <summary>
    /// The reference provider of a scene that loads a location from its files (found with FindObjectOfType): it hands the
    /// asset loaders the asset importer, and LocationSerializer hands it to the logic as the IReferenceProvider.
    /// </summary>
    public class DeserializationReferenceProvider : ReferenceProvider
    {
    }
}
