/*
 * Builds an editable tag list for one object: removable chips for the tags in a set supplied by
 * the caller, a text field with an add button, and a hidden suggestion list fed by the global
 * TagManager search. The set is stored by reference, so adding or removing a chip changes the
 * caller's set directly. Typing refreshes the suggestions. Enter or the add button registers the
 * tag globally if it is new, then assigns it unless a case-insensitive match is already assigned.
 */
using System.Collections.Generic;
using WorldBuilder.Plugins;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Tags;

namespace WorldBuilder.UI
{
    public class UITagSection : IUITagSection
    {
        // USS styles
        private const string INPUT_FIELD_CONTAINER_STYLE_NAME = "tag-section-text-field-container";
        private const string TEXT_FIELD_FANCY_STYLE = "text-field-fancy";
        private const string SUGGESTIONS_SCROLL_VIEW_STYLE_NAME = "tag-section-suggestions-scroll-view";
        private const string SUGGESTIONS_BUTTON_STYLE_NAME = "tag-section-suggestions-button";
        private const string ASSIGNED_TAGS_CONTAINER_STYLE_NAME = "tag-section-assigned-tags-container";
        private const string ASSIGNED_TAGS_CONTAINER_NON_EMPTY_STYLE_NAME = "tag-section-assigned-tags-container__non-empty";
        private const string ADD_TAGS_BUTTON_STYLE_NAME = "tag-section-add-tags-button";

        private IReferenceProvider m_ReferenceProvider;

        private UIButtonFactory m_ButtonFactory;

        /// <summary>
        /// The caller's set of assigned tags, changed in place by AddTag and by the chips' remove
        /// buttons.
        /// </summary>
        private HashSet<string> m_Tags;

        private VisualElement m_Root;
        public VisualElement Root { get { return m_Root; } }

        private VisualElement m_AssignedTagsContainer;

        private VisualElement m_InputFieldContainer;

        private ScrollView m_SuggestionsScrollView;

        private TextField m_TextField;
        public TextField TextField => m_TextField;

        /// <summary>
        /// Each setup step appends to the root, so their order fixes the visual order: assigned
        /// tags, input row, suggestions. The root is attached only when a parent is given;
        /// otherwise the caller must add Root itself.
        /// </summary>
        public UITagSection(IReferenceProvider referenceProvider, UIButtonFactory buttonFactory, VisualElement parent, HashSet<string> tags)
        {
            m_ReferenceProvider = referenceProvider;
            m_ButtonFactory = buttonFactory;
            m_Tags = tags;

            // Root
            m_Root = new VisualElement();
            m_Root.name = "UITagSection";

            SetupAssignedTagsContainer();
            SetupInputField();
            SetupSuggestionsScrollView();

            parent?.Add(m_Root);
        }

        private void SetupAssignedTagsContainer()
        {
            m_AssignedTagsContainer = new VisualElement();
            m_AssignedTagsContainer.name = "AssignedTagsContainer";
            m_AssignedTagsContainer.AddToClassList(ASSIGNED_TAGS_CONTAINER_STYLE_NAME);

            foreach (var tag in m_Tags)
            {
                var uiTag = new UITag(m_ReferenceProvider, m_ButtonFactory, tag);
                // Each chip's remove action captures its own chip and tag so it can take both out
                // of the set and the container.
                uiTag.AddOnButtonClickAction(() => RemoveTagFromAssignedTagsContainer(uiTag, tag));
                m_AssignedTagsContainer.Add(uiTag.Root);
            }

            // The non-empty class is added only when there is at least one tag; the add and remove
            // helpers keep it in step afterwards.
            if (m_Tags != null && m_Tags.Count > 0)
                m_AssignedTagsContainer.AddToClassList(ASSIGNED_TAGS_CONTAINER_NON_EMPTY_STYLE_NAME);

            m_Root.Add(m_AssignedTagsContainer);
        }

        private void SetupInputField()
        {
            m_InputFieldContainer = new VisualElement();
            m_InputFieldContainer.AddToClassList(TEXT_FIELD_FANCY_STYLE);
            m_InputFieldContainer.AddToClassList(INPUT_FIELD_CONTAINER_STYLE_NAME);
            m_TextField = new TextField();
            m_InputFieldContainer.Add(m_TextField);

            var addButton = m_ButtonFactory.CreateButton(m_InputFieldContainer, "", ButtonStyles.Icon, "", "",
                m_ReferenceProvider.IconProvider.GetIconByName("Add"), null, "");
            addButton.clicked += () =>
            {
                AddTag(m_TextField.value);
            };
            addButton.AddToClassList(ADD_TAGS_BUTTON_STYLE_NAME);

            // Return and keypad Enter both commit the current text, the same as the add button.
            m_TextField.RegisterCallback<KeyDownEvent>(evt =>
            {
                if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)
                {
                    AddTag(m_TextField.value);
                }
            }, TrickleDown.NoTrickleDown);

