using System;

namespace WorldBuilder.Nodes
{
    /// <summary>The category path (e.g. "Operations\\Float") a node class is listed under.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentCategoryAttribute : Attribute
    {
        public string CategoryPath { get; }

        /// <summary>
        /// The path is stored exactly as given; nothing here checks it.
        /// </summary>
        public ComponentCategoryAttribute(string categoryPath)
        {
            CategoryPath = categoryPath;
        }
    }
}
