// A namespace that AssetImport imports but uses nothing from; a namespace exists only with a type in it.
namespace WorldBuilder.Database
{
    internal static class NamespaceMarker
    {
    }
}
