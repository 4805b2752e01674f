/*
 * Creates tag widgets: a single UITag attached to a parent when one is given, or a UITagSection
 * built from a set of tags. The inspector variant adds class names to the section's root and text
 * field so it matches other inspector entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Serialization;
using WorldBuilder.Tags;

namespace WorldBuilder.UI
{
    public class UITagFactory
    {
        public IUITag CreateTag(IReferenceProvider referenceProvider, UIButtonFactory buttonFactory, VisualElement parent, string tag)
        {
            // The tag is added to the parent only when one is given; otherwise the caller places
            // Root.
            UITag uiTag = new UITag(referenceProvider, buttonFactory, tag);
            parent?.Add(uiTag.Root);
            return uiTag;
        }

        public IUITagSection CreateTagSection(IReferenceProvider referenceProvider, UIButtonFactory buttonFactory, VisualElement parent, HashSet<string> tags)
        {
            return new UITagSection(referenceProvider, buttonFactory, parent, tags);
        }

        /// <summary>
        /// Same section as CreateTagSection, plus inspector classes on the root and its text field.
        /// </summary>
        public IUITagSection CreateInspectorTagSection(IReferenceProvider referenceProvider, UIButtonFactory buttonFactory, VisualElement parent, HashSet<string> tags)
        {
            var uiTagSection = new UITagSection(referenceProvider, buttonFactory, parent, tags);

            uiTagSection.Root.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);
            uiTagSection.TextField.AddToClassList(INSPECTOR_TEXT_FIELD_STYLE_NAME);

            return uiTagSection;
        }

        private const string INSPECTOR_ENTRY_STYLE_NAME = "data-component-inspector-entry";
        private const string INSPECTOR_TEXT_FIELD_STYLE_NAME = "text-field-inspector";
    }
}
