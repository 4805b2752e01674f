using System.Collections.Generic;

namespace WorldBuilder.Misc
{
    /// <summary>Comparisons of tag sets (snap field rules).</summary>
    public static class TagsUtility
    {
        public static bool IsEqual(HashSet<string> tags, HashSet<string> otherTags) => tags.SetEquals(otherTags);

        public static bool HasOverlap(HashSet<string> tags, HashSet<string> otherTags) => tags.Overlaps(otherTags);

        /// <summary>True if every tag of the first set is in the other set.</summary>
        public static bool IsContainedIn(HashSet<string> tags, HashSet<string> otherTags) => tags.IsSubsetOf(otherTags);
    }
}
