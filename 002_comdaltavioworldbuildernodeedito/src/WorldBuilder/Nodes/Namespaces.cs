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
