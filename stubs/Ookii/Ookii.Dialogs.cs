// Stand-in for Ookii.Dialogs (see README "Stand-ins"): SpecialAssetsProvider imports the namespace and uses nothing of it.
namespace Ookii.Dialogs
{
}
