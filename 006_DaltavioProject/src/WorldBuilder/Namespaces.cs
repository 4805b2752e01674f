// Namespaces that plugin files import but use nothing from; declared so that their using lines compile.
namespace WorldBuilder.Core.Signals { }
