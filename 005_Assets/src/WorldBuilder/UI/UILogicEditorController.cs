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
            }
            else
            {
                m_NodeTreeVisualizer.HidePage();
                m_LogicRunner.OnLogicEditorClosed();
            }
        }
    }
}
