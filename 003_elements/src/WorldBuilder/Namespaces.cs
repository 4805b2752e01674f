// Namespaces that first-commit files import but use nothing from; declared so that their using lines compile.
namespace WorldBuilder.DataSetting { }
