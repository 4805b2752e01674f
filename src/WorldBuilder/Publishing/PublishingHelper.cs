/*
 * Returns the first IPublishing plugin whose PublishingTargetType equals the target's exact
 * runtime type, or null when none matches; a subclass of the declared type does not match.
 */
using WorldBuilder.Plugins;

namespace WorldBuilder.Publishing
{
    public static class PublishingHelper
    {
        public static IPublishing GetPublishingPluginForPublishingTarget(IReferenceProvider referenceProvider, PublishingTarget target)
        {
            var publishingPlugins = referenceProvider.PluginProvider.GetPlugins<IPublishing>();
            var targetType = target.GetType();
            return publishingPlugins.Find((x) => x.PublishingTargetType == targetType);
        }
    }
}
