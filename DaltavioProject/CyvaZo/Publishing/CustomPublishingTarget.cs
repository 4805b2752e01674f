/*
 * Marks targets owned by the custom publishing plugin; adds no members.
 */
namespace CyvaZo.Publishing
{
    public class CustomPublishingTarget : WorldBuilder.Publishing.PublishingTarget
    {
    }
}