            // Every value change, including clearing all text, reruns the search and rebuilds the
            // list.
            m_TextField.RegisterValueChangedCallback(evt =>
            {
                UpdateSuggestions(evt.newValue);
            });

            m_Root.Add(m_InputFieldContainer);
        }

        /// <summary>
        /// Empty input is ignored. The tag is registered in TagManager before the duplicate check,
        /// so typing an already assigned tag still makes it known globally. The field is cleared
        /// without notify, so no search runs for it; suggestions are refreshed with an empty term
        /// only after a real addition.
        /// </summary>
        private void AddTag(string tag)
        {
            if (string.IsNullOrEmpty(tag))
                return;

            if (!TagManager.Instance.CheckIfTagExists(tag))
                TagManager.Instance.AddTag(tag);
            
            // The tag is already added
            if (IsTagAssignedToTheObject(tag))
            {
                m_TextField.SetValueWithoutNotify("");
                return;
            }

            m_Tags.Add(tag);
            AddTagToAssignedTagsContainer(tag);
            m_TextField.SetValueWithoutNotify("");

            UpdateSuggestions("");
        }

        private bool IsTagAssignedToTheObject(string tag)
        {
            // Comparison ignores case: with "Tree" assigned, "tree" or "TREE" counts as already
            // assigned and is not added again.
            tag = tag.ToLower();

            foreach (var t in m_Tags)
            {
                if (tag == t.ToLower())
                    return true;
            }

            return false;
        }

        private void SetupSuggestionsScrollView()
        {
            m_SuggestionsScrollView = new ScrollView();
            m_SuggestionsScrollView.AddToClassList(SUGGESTIONS_SCROLL_VIEW_STYLE_NAME);
            m_SuggestionsScrollView.verticalScrollerVisibility = ScrollerVisibility.Auto;
            m_SuggestionsScrollView.horizontalScrollerVisibility = ScrollerVisibility.Auto;
            m_SuggestionsScrollView.style.display = DisplayStyle.None;
            m_Root.Add(m_SuggestionsScrollView);
        }

        private void UpdateSuggestions(string searchTerm)
        {
            HashSet<string> suggestions = TagManager.Instance.Search(searchTerm);
            m_SuggestionsScrollView.Clear();
            // Suggestions already in the assigned set are skipped by the set's Contains check;
            // only the rest become buttons and are counted.
            HashSet<string> assignedTags = m_Tags;
            int suggestionsCount = 0;
            foreach (var suggestion in suggestions)
            {
                if (!assignedTags.Contains(suggestion))
                {
                    var button = m_ButtonFactory.CreateButton(m_SuggestionsScrollView, suggestion, ButtonStyles.ListEntry, "", "", null, null, "");
                    button.AddToClassList(SUGGESTIONS_BUTTON_STYLE_NAME);
                    button.clicked += () =>
                    {
                        OnSuggestionButtonClicked(suggestion);
                    };
                    suggestionsCount++;
                }
            }
            // Moves the list to the input container's transform position and shows it only when at
            // least one button was created.
            m_SuggestionsScrollView.transform.position = m_InputFieldContainer.transform.position;
            m_SuggestionsScrollView.style.display = suggestionsCount == 0 ? DisplayStyle.None : DisplayStyle.Flex;
        }

        /// <summary>
        /// Fills the field without notify so no new search runs, then hides the list; the tag is
        /// assigned only once the user confirms with Enter or the add button.
        /// </summary>
        private void OnSuggestionButtonClicked(string tag)
        {
            m_TextField.SetValueWithoutNotify(tag);
            m_TextField.Focus();
            m_SuggestionsScrollView.style.display = DisplayStyle.None;
        }

        private void AddTagToAssignedTagsContainer(string tag)
        {
            var uiTag = new UITag(m_ReferenceProvider, m_ButtonFactory, tag);
            uiTag.AddOnButtonClickAction(() => RemoveTagFromAssignedTagsContainer(uiTag, tag));
            m_AssignedTagsContainer.Add(uiTag.Root);
            m_AssignedTagsContainer.AddToClassList(ASSIGNED_TAGS_CONTAINER_NON_EMPTY_STYLE_NAME);
        }

        /// <summary>
        /// Removes the tag from the shared set and its chip from the container, and drops the
        /// non-empty class once the set is empty.
        /// </summary>
        private void RemoveTagFromAssignedTagsContainer(UITag uiTag, string tag)
        {
            m_Tags.Remove(tag);
            m_AssignedTagsContainer.Remove(uiTag.Root);
            if (m_Tags.Count == 0)
                m_AssignedTagsContainer.RemoveFromClassList(ASSIGNED_TAGS_CONTAINER_NON_EMPTY_STYLE_NAME);
        }
    }

}
