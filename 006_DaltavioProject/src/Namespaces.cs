// Namespaces that the plugin's files import but use nothing from; declared so that their using lines compile.
namespace WorldBuilder.Serialization { }
namespace WorldBuilder.Vectors { }
namespace Daltavio.Unity.UIHelpers { }
