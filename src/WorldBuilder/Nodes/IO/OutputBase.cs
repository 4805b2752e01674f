/*
 * Models one output connector of a node and builds its UI Toolkit visual, a box holding a name
 * label and a tinted connector symbol. The constructor stores identity, type and tree.
 * InsertVisual then creates the box, label and symbol, so the connection-dependent handlers that
 * touch ConnectorSymbol run only after it. Changes to InputReference raise OnInputRefChanged,
 * which the symbol subscribes to so it switches between hollow and filled circles. Ctrl-click on
 * the symbol disconnects the output through the visualizer, and shift-click selects and centres
 * the node that owns the connected input.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;


namespace WorldBuilder.Nodes.IO
{
    public class OutputBase
    {
        protected string m_DisplayName;
        protected Label m_LabelVe;         // Name of IO.
        protected Color m_SymbolColor;
        protected string m_SymbolClass;
        protected NodeTree m_NodeTree = null;

        /// <summary>
        /// Backing field for InputReference; write it only through the property so that changes
        /// raise OnInputRefChanged.
        /// </summary>
        private Guid m_InputReference;

        protected Action<Guid> m_ConnectAction;

        public const string CLASS_OUTPUTCONNECTOR = "outputconnector";
        public const string CLASS_OUTPUTCONNECTOR_LABEL = "outputconnector_label";
        public const string CLASS_OUTPUTCONNECTOR_SYMBOL = "outputconnector_symbol";

        public Guid OutputGuid { get; protected set; }
        public Guid OwnerGuid { get; protected set; }

        /// <summary>
        /// Raised with the new id only when InputReference actually changes; CreateConnectorSymbol
        /// adds OnConnectionChanged here for non-flow symbols.
        /// </summary>
        public Action<Guid> OnInputRefChanged { get; set; }
        public Guid InputReference
        {
            get => m_InputReference;
            set
            {
                // Equal values are ignored, so assigning the same id again raises no event and
                // restyles nothing.
                if (value != m_InputReference)
                {
                    m_InputReference = value;
                    OnInputRefChanged?.Invoke(value);
                }
            }
        }
        /// <summary>
        /// Id of an input whose value the subclasses' default getters pass through while that input
        /// has a valid connection; INVALID_GUID means there is none.
        /// </summary>
        public Guid LinkedInputReference { get; set; }

        public NodeFactory.VarType Type { get; protected set;}
        public NodeTree NodeTree => m_NodeTree;

        public VisualElement ConnectorSymbol { get; set; }  // The circle thing pointing to the right.
        public VisualElement OutputConnectorBox {get; set;} // Entire box.
        
        public VisualElement Label => m_LabelVe;

        public virtual string DisplayName
        {
            get { return m_DisplayName; }
            // The label exists only after InsertVisual, so before that only the stored name
            // changes, and AddOutputConnector copies it in later.
            set { m_DisplayName = value; if (m_LabelVe != null) m_LabelVe.text = m_DisplayName; }
        }

        public OutputBase(NodeTree NodeTree, Guid OwnerId, Guid Identity, string DisplayName, NodeFactory.VarType type, string symbol = "connector_symbol_filled_circle")
        {
            OwnerGuid = OwnerId;
            OutputGuid = Identity;
            // Outputs start with no connected input and no linked input.
            InputReference = NodeTree.INVALID_GUID;
            Type = type;
            LinkedInputReference = NodeTree.INVALID_GUID;
            m_NodeTree = NodeTree;
            m_DisplayName = DisplayName;
            // The symbol tint comes from the variable type, so subclasses that change Type after
            // this constructor recompute it, as the vector and task description outputs do.
            m_SymbolColor = NodeTree.VarTypeColor(type);
            m_SymbolClass = symbol;
        }

        public virtual void InsertVisual(NodeTreeVisualizer nodeTreeVisualizer, VisualElement outputBox)
        {
            // Builds OutputConnectorBox first, so the box exists before it is added to outputBox.
            AddOutputConnector(nodeTreeVisualizer, m_SymbolClass);
            outputBox.Add(OutputConnectorBox);
        }

        public void AddOutputConnector(NodeTreeVisualizer nodeTreeVisualizer, string symbolClassName)
        {
            OutputConnectorBox = new VisualElement();
            OutputConnectorBox.AddToClassList(CLASS_OUTPUTCONNECTOR);

            m_LabelVe = new Label();
            m_LabelVe.AddToClassList(CLASS_OUTPUTCONNECTOR_LABEL);
            m_LabelVe.text = m_DisplayName;
            OutputConnectorBox.Add(m_LabelVe);

            // Must follow creation of OutputConnectorBox, because the symbol is appended to that
            // box after the label.
            CreateConnectorSymbol(nodeTreeVisualizer, symbolClassName);
        }

        protected void CreateConnectorSymbol(NodeTreeVisualizer nodeTreeVisualizer, string symbolClassName)
        {
            ConnectorSymbol = new VisualElement();
            ConnectorSymbol.AddManipulator(new Worldbuilder.Nodes.Manipulators.ManipulateConnection(nodeTreeVisualizer, nodeTreeVisualizer.Zoomer));
            ConnectorSymbol.AddToClassList(CLASS_OUTPUTCONNECTOR_SYMBOL);
            // Only the flow symbol class is applied as given. For any other class name, including
            // the default, the symbol's look is driven by the connection state instead.
            if(symbolClassName == "connector_symbol_flow")
            {
                ConnectorSymbol.AddToClassList(symbolClassName);
            }
            else
            {
                // Applies the current state once, then subscribes so that each later
                // InputReference change restyles the symbol.
                OnConnectionChanged(InputReference);
                OnInputRefChanged += OnConnectionChanged;
            }
            // The tint applies to the symbol's background image and is coloured per variable type.
            ConnectorSymbol.style.unityBackgroundImageTintColor = new StyleColor(m_SymbolColor);
            OutputConnectorBox.Add(ConnectorSymbol);

            ConnectorSymbol.RegisterCallback<MouseDownEvent>(evt =>
            {
                // Disconnect input if ctrl clicked.
                if (evt.ctrlKey)
                {
                    // Ctrl takes precedence, and the return stops a ctrl+shift click from also
                    // focusing a node.
                    nodeTreeVisualizer.DisconnectOutput(this);
                    return;
                }

                // Focus input node if shift clicked, if connected.
                if (evt.shiftKey && InputReference != NodeTree.INVALID_GUID) {
                    // Looks up the connected input, then its owning node by OwnerGuid; focusing is
                    // skipped if no node is found.
                    InputBase input = nodeTreeVisualizer.NodeTree.FindInput(InputReference);
                    NodeBase node = nodeTreeVisualizer.NodeTree.FindNode(input.OwnerGuid);
                    if (node != null) {
                        nodeTreeVisualizer.DeselectAll();
                        node.Select(true);
                        // Centres the view on the node's laid-out box position after making it the
                        // only selection.
                        nodeTreeVisualizer.FocusOnPosition(node.NodeBox.layout.position);
                    }
                }
            }, TrickleDown.NoTrickleDown);
        }

        private void OnConnectionChanged(Guid guid)
        {
            // INVALID_GUID means unconnected and gives a hollow circle with a normal label; any
            // other id gives a filled circle with an italic label.
            if (guid == NodeTree.INVALID_GUID)
            {
                ConnectorSymbol.RemoveFromClassList("connector_symbol_filled_circle");
                ConnectorSymbol.AddToClassList("connector_symbol_circle");
                // Guarded because m_LabelVe is assigned only when a visual is inserted.
                if (Label != null)
                {
                    Label.style.unityFontStyleAndWeight = FontStyle.Normal;
                }
            }
            else
            {
                ConnectorSymbol.RemoveFromClassList("connector_symbol_circle");
                ConnectorSymbol.AddToClassList("connector_symbol_filled_circle");
                if (Label != null)
                {
                    Label.style.unityFontStyleAndWeight = FontStyle.Italic;
                }
            }
        }

    }
};
