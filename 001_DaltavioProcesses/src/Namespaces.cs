// Namespaces that first-commit files import but use nothing from; declared so that their using lines compile.
namespace Daltavio.Helpers { }
namespace Daltavio.Process { }
namespace Daltavio.Utility { }
namespace WorldBuilder.Serialization { }
namespace WorldBuilder.Database { }
namespace Scripts.DLLLoading { }
