// Namespaces that the CALRINOR files import but use nothing from (the process types they use are Daltavio.Processes);
// declared so that their using lines compile.
namespace Nuro { }
namespace Nuro.Web { }
namespace Nuro.Platform.Common { }
namespace CyvaZo.AssetManagement { }
