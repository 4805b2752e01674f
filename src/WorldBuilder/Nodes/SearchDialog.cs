/*
 * Unity component that drives the node search popup. Init finds the search box, text field and
 * list view in the UIDocument and wires the keyboard, drag and text-change handlers. Each text
 * change rebuilds the list from NodeFactory.FilterTitles. Selecting an entry creates that node and
 * connects it to the dragged-from port when a compatible port exists. The node is placed at the
 * anchor set by SetConnectionAnchor, and the dialog closes one frame later. Init must run first,
 * because the handlers use the elements and the tree it stores.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes
{
    public class SearchDialog : MonoBehaviour
    {
        #region Private Fields

        [SerializeField] private UIDocument m_Document;
        [SerializeField] private StyleSheet m_StyleSheet;

        private const string ENTRY_LABEL_STYLE_NAME = "node-search-dialogue-entry-label";

        /// <summary>
        /// Backing source for the list view, replaced on each filter; OnBindItem indexes into it.
        /// </summary>
        private System.Collections.Generic.List<NodeFactory.ListData> m_SearchList;

        /// <summary>
        /// The last names handled by selection and by choosing, used to ignore a repeat of the same
        /// entry.
        /// </summary>
        private string m_SelectedText = "";
        private string m_DoubleClickedText = "";
        private const string VAR_LIST = "VarList";
        private const string TEXT_FIELD = "TextField";
        private const string LIST_BOX_STYLE = "ListBox";

        private ListView m_ListView;
        private TextField m_TextField;
        private VisualElement m_SearchBox;

        /// <summary>
        /// The port a connection was dragged from; the other side is filled in from the new node
        /// once it is created.
        /// </summary>
        private Nodes.IO.InputBase m_ConnectionInput;
        private Nodes.IO.OutputBase m_ConnectionOutput;

        private Vector2 m_ConnectionAnchor;

        private NodeTree m_NodeTree;
        private NodeTreeVisualizer m_NodeTreeVisualizer;

        #endregion

        #region MonoBehaviour Callbacks

        /// <summary>
        /// Called by the owner rather than by Unity. It must come before SetConnectionAnchor and
        /// filtering, which use the elements looked up here.
        /// </summary>
        public void Init(NodeTreeVisualizer visualizer, NodeTree nodeTree)
        {
            m_NodeTreeVisualizer = visualizer;
            m_NodeTree = nodeTree;

            VisualElement root = m_Document.rootVisualElement;
            root.styleSheets.Add(m_StyleSheet);
            m_SearchBox = root.Q<VisualElement>("SearchBox");
            m_SearchBox.RegisterCallback<KeyDownEvent>(OnKeyDownReceived);
            m_SearchBox.AddManipulator(new Worldbuilder.Nodes.Manipulators.DialogDragger());

            m_TextField = m_SearchBox.Q<TextField>(TEXT_FIELD);
            m_TextField.AddToClassList(TEXT_FIELD);
            m_TextField.RegisterValueChangedCallback(OnValueChangedKey);
            m_TextField.Focus();

            m_ListView = m_SearchBox.Q<ListView>(VAR_LIST);
            m_ListView.AddToClassList(LIST_BOX_STYLE);
            m_ListView.AddToClassList("node-search-list");
            m_ListView.fixedItemHeight = 30;
        }

        /// <summary>
        /// Removes the key and text handlers that Init registered.
        /// </summary>
        void OnDisable()
        {
            m_TextField.UnregisterValueChangedCallback(OnValueChangedKey);
            m_SearchBox.UnregisterCallback<KeyDownEvent>(OnKeyDownReceived);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The original string goes to FilterTitles. Each entry is stored as a Flow item carrying
        /// the factory's create data, which OnSelectionChanged later passes back to CreateNode.
        /// </summary>
        public void ApplyFilterToListView(string filterString)
        {
            var filterValue = filterString.ToLower();
            m_SearchList = new System.Collections.Generic.List<NodeFactory.ListData>();
            m_ListView.Clear();

            var filteredList = m_NodeTree.NodeFactory.FilterTitles(filterString);
            foreach (var item in filteredList)
            {
                m_SearchList.Add(new NodeFactory.ListData() { Name = item.name, VarType = NodeFactory.VarType.Flow, Context = item.context, create = item.create });
            }

            m_ListView.makeItem = OnMakeItem;
            m_ListView.bindItem = OnBindItem;
            m_ListView.itemsSource = m_SearchList;
            m_ListView.itemsChosen += OnSelectItem;
            m_ListView.selectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// The anchor places the box through its left and top style, and OnSelectionChanged later
        /// converts it to node space as the new node's position.
        /// </summary>
        public void SetConnectionAnchor(Nodes.IO.InputBase input, Nodes.IO.OutputBase output, Vector2 anchor)
        {
            m_ConnectionInput = input;
            m_ConnectionOutput = output;
            m_ConnectionAnchor = anchor;

            m_SearchBox.style.left = m_ConnectionAnchor.x;
            m_SearchBox.style.top = m_ConnectionAnchor.y;
        }

        #endregion

        #region Event Callbacks

        /// <summary>
        /// Each keystroke rebuilds the list from scratch.
        /// </summary>
        private void OnValueChangedKey(ChangeEvent<string> e)
        {
            ApplyFilterToListView(e.newValue);
        }

        /// <summary>
        /// Only copies the chosen name into the text field, without notification, so the filter
        /// does not rerun and the list keeps its entries.
        /// </summary>
        private void OnSelectItem(System.Collections.Generic.IEnumerable<object> selectedItems)
        {
            NodeFactory.ListData item = selectedItems.First() as NodeFactory.ListData;
            if (item.Name == m_DoubleClickedText)
            {
                return;
            }

            m_TextField.SetValueWithoutNotify(item.Name);
            m_DoubleClickedText = item.Name;
            Debug.Log($"OnSelectItem({item.Name})");
        }

        private VisualElement OnMakeItem()
        {
            return new VisualElement();
        }

        /// <summary>
        /// List rows are recycled, so each bind rebuilds the label for the item at that index.
        /// </summary>
        private void OnBindItem(VisualElement element, int index)
        {
            // Clear previous bindings.
            element.Clear();

            Label label = new Label();
            label.AddToClassList(ENTRY_LABEL_STYLE_NAME);
            label.text = m_SearchList[index].Name;

            element.Add(label);
        }

        /// <summary>
        /// Enter is stopped here so it does not travel beyond the search box; Escape and other keys
        /// are not handled.
        /// </summary>
        private void OnKeyDownReceived(KeyDownEvent e)
        {
            switch (e.keyCode)
            {
                case KeyCode.Escape:
                    break;                
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    e.StopPropagation();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// The node is created on selection itself. An entry whose name matches the last selection
        /// is ignored, so repeated selection events for the same item do not create duplicate
        /// nodes.
        /// </summary>
        private void OnSelectionChanged(System.Collections.Generic.IEnumerable<object> selectedItems)
        {
            NodeFactory.ListData item = selectedItems.First() as NodeFactory.ListData;

            if (item == null || item.Name == m_SelectedText)
            {
                return;
            }

            m_TextField.SetValueWithoutNotify(item.Name);
            m_SelectedText = item.Name;

            // If the factory returns null, the dialog closes without placing anything.
            NodeBase node = m_NodeTree.NodeFactory.CreateNode(m_NodeTree, item.create);

            if (node == null)
            {
                m_NodeTreeVisualizer.CloseSearchDialog();
                return;
            }

            ImportExportNode importExportNode = node as ImportExportNode;
            if (importExportNode != null)
            {
                HandleIoNode(importExportNode);                
            }
            else if (node is GroupNode groupNode)
            {
                HandleGroupNode(groupNode);
            }
            else
            {
                // Fills the missing side from the new node. Dragging from a Float input, for
                // example, picks the node's first Float output; if there is none, FirstOrDefault
                // leaves that side null and no connection is made.
                if (m_ConnectionInput != null && m_ConnectionOutput == null)
                {
                    System.Collections.Generic.List<IO.OutputBase> compatibleOutputs = node.FindOutputsOfType(m_ConnectionInput.Type);
                    m_ConnectionOutput = compatibleOutputs.FirstOrDefault();
                }

                if (m_ConnectionInput == null && m_ConnectionOutput != null)
                {
                    System.Collections.Generic.List<IO.InputBase> compatibleInputs = node.FindInputsOfType(m_ConnectionOutput.Type);
                    m_ConnectionInput = compatibleInputs.FirstOrDefault();
                }

                if (m_ConnectionInput != null && m_ConnectionOutput != null)
                {
                    m_ConnectionInput.TryConnectTo(m_ConnectionOutput, false);
                }
            }

            // The world-space anchor is converted into node-space coordinates for placing the
            // node.
            Vector2 releasePosition = m_NodeTreeVisualizer.Nodespace.WorldToLocal(m_ConnectionAnchor);
            m_NodeTreeVisualizer.Visualize(node, releasePosition);
            
            StartCoroutine(DelayedMoveCoroutine(node));
        }

        /// <summary>
        /// Import/export nodes build their port from the dragged one. A dragged input makes the
        /// node a setter that returns its output; otherwise a dragged output makes it a getter that
        /// returns its input. When both are set, the input side is used.
        /// </summary>
        private void HandleIoNode(ImportExportNode ioNode)
        {
            if( m_ConnectionInput != null)
            {
                m_ConnectionOutput = ioNode.InitAsSetter(m_ConnectionInput, System.Guid.NewGuid());
            }
            else if (m_ConnectionOutput != null) 
            {
                m_ConnectionInput = ioNode.InitAsGetter(m_ConnectionOutput, System.Guid.NewGuid());
            }

            if (m_ConnectionInput != null && m_ConnectionOutput != null)
            {
                m_ConnectionInput.TryConnectTo(m_ConnectionOutput, false);
            }
        }
        
        private void HandleGroupNode(GroupNode groupNode)
        {
            groupNode.TryCreateGroup();
        }

        #endregion

        #region Coroutines

        /// <summary>
        /// Yielding null resumes on the next frame, after the node has been visualized. The tree's
        /// IO is then compiled, the view redrawn and the new node left as the only selection before
        /// the dialog closes.
        /// </summary>
        private System.Collections.IEnumerator DelayedMoveCoroutine(NodeBase node) 
        {
            yield return null;

            m_NodeTreeVisualizer.NodeTree.CompileIO();
            m_NodeTreeVisualizer.ForceRedraw();
            m_NodeTreeVisualizer.DeselectAll();
            node.Select(true);
            // The zero move acts only on the new node, since every other node was just deselected.
            m_NodeTreeVisualizer.DeltaMoveSelection(new Vector2(0, 0));

            m_NodeTreeVisualizer.CloseSearchDialog();
        }

        #endregion   
    }
}
