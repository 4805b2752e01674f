// Namespaces that files import but use nothing from; declared so that their using lines compile.
namespace Daltavio.Helpers { }
namespace Daltavio.Process { }
namespace Daltavio.Utility { }
namespace WorldBuilder.Serialization { }
namespace WorldBuilder.Database { }
namespace Scripts.DLLLoading { }

// Imported by node editor files; nothing in them is used.
namespace WorldBuilder.Graphview
{
}

namespace WorldBuilder.Core.Inventory
{
}

namespace WorldBuilder.Nodes.Exposure
{
}

namespace WorldBuilder.Modes
{
}

namespace WorldBuilder.Player
{
}

namespace WorldBuilder.Utility
{
}

namespace WorldBuilder.DataSetting { }

// Imported by UIProjectsScreenController and UISideBarController (Daltavio.Utils by TestModeManager, Nuro.Managers by
// UIExportPageController); nothing in them is used.
namespace WorldBuilder.Runtime
{
}

namespace WorldBuilder.Core.Nodes
{
}

namespace Daltavio.Nodes
{
}

namespace WorldBuilder.Utils
{
}

namespace Daltavio.Utils
{
}

namespace Nuro.Managers
{
}
