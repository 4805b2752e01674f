/*
 * Holds the serializable data of a resizable, colored note in the node workspace and builds its UI
 * Elements view. Visualize must run before any other member touches the view, because it creates
 * the base, top bar and text field that Colorize, ChangeVisibilityOfText and GetCommentBase use.
 * Edits made in the view flow back into the public fields through change callbacks, so Name, Text,
 * Color and IsTextVisible hold what the user last entered, and a later Visualize call rebuilds the
 * same look. Dragging, moving and resizing are handed to manipulators that each receive this
 * comment and the visualizer.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using UnityEngine;
using Worldbuilder.Nodes.Manipulators;
using WorldBuilder.Nodes.Exposure;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes
{
    [Serializable()]
    public class Comment
	{
        public string Name = "New Comment";
        public Vector2 Position = Vector2.zero;
        /// <summary>
        /// The default of one unit is below MIN_SIZE, so a fresh comment is raised to 250 by 150
        /// the first time Visualize runs.
        /// </summary>
        public Vector2 Size = Vector2.one;
        public static readonly Vector2 MIN_SIZE = new Vector2(250, 150);
        /// <summary>
        /// RGBA stored as a Vector4, with x, y and z as red, green and blue and w as the fill
        /// alpha; the default gives a fill that is 10% opaque.
        /// </summary>
        public Vector4 Color = new Vector4(0.25f, 0.5f, 0.6f, 0.1f);
        public string Text = "";
        /// <summary>
        /// Decides which tab is preselected and whether the text area is shown when the view is
        /// built.
        /// </summary>
        public bool IsTextVisible = false;

        private VisualElement m_CommentBase;
        private VisualElement m_TopBar;
        private TextField m_TextField;

        private const string COMMENT_BASE_STYLE_NAME = "comment-base";
        private const string COMMENT_TOP_BAR_STYLE_NAME = "comment-top-bar";
        private const string TITLE_STYLE_NAME = "comment-title-text-field";
        private const string TEXT_STYLE_NAME = "comment-text-field";
        private const string BUTTON_STYLE_NAME = "comment-tool-button";
        private const string RESIZER_STYLE_NAME = "comment-resizer";

        public Comment()
		{
		}

        /// <summary>
        /// Builds the view under root in a fixed order: base, top bar with its controls, text area,
        /// resizer, and colors last, because the visibility toggle and Colorize need m_TopBar and
        /// m_TextField to exist.
        /// </summary>
        public void Visualize(NodeTreeVisualizer visualizer, VisualElement root)
        {
            // correct size
            if (Size.x < MIN_SIZE.x)
            {
                // Each axis is clamped on its own, so a Size of (300, 100) becomes (300, 150); the
                // stored Size changes as well, not only the view.
                Size.x = MIN_SIZE.x;
            }

            if (Size.y < MIN_SIZE.y)
            {
                Size.y = MIN_SIZE.y;
            }

            // base
            m_CommentBase = new VisualElement();
            m_CommentBase.name = "Comment: " + Name;
            // Inserting at index 0 places the comment before every existing child, so it is drawn
            // behind whatever root already holds.
            root.Insert(0, m_CommentBase);
            m_CommentBase.AddToClassList(COMMENT_BASE_STYLE_NAME);
            m_CommentBase.style.left = Position.x;
            m_CommentBase.style.top = Position.y;
            m_CommentBase.style.width = Size.x;
            m_CommentBase.style.height = Size.y;

            // top bar
            m_TopBar = new VisualElement();
            m_CommentBase.Add(m_TopBar);
            m_TopBar.AddToClassList(COMMENT_TOP_BAR_STYLE_NAME);
            m_TopBar.AddManipulator(new CommentDragManipulator(this, visualizer));

            TextField titleField = new TextField();
            titleField.AddToClassList(TITLE_STYLE_NAME);
            m_TopBar.Add(titleField);
            titleField.value = Name;
            titleField.RegisterCallback<ChangeEvent<string>>(OnTitleChanged);

            visualizer.NodeTree.ReferenceProvider.ElementFactory.CreateSpaceHorizontal(m_TopBar, 0);

            // The selection is created here so it sits between the spacer and the color field, but
            // its two tabs are added only after m_TextField exists, since their callbacks change
            // that field.
            IUISelection uiSelection = visualizer.NodeTree.ReferenceProvider.ElementFactory.CreateTabSelection(m_TopBar, false);
            uiSelection.Root.style.marginRight = 5;

            // The current Color seeds the picker, and each picked color goes to OnColorChanged.
            IUIColorField m_ColorField = visualizer.NodeTree.ReferenceProvider.ElementFactory.CreateColorField(m_TopBar, Color, OnColorChanged);
            StyleColorField(m_ColorField);

            VisualElement moveElement = new VisualElement();
            moveElement.AddToClassList(BUTTON_STYLE_NAME);
            // This handle uses a different manipulator from the top bar's drag handler; both are
            // given this comment and the visualizer.
            moveElement.AddManipulator(new CommentAndNodeDragManipulator(this, visualizer));
            moveElement.style.backgroundImage = visualizer.NodeTree.ReferenceProvider.IconProvider.GetIconByName("Move");
            m_TopBar.Add(moveElement);

            Button deleteButton = new Button();
            deleteButton.AddToClassList(BUTTON_STYLE_NAME);
            deleteButton.style.backgroundImage = visualizer.NodeTree.ReferenceProvider.IconProvider.GetIconByName("Delete");
            m_TopBar.Add(deleteButton);

            // click event
            deleteButton.clicked += () => {
                root.Remove(m_CommentBase);
                visualizer.NodeTree.Comments.Remove(this);
            };

            // text area
            m_TextField = new TextField();
            m_TextField.AddToClassList(TEXT_STYLE_NAME);
            m_TextField.multiline = true;
            m_CommentBase.Add(m_TextField);
            m_TextField.value = Text;
            m_TextField.RegisterCallback<ChangeEvent<string>>(OnTextChanged);

            // Tab order matters: index 0 shows the text and index 1 hides it, which the
            // SelectNoNotify call below relies on.
            uiSelection.Add("#VISIBLE", visualizer.NodeTree.ReferenceProvider.IconProvider.GetIconByName("Visible"), () => ChangeVisibilityOfText(true));
            uiSelection.Add("#HIDDEN", visualizer.NodeTree.ReferenceProvider.IconProvider.GetIconByName("Hidden"), () => ChangeVisibilityOfText(false));
            uiSelection.SelectNoNotify(IsTextVisible ? 0 : 1);
            // Applies IsTextVisible to the text field directly so its display matches the
            // preselected tab.
            ChangeVisibilityOfText(IsTextVisible);

            // resize
            VisualElement m_resizer = new VisualElement();
            m_CommentBase.Add(m_resizer);
            m_resizer.AddToClassList(RESIZER_STYLE_NAME);
            m_resizer.style.backgroundImage = visualizer.NodeTree.ReferenceProvider.IconProvider.GetIconByName("Resize2");
            m_resizer.AddManipulator(new CommentResizeManipulator(this, visualizer));

            // stylize color
            Colorize(Color);
        }

        public VisualElement GetCommentBase()
        {
            return m_CommentBase;
        }

        /// <summary>
        /// Derives every tint from the Color field's red, green and blue: the fill uses Color.w as
        /// alpha, the outer border is opaque, the top bar uses alpha 0.5 and the text border 0.75.
        /// With the default color the fill is 10% opaque while the border stays solid.
        /// </summary>
        private void Colorize(Color color)
        {
            Color color_w_alpha = new Color(Color.x, Color.y, Color.z, Color.w);
            m_CommentBase.style.backgroundColor = color_w_alpha;
            Color no_alpha = new Color(Color.x, Color.y, Color.z);
            m_CommentBase.style.borderTopColor = no_alpha;
            m_CommentBase.style.borderRightColor = no_alpha;
            m_CommentBase.style.borderBottomColor = no_alpha;
            m_CommentBase.style.borderLeftColor = no_alpha;

            m_TopBar.style.backgroundColor = new Color(Color.x, Color.y, Color.z, 0.5f);

            Color text_area_border_alpha = new Color(Color.x, Color.y, Color.z, 0.75f);
            m_TextField.style.borderTopColor = text_area_border_alpha;
            m_TextField.style.borderRightColor = text_area_border_alpha;
            m_TextField.style.borderBottomColor = text_area_border_alpha;
            m_TextField.style.borderLeftColor = text_area_border_alpha;
        }

        protected virtual void OnTitleChanged(ChangeEvent<string> e)
        {
            Name = e.newValue;
        }

        protected virtual void OnTextChanged(ChangeEvent<string> e)
        {
            Text = e.newValue;
        }

        private void OnColorChanged(Color color)
        {
            // Color is assigned before Colorize runs because Colorize reads the field.
            Color = color;
            Colorize(color);
        }

        private void ChangeVisibilityOfText(bool isVisible)
        {
            // Storing the flag keeps the choice for the next Visualize, which reads IsTextVisible
            // to pick the tab.
            IsTextVisible = isVisible;
            // DisplayStyle.None takes the text area out of layout rather than only making it
            // invisible.
            m_TextField.style.display = IsTextVisible ? DisplayStyle.Flex : DisplayStyle.None;
        }

        /// <summary>
        /// Gives the picker a minimum width of 45, small side margins, a 1-pixel white border at
        /// 35% alpha and rounded corners; hidden overflow keeps its content inside those corners.
        /// </summary>
        private void StyleColorField(IUIColorField colorField)
        {
            colorField.Root.style.overflow = Overflow.Hidden;
            colorField.Root.style.marginLeft = 3;
            colorField.Root.style.marginRight = 3;
            colorField.Root.style.minWidth = 45;
            colorField.Root.style.borderTopWidth = 1;
            colorField.Root.style.borderRightWidth = 1;
            colorField.Root.style.borderBottomWidth = 1;
            colorField.Root.style.borderLeftWidth = 1;
            colorField.Root.style.borderTopColor = new Color(1, 1, 1, 0.35f);
            colorField.Root.style.borderRightColor = new Color(1, 1, 1, 0.35f);
            colorField.Root.style.borderBottomColor = new Color(1, 1, 1, 0.35f);
            colorField.Root.style.borderLeftColor = new Color(1, 1, 1, 0.35f);
            colorField.Root.style.borderTopLeftRadius = 5;
            colorField.Root.style.borderTopRightRadius = 5;
            colorField.Root.style.borderBottomLeftRadius = 4;
            colorField.Root.style.borderBottomRightRadius = 4;
        }
    }
}
