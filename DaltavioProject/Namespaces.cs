// Namespaces that the plugin's files import but use nothing from; declared so that their using lines compile.
namespace WorldBuilder.Serialization { }
namespace WorldBuilder.Vectors { }
namespace Daltavio.Unity.UIHelpers { }
namespace WorldBuilder.Modules { }
namespace WorldBuilder.Core.Systems { }
namespace WorldBuilder.Core.Experience { }
namespace WorldBuilder.Processes { }
namespace WorldBuilder.RunTest.Helper { }
namespace WorldBuilder.Plugins.UIManagement { }
namespace WorldBuilder.Plugins.UI.UIInspectorEntries { }
namespace CyvaZo.Components { }
namespace WorldBuilder.Core.Signals { }
