namespace WorldBuilder.Plugins.Serialization
{
    /// <summary>
    /// The reference provider of a scene that loads a location from its files (found with FindObjectOfType);
    /// it hands the same references to the logic and the asset loaders as the builder's ReferenceProvider.
    /// </summary>
    public class DeserializationReferenceProvider : ReferenceProvider
    {
    }
}
