using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Nodes;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    /// <summary>The side bar's logic page: opening it shows the loaded location's node tree in the node editor, closing it
    /// hides the editor and keeps the edited logic.</summary>
    public class UILogicEditorController : MonoBehaviour
    {
        [SerializeField] private ReferenceProvider m_ReferenceProvider;
        [SerializeField] private LogicRunner m_LogicRunner;
        [SerializeField] private NodeTreeVisualizer m_NodeTreeVisualizer;

        private const string COMMENT_MODE_TOGGLE_NAME = "CommentModeToggle";

        private bool m_IsOpen;

        public void BuildPage(bool open, VisualElement pageRoot)
        {
            if (open == m_IsOpen)
                return;

            m_IsOpen = open;
            if (open)
            {
                pageRoot.Clear(); // the editor is built anew each time the page opens
                m_NodeTreeVisualizer.BuildPage(m_ReferenceProvider, m_LogicRunner.LocationNodeTree, m_LogicRunner.LocationNodeFile, pageRoot);

                // While the comment mode is on, a rectangle drawn on the workspace becomes a comment; drawing one ends it.
                Toggle commentMode = new Toggle("Comment mode") { name = COMMENT_MODE_TOGGLE_NAME };
                commentMode.RegisterValueChangedCallback(evt => m_NodeTreeVisualizer.ChangeCommentMode(evt.newValue));
                m_NodeTreeVisualizer.Commentator.OnCommentingFinished += () => commentMode.value = false;
                pageRoot.Insert(0, commentMode);
            }
            else
            {
                m_NodeTreeVisualizer.HidePage();
                m_LogicRunner.OnLogicEditorClosed();
            }
        }
    }
}
