// Imported by UIProjectsScreenController and UISideBarController; nothing in them is used.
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
