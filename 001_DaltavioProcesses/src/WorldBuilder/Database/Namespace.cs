// A namespace that AssetImport imports but uses nothing from; declared so that its using line compiles.
namespace WorldBuilder.Database { }
