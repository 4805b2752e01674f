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
