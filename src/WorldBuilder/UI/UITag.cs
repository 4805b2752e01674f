/*
 * Builds a tag element: a styled container holding the tag text as a label, plus an icon-only
 * button from the button factory using an icon looked up by name. Callers attach the button's
 * behaviour with AddOnButtonClickAction; each call adds another handler.
 */
using System;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class UITag : IUITag
    {
        private const string LABELS_CONTAINER_STYLE_NAME = "tag-label-container";

        private VisualElement m_Root;

        private Button m_RemoveTagButton;

        public VisualElement Root { get { return m_Root; } }

        public UITag(IReferenceProvider referenceProvider, UIButtonFactory buttonFactory, string tag)
        {
            VisualElement container = new VisualElement();
            container.name = "tagLabelContainer";
            container.AddToClassList(LABELS_CONTAINER_STYLE_NAME);

            Label label = new Label(tag);
            container.Add(label);

            // The three string arguments are empty and the style is WithIcon, so the button shows
            // only the icon.
            m_RemoveTagButton = buttonFactory.CreateButton(container, "", ButtonStyles.WithIcon, "", "",
                referenceProvider.IconProvider.GetIconByName("Close3"));

            m_Root = container;
        }

        public void AddOnButtonClickAction(Action onClickButton)
        {
            m_RemoveTagButton.clicked += onClickButton;
        }
    }
}
