using System;
using System.Collections.Generic;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Tags
{
    /// <summary>The tags known in the location: those added in the tag sections and those of the location's objects.</summary>
    public class TagManager
    {
        public static TagManager Instance { get; } = new TagManager();

        private readonly HashSet<string> m_Tags = new HashSet<string>();

        /// <summary>
        /// Checks the merged set, so a tag that only an object carries counts as existing even if
        /// it was never added.
        /// </summary>
        public bool CheckIfTagExists(string tag) => GetAllTags().Contains(tag);

        /// <summary>
        /// Adding a tag twice keeps one copy. The set compares case-sensitively, so "Tree" and
        /// "tree" are two tags, though Search matches both.
        /// </summary>
        public void AddTag(string tag) => m_Tags.Add(tag);

        /// <summary>The known tags containing the term (case-insensitive); all tags for an empty term.</summary>
        public HashSet<string> Search(string term)
        {
            HashSet<string> result = GetAllTags();
            if (!string.IsNullOrEmpty(term))
            {
                // This runs on a fresh copy from GetAllTags, so filtering never removes anything
                // from m_Tags.
                result.RemoveWhere(tag => tag.IndexOf(term, StringComparison.OrdinalIgnoreCase) < 0);
            }
            return result;
        }

        private HashSet<string> GetAllTags()
        {
            // Copied so callers can change the result without touching the added tags.
            HashSet<string> tags = new HashSet<string>(m_Tags);
            if (ObjectManager.Instance != null)
            {
                foreach (ObjectIdentifierData objectIdentifierData in ObjectManager.Instance.Objects)
                {
                    // Null entries are skipped, and a tag shared by several objects appears once.
                    if (objectIdentifierData != null)
                        tags.UnionWith(objectIdentifierData.Tags);
                }
            }
            return tags;
        }
    }
}
