// Namespaces that the CALRINOR files import but use nothing from (the process types they use are Daltavio.Processes);
// declared so that their using lines compile.
namespace Nuro { }
namespace Nuro.Web { }
namespace Nuro.Platform.Common { }
namespace CyvaZo.AssetManagement { }
namespace CyvaZo.Common { }
namespace WorldBuilder.Utillity { }
namespace WorldBuilder.Architecture { }
namespace WorldBuilder.Plugins.DesignTimePrefabs { }
namespace WorldBuilder.Plugins.Project { }
namespace WorldBuilder.Core.Projects { }
