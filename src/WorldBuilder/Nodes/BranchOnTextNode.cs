/*
 * Lets a flow node pick one of several named outgoing flows by matching a text input against a
 * list of branch names, falling back to Run() when nothing matches. Each branch is a BranchEntry
 * that ties a name to the Identity of one extra flow output, and the list travels as JSON through
 * GetExtraData and the file constructor. Output 0 is always the Default flow, and branch outputs
 * follow it in the same order as m_BranchList. The editor UI adds branches from a text field and
 * plus button, and removes or reorders them with per-branch buttons; each edit keeps Outputs and
 * m_BranchList in step, and reordering rebuilds the whole node visual.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes;
using Worldbuilder.Nodes.FileIO;
using Worldbuilder.Nodes.Manipulators;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes
{
    public class BranchOnTextNode : NodeBase
    {
        private InputBase m_FlowInput;
        private InputBase m_KeyInput;
        private OutputBase m_DefaultFlowOutput;
        private TextField m_TextField;
        private VisualElement m_TextBackground;
        private Button m_PlusButton;

        /// <summary>
        /// Nothing in this class reads or writes this dictionary.
        /// </summary>
        private Dictionary<Guid, string> m_ConnectorList = new Dictionary<Guid, string>();

        /// <summary>
        /// The order of this list is the order in which InsertVisual draws the branches; each
        /// OutputGuid must match an output in Outputs.
        /// </summary>
        public List<BranchEntry> m_BranchList = new List<BranchEntry>();

        private StyleColor TextWarningColor =>
            new Color(0.98046875f, 0.6875f, 0.6875f);

        /// <summary>
        /// Holds the text input's background color captured in InsertTopBox, so OnValueChanged can
        /// restore it after showing the warning color.
        /// </summary>
        private StyleColor m_TextDefaultColor;

        /// <summary>
        /// Holds the field text with spaces trimmed from both ends, kept by OnValueChanged;
        /// OnPlusButtonClicked uses it as the new branch's name.
        /// </summary>
        private string m_TaskNameInInputField;

        public static string NODE_GUID => "493d95c8-89e1-4508-8945-288cbb938934";
        public static string NODE_CLASS_NAME => "Branch On Text";

        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// Builds a fresh node with no branches: a flow input wired to RunAction, an unconnected
        /// string "text" input and an unconnected Default flow output.
        /// </summary>
        public BranchOnTextNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            m_FlowInput = new InputBase(
                NodeTree: NodeTree,
                OwnerId: nodeInstanceGuid,
                Identity: Guid.NewGuid(),
                DisplayName: "",
                type: NodeFactory.VarType.Flow,
                symbol: SYMBOL_FLOW);

            m_FlowInput.RunAction = new System.Action(RunAction);

            this.Inputs.Add(m_FlowInput);

            m_KeyInput = new InputBase(
                NodeTree: NodeTree,
                OwnerId: nodeInstanceGuid,
                Identity: Guid.NewGuid(),
                DisplayName: "text",
                type: NodeFactory.VarType.String,
                symbol: SYMBOL_CIRCLE);

            m_KeyInput.OutputReference = NodeTree.INVALID_GUID;

            this.Inputs.Add(m_KeyInput);

            m_DefaultFlowOutput = new OutputBase(
                NodeTree: NodeTree,
                OwnerId: nodeInstanceGuid,
                Identity: Guid.NewGuid(),
                DisplayName: "Default",
                type: NodeFactory.VarType.Flow,
                symbol: SYMBOL_FLOW);

            m_DefaultFlowOutput.InputReference = NodeTree.INVALID_GUID;

            this.Outputs.Add(m_DefaultFlowOutput);

            CanEditTitle = true;

        }
        /// <summary>
        /// Rebuilds a saved node, expecting Inputs[0] to be the flow, Inputs[1] the key text and
        /// Outputs[0] the Default flow, with any further outputs being branches.
        /// </summary>
        public BranchOnTextNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            m_FlowInput = new InputBase(
                NodeTree: NodeTree,
                OwnerId: nodeFileEntry.Identity,
                Identity: nodeFileEntry.Inputs[0].Identity,
                DisplayName: "",
                type: NodeFactory.VarType.Flow,
                symbol: SYMBOL_FLOW);
            m_FlowInput.OutputReference = nodeFileEntry.Inputs[0].ConnectionGuid;
            m_FlowInput.RunAction = new System.Action(RunAction);
            this.Inputs.Add(m_FlowInput);

            m_KeyInput = new InputBase(
                NodeTree: NodeTree,
                OwnerId: nodeFileEntry.Identity,
                Identity: nodeFileEntry.Inputs[1].Identity,
                DisplayName: "text",
                type: NodeFactory.VarType.String,
                symbol: SYMBOL_CIRCLE);
            m_KeyInput.OutputReference = nodeFileEntry.Inputs[1].ConnectionGuid;

            this.Inputs.Add(m_KeyInput);

            m_DefaultFlowOutput = new OutputBase(
                NodeTree: NodeTree,
                OwnerId: nodeFileEntry.Identity,
                Identity: nodeFileEntry.Outputs[0].Identity,
                DisplayName: "Default",
                type: NodeFactory.VarType.Flow,
                symbol: SYMBOL_FLOW);
            m_DefaultFlowOutput.InputReference = nodeFileEntry.Outputs[0].ConnectionGuid;
            this.Outputs.Add(m_DefaultFlowOutput);

            CanEditTitle = true;
            Title = nodeFileEntry.Title;
            // Saved outputs from index 1 on are branch outputs; they are created with empty names,
            // and InsertVisual later copies names onto them from m_BranchList.
            for (int i = 1; i < nodeFileEntry.Outputs.Count; i++)
            {
                var entry = nodeFileEntry.Outputs[i];
                var output = new OutputBase(
                    NodeTree: NodeTree,
                    OwnerId: NodeInstanceGuid,
                    Identity: entry.Identity,
                    DisplayName: "",
                    type: NodeFactory.VarType.Flow,
                    symbol: SYMBOL_CIRCLE_FILLED);
                output.InputReference = entry.ConnectionGuid;
                this.Outputs.Add(output);
            }
            if (nodeFileEntry.ExtraDataStringId == NodeTree.INVALID_GUID)
            {
                // no key subitems
                return;
            }
            // The extra data string is the JSON written by GetExtraData, and it replaces the empty
            // list set by the field initializer.
            var dataString = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
            m_BranchList = JsonConvert.DeserializeObject<List<BranchEntry>>(dataString);

        }

        /// <summary>
        /// Draws the base node, adds the name entry row, then redraws every branch in list order
        /// with the custom layout from AddBranchVisual.
        /// </summary>
        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);
            InsertTopBox(root);

            // remove default output + update name from file if it exists:
            var connectors = m_OutputBox.Query(null, "outputconnector").ToList();
            // Starting at 1 keeps the first connector, the Default output, and drops the plain
            // connectors the base drew for branch outputs so they are not shown twice.
            for (var i = 1; i < connectors.Count; i++)
            {
                m_OutputBox.Remove(connectors[i]);
            }

            foreach (var branch in m_BranchList)
            {
                // Branch outputs are looked up through the tree by Guid, so an entry whose output
                // no longer exists is logged and left out of the visual.
                var outputFlow = NodeTree.FindOutput(branch.OutputGuid);
                if (outputFlow is null)
                {
                    Debug.LogWarning($"could not find output for Task {branch.BranchName}!");
                    continue;
                }

                AddBranchVisual(branch.BranchName, outputFlow);
                // The up, down and minus handlers find a branch by this DisplayName, so it must
                // equal the entry's BranchName.
                outputFlow.DisplayName = branch.BranchName;
            }
        }
        private void InsertTopBox(VisualElement root)
        {
            var enterBox = new VisualElement();
            enterBox.AddToClassList("node-editor-enter-task");

            m_PlusButton = new Button();
            m_PlusButton.AddToClassList("node-editor-add-task-button");
            m_PlusButton.style.backgroundImage = NodeTree.ReferenceProvider.IconProvider.GetIconByName("LogicEditorAdd");
            m_PlusButton.clicked += () => { OnPlusButtonClicked(); };
            // Starts disabled because the field starts empty; OnValueChanged enables it only for a
            // usable name.
            m_PlusButton.SetEnabled(false);

            m_TextField = NodeTree.ReferenceProvider.ElementFactory.CreateTextField(null, "", TextFieldStyles.FillLabel);
            m_TextField.delegatesFocus = true;
            m_TextField.style.marginLeft = 2;
            m_TextField[0].style.marginLeft = 0;
            m_TextField.RegisterCallback<ChangeEvent<string>>(OnValueChanged);
            // Pressing Return, or the other key code checked below, adds the branch just as the
            // plus button does.
            m_TextField.RegisterCallback<KeyDownEvent>((ev) =>
            {
                if (ev.keyCode == KeyCode.Return || (int)ev.keyCode == 271)
                {
                    OnPlusButtonClicked();
                }
            });

            // The inner input element is the part whose background is tinted, so its initial color
            // is saved here as the default.
            m_TextBackground = m_TextField.Q("unity-text-input");
            m_TextDefaultColor = m_TextBackground.style.backgroundColor;
            enterBox.Add(m_TextField);

            enterBox.Add(m_PlusButton);

            m_NodeBox.Add(enterBox);
        }

        private void OnPlusButtonClicked()
        {
            // The Return-key callback calls this directly, so this check stops empty or duplicate
            // names from being added while the button is disabled.
            if (m_PlusButton.enabledSelf == false)
            {
                return;
            }

            var taskGuid = Guid.NewGuid();
            var flowOut = new OutputBase(
                NodeTree: NodeTree,
                OwnerId: NodeInstanceGuid,
                Identity: taskGuid,
                DisplayName: m_TaskNameInInputField,
                type: NodeFactory.VarType.Flow,
                symbol: SYMBOL_CIRCLE_FILLED);
            flowOut.InputReference = NodeTree.INVALID_GUID;
            this.Outputs.Add(flowOut);
            // The output is also registered with the tree, which lets NodeTree.FindOutput resolve
            // it by Guid when InsertVisual redraws the node.
            NodeTree.Outputs.Add(flowOut.OutputGuid, flowOut);

            var newKeyEntry = new BranchEntry()
            {
                OutputGuid = taskGuid,
                BranchName = m_TaskNameInInputField,
            };

            m_BranchList.Add(newKeyEntry);

            AddBranchVisual(m_TaskNameInInputField, flowOut);

            m_PlusButton.SetEnabled(false);

            // Setting the value to empty raises a change event, so OnValueChanged runs with an
            // empty name and shows the warning color until new text is typed.
            m_TextField.value = "";
        }

        /// <summary>
        /// Replaces the standard connector content of a branch output with a row of delete, up and
        /// down buttons, the branch name label and a draggable connector symbol, then appends it to
        /// the output box.
        /// </summary>
        private void AddBranchVisual(string taskName, OutputBase flowOut)
        {
            flowOut.AddOutputConnector(m_NodeTreeVisualizer, SYMBOL_FLOW);
            // Clearing the box made by AddOutputConnector lets the custom layout below replace the
            // default connector content.
            flowOut.OutputConnectorBox.Clear();

            var outBox = new VisualElement();
            outBox.AddToClassList("task_output");
            var buttonColumns = new VisualElement();
            buttonColumns.AddToClassList("node-editor-task_output-buttons");

            // minus button
            var minusButton = new Button();
            buttonColumns.Add(minusButton);
            minusButton.AddToClassList("task_minusbutton");
            minusButton.style.backgroundImage = NodeTree.ReferenceProvider.IconProvider.GetIconByName("LogicEditorDelete");
            minusButton.clicked += () => { OnClickedMinusButton(flowOut); };

            var upButton = new Button();
            upButton.AddToClassList("up_button");
            upButton.style.backgroundImage = NodeTree.ReferenceProvider.IconProvider.GetIconByName("LogicEditorUp");
            upButton.clicked += () => { OnClickedUpButton(flowOut); };

            var downButton = new Button();
            downButton.AddToClassList("down_button");
            downButton.style.backgroundImage = NodeTree.ReferenceProvider.IconProvider.GetIconByName("LogicEditorDown");
            downButton.clicked += () => { OnClickedDownButton(flowOut); };

            // up button
            buttonColumns.Add(upButton);

            // down button
            buttonColumns.Add(downButton);


            var branchName = new Label();
            branchName.AddToClassList("task_label");
            branchName.text = taskName;

            outBox.Add(buttonColumns);
            outBox.Add(branchName);

            flowOut.ConnectorSymbol = new VisualElement();
            flowOut.ConnectorSymbol.AddToClassList("outputconnector_symbol");
            flowOut.ConnectorSymbol.AddToClassList(SYMBOL_FLOW);
            // This manipulator lets the user drag a connection from this branch's symbol, the same
            // as from a standard connector.
            flowOut.ConnectorSymbol.AddManipulator(new ManipulateConnection(m_NodeTreeVisualizer, m_NodeTreeVisualizer.Zoomer));

            flowOut.OutputConnectorBox.Add(outBox);
            flowOut.OutputConnectorBox.Add(flowOut.ConnectorSymbol);

            m_OutputBox.Add(flowOut.OutputConnectorBox);
        }

        private void OnClickedDownButton(OutputBase flowOut)
        {
            OnClickedUpDownButton(flowOut, 1);
        }
        private void OnClickedUpButton(OutputBase flowOut)
        {
            OnClickedUpDownButton(flowOut, -1);
        }
        /// <summary>
        /// Moves a branch one place up (direction -1) or down (+1) in both m_BranchList and
        /// Outputs, then rebuilds the node visual so the drawn order matches.
        /// </summary>
        private void OnClickedUpDownButton(OutputBase flowOut, int direction)
        {
            var branchName = flowOut.DisplayName;
            BranchEntry target = null;
            var index = 0;
            // Picks the first entry whose name matches and whose new position lies inside the
            // list. With [a, b, c], moving b down gives index 1, demanded 2 < 3, and the result is
            // [a, c, b]; moving a up gives demanded -1, so nothing matches and the method returns.
            foreach (var branch in m_BranchList)
            {
                int demanded = index + direction;
                if (branch.BranchName == branchName && demanded >= 0 && demanded < m_BranchList.Count)
                {
                    target = branch;
                    break;
                }
                index++;
            }
            if (target is null)
            {
                return;
            }

            m_BranchList.Remove(target);
            m_BranchList.Insert(index + direction, target);

            // Outputs has the Default output at index 0 ahead of the branches, so the branch's own
            // index there is used and shifted by the same direction.
            int outIndex = Outputs.IndexOf(flowOut);
            Outputs.Remove(flowOut);
            Outputs.Insert(outIndex + direction, flowOut);

            // The node box is taken out and drawn again at its current layout position, because
            // InsertVisual is what lays branches out in list order.
            var position = new Vector2(m_NodeBox.layout.x, m_NodeBox.layout.y);
            var parent = m_NodeBox.parent;
            parent.Remove(m_NodeBox);
            InsertVisual(m_NodeTreeVisualizer, parent, position);
            m_NodeTreeVisualizer.ForceRedraw();
        }

        /// <summary>
        /// Deletes a branch: its visual row, its output in Outputs and its first entry in
        /// m_BranchList with the same name.
        /// </summary>
        private void OnClickedMinusButton(OutputBase flowOut)
        {
            var branchName = flowOut.DisplayName;

            flowOut.OutputConnectorBox.parent.Remove(flowOut.OutputConnectorBox);
            Outputs.Remove(flowOut);

            foreach (var branch in m_BranchList)
            {
                if (branch.BranchName != branchName)
                {
                    continue;
                }
                m_BranchList.Remove(branch);
                // Stopping right after Remove is needed, since going on with the foreach after
                // changing the list would throw.
                break;
            }
            m_NodeTreeVisualizer.ForceRedraw();
        }

        /// <summary>
        /// Checks a typed name: after trimming spaces it must be non-empty and BranchNameToIndex
        /// must return -1. With a branch "Open", typing " open " trims to "open", which matches at
        /// index 0, so the field turns the warning color and the plus button is disabled.
        /// </summary>
        private void OnValueChanged(ChangeEvent<string> e)
        {
            m_TaskNameInInputField = e.newValue.Trim(' ');
            if (BranchNameToIndex(m_TaskNameInInputField) == -1 && m_TaskNameInInputField.Length > 0)
            {
                // background color
                m_TextBackground.style.backgroundColor = m_TextDefaultColor;
                m_PlusButton.SetEnabled(true);
                return;
            }
            m_TextBackground.style.backgroundColor = TextWarningColor;
            m_PlusButton.SetEnabled(false);
        }

        /// <summary>
        /// Compares names ignoring case and returns the index of the match. If no branch matches,
        /// "next" gives -2, so OnValueChanged rejects it as a name; any other name gives -1.
        /// </summary>
        private int BranchNameToIndex(string name)
        {
            name = name.ToLower();
            for (int i = 0; i < m_BranchList.Count; i++)
            {
                if (name == m_BranchList[i].BranchName.ToLower())
                {
                    return i;
                }
            }
            if (name == "next")
            {
                return -2;
            }
            return -1;
        }
        /// <summary>
        /// Unlike BranchNameToIndex, this lookup is exact and case-sensitive, so at run time the
        /// input text must match a branch name letter for letter.
        /// </summary>
        private BranchEntry FindBranch(string keyString)
        {
            foreach (var key in m_BranchList)
            {
                if (key.BranchName == keyString)
                {
                    return key;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the branch list as JSON; the file constructor reads it back with JsonConvert.
        /// </summary>
        public override string GetExtraData(NodeFile nodeFile)
        {
            return JsonConvert.SerializeObject(m_BranchList);
        }

        [Serializable]
        public class BranchEntry
        {
            /// <summary>
            /// Matches the Identity of the output that this branch fires.
            /// </summary>
            public Guid OutputGuid;
            public string BranchName;
        }
        public void RunAction()
        {
            if (m_KeyInput.HasValidConnection() == false)
            {
                // this is not possible since this only gets triggered a valid connection
                return;
            }

            // An empty or null text, or text matching no branch, goes to Run() instead of a branch
            // output.
            var keyString = m_KeyInput.GetString();
            if (String.IsNullOrEmpty(keyString))
            {
                Run();
                return;
            }

            var branch = FindBranch(keyString);

            if (branch is null)
            {
                Run();
                return;
            }

            // The branch output is looked up by Guid, and the run passes to whatever input is
            // connected to it.
            var outputFlow = FindOutput(branch.OutputGuid);
            var inputFlow = NodeTree.FindInput(outputFlow.InputReference);
            // When FindInput returns null, ExcuteRunAction is not called and the flow stops at
            // this node.
            inputFlow?.ExcuteRunAction();
        }
    }
}
