/*
 * Keeps an ordered list of named tasks, each with its own flow output, and forwards an incoming
 * flow signal to whatever is connected to the current task's output. Tasks are added through a
 * text field and plus button, reordered or deleted with buttons on each row, and saved as JSON
 * extra data. Output 0 is the task-list output, which hands out the live TaskDescription; the
 * outputs after it are task flow outputs in list order. SetCurrentTask and SetNextTask move the
 * current task and use each entry's Done flag to cycle through tasks not yet visited.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes
{
    public class TaskNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "3835b89e-fb77-4bb7-b2d8-37bd97e380ff"; } }
        public static string NODE_CLASS_NAME { get { return "Tasks"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        private InputBase m_FlowInput;
        private OutputBase m_TaskEntryListOutput;
        private TextField m_TextField;
        private VisualElement m_TextBackground;
        private Button m_PlusButton;
        private StyleColor m_TextDefaultColor;
        private string m_TaskNameInInputField;
        /// <summary>
        /// Background colour that OnValueChanged applies when the typed name is empty or already
        /// taken.
        /// </summary>
        private StyleColor TextWarningColor {
            get {
                return new Color(0.98046875f, 0.6875f, 0.6875f);
            }
        }
        [Serializable]
        public class TaskEntry
        {
            /// <summary>
            /// Identity of the flow output that belongs to this task; InsertVisual and RunAction
            /// look that output up by this value.
            /// </summary>
            public System.Guid OutputGuid;
            public string TaskName;
            /// <summary>
            /// Marks a task as already visited, and it does not survive a load because the loading
            /// constructor clears it.
            /// </summary>
            public bool Done;
        }

        public class TaskDescription
        {
            public List<TaskEntry> TaskList = new List<TaskEntry>();
            /// <summary>
            /// Holds the current task's name rather than an index, and FindTask matches it without
            /// regard to case.
            /// </summary>
            public string CurrentTask = "";

            public List<string> StringList()
            {
                List<string> list = new List<string>();
                foreach (var item in TaskList)
                {
                    list.Add(item.TaskName);
                }
                return list;
            }

        }


        private Dictionary<System.Guid, string> m_ConnectorList = new Dictionary<System.Guid, string>();
        private TaskDescription m_TaskDescription = new TaskDescription();

        /// <summary>
        /// Returns the live instance, so the task-list output's getter sees later edits to the
        /// list.
        /// </summary>
        public TaskDescription GetTaskDescription { get { return m_TaskDescription; } }

        public TaskNode(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            // inputs
            m_FlowInput = new InputBase(NodeTree, nodeInstanceGuid, System.Guid.NewGuid(), "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            // Flow arriving on this input calls RunAction.
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);

            // outputs
            m_TaskEntryListOutput = new TaskDescriptionOutput(NodeTree, nodeInstanceGuid, System.Guid.NewGuid(), () => { return GetTaskDescription; });
            m_TaskEntryListOutput.DisplayName = "Task List";
            Outputs.Add(m_TaskEntryListOutput);

            CanEditTitle = true;
        }

        public TaskNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            m_FlowInput = new InputBase(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowInput.OutputReference = nodeFileEntry.Inputs[0].ConnectionGuid;
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);


            m_TaskEntryListOutput = new TaskDescriptionOutput(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Outputs[0].Identity, () => { return GetTaskDescription; });
            m_TaskEntryListOutput.InputReference = nodeFileEntry.Outputs[0].ConnectionGuid;
            m_TaskEntryListOutput.DisplayName = "Task List";
            Outputs.Add(m_TaskEntryListOutput);


            CanEditTitle = true;
            Title = nodeFileEntry.Title;

            // Outputs after the first are task flow outputs, restored with their saved identities
            // and connections; InsertVisual later sets their display names from the task list.
            for (int i = 1; i < nodeFileEntry.Outputs.Count; i++)
            {
                var output = new OutputBase(NodeTree, NodeInstanceGuid, nodeFileEntry.Outputs[i].Identity, "", NodeFactory.VarType.Flow, SYMBOL_CIRCLE_FILLED);
                output.InputReference = nodeFileEntry.Outputs[i].ConnectionGuid;
                Outputs.Add(output);
            }

            if (nodeFileEntry.ExtraDataStringId == NodeTree.INVALID_GUID)
            {
                return;
            }
            string json = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
            // The JSON is the list written by GetExtraData, and each entry's OutputGuid ties it to
            // one of the outputs restored above.
            m_TaskDescription.TaskList = JsonConvert.DeserializeObject<List<TaskEntry>>(json);
            foreach (var item in m_TaskDescription.TaskList)
            {
                // Saved Done flags are discarded, so every load starts with no task visited.
                item.Done = false;
            }
            m_TaskDescription.CurrentTask = m_TaskDescription.TaskList.Count > 0 ? m_TaskDescription.TaskList[0].TaskName : "";
            // The current task is already the first entry, so this marks that entry Done and then
            // clears it again, leaving the first task current and not Done; with no tasks it keeps
            // the empty name.
            SetCurrentTask(m_TaskDescription.CurrentTask);
        }

        /// <summary>
        /// Marks the current task Done and moves to the first task in list order that is not Done.
        /// If every task is Done, it clears all flags, and with two or more tasks it runs once more
        /// so that the current task is skipped. For example, with [A,B] both Done and B current,
        /// the flags reset, the repeat marks B Done again and picks A. A single task simply stays
        /// current.
        /// </summary>
        public void SetNextTask()
        {
            if (m_TaskDescription.TaskList.Count == 0)
            {
                m_TaskDescription.CurrentTask = "";
                return;
            }
            var taskInList = FindTask(m_TaskDescription.CurrentTask);
            if (taskInList != null)
            {
                taskInList.Done = true;
            }
            foreach (var item in m_TaskDescription.TaskList)
            {
                if (!item.Done)
                {
                    m_TaskDescription.CurrentTask = item.TaskName;
                    return;
                }
            }
            foreach (var item in m_TaskDescription.TaskList)
            {
                item.Done = false;
            }
            if (m_TaskDescription.TaskList.Count > 1)
            {
                SetNextTask();
                return;
            }
            m_TaskDescription.CurrentTask = m_TaskDescription.TaskList[0].TaskName;
        }

        public void SetCurrentTask(int index)
        {
            // Out-of-range indexes, negatives included, are ignored and leave the current task
            // unchanged.
            if (index >= 0 && m_TaskDescription.TaskList.Count > index)
            {
                SetCurrentTask(m_TaskDescription.TaskList[index].TaskName);
            }
        }
        public void SetCurrentTask(string taskName)
        {
            if (m_TaskDescription.TaskList.Count == 0)
            {
                m_TaskDescription.CurrentTask = taskName;
                return;
            }
            // The outgoing task is marked Done before the switch, so SetNextTask will later pass
            // over it.
            var taskInList = FindTask(m_TaskDescription.CurrentTask);
            if (taskInList != null)
            {
                taskInList.Done = true;
            }
            var newTask = FindTask(taskName);
            // If no task has that name, the current task stays the same even though it has just
            // been marked Done.
            if (newTask != null)
            {
                newTask.Done = false;
                m_TaskDescription.CurrentTask = taskName;
            }
        }

        private TaskEntry FindTask(string taskName)
        {
            // An empty or null name selects the first task when there is one, so a node whose
            // current name is empty still resolves to a task in RunAction.
            if (string.IsNullOrEmpty(taskName) && m_TaskDescription.TaskList.Count > 0)
            {
                return m_TaskDescription.TaskList[0];
            }
            // The comparison ignores case, the same rule OnValueChanged uses to reject duplicate
            // names.
            string name = taskName.ToLower();
            foreach (var task in m_TaskDescription.TaskList)
            {
                if (task.TaskName.ToLower() == name)
                {
                    return task;
                }
            }
            return null;
        }

        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);

            InsertTopBox(root);

            // Every output connector after the first (the task-list output) is dropped, then one
            // row per task is added back from the task list, so the rows follow list order;
            // OnClickedUpDownButton depends on this when it re-inserts the node.
            var outputs = m_OutputBox.Query(null, "outputconnector").ToList();


            for (int i = 1; i < outputs.Count; i++)
            {
                m_OutputBox.Remove(outputs[i]);
            }

            foreach (var task in m_TaskDescription.TaskList)
            {
                // Task outputs are resolved through the tree by OutputGuid; a task whose output
                // cannot be found keeps its list entry but gets no row.
                var output = NodeTree.FindOutput(task.OutputGuid);
                if (output == null)
                {
                    Debug.LogWarning("could not find output for Task " + task.TaskName + "!");
                    continue;
                }
                AddTaskVisual(task.TaskName, output);
                // The display name must equal the task name, because the up, down and delete
                // handlers find the task entry by matching this name.
                output.DisplayName = task.TaskName;
            }
        }

        private void InsertTopBox(VisualElement root)
        {
            VisualElement topBox = new VisualElement();
            topBox.AddToClassList("node-editor-enter-task");

            m_PlusButton = new Button();
            m_PlusButton.AddToClassList("node-editor-add-task-button");
            m_PlusButton.style.backgroundImage = NodeTree.ReferenceProvider.IconProvider.GetIconByName("LogicEditorAdd");
            m_PlusButton.clicked += () => OnPlusButtonClicked() ;
            // The button starts disabled, and OnValueChanged enables it only for a non-empty name
            // that is not already in use.
            m_PlusButton.SetEnabled(false);

            m_TextField = NodeTree.ReferenceProvider.ElementFactory.CreateTextField(null, "", TextFieldStyles.DisplayAndEdit, "", "");
            m_TextField.delegatesFocus = true;
            m_TextField.style.marginLeft = 2;
            m_TextField[0].style.marginLeft = 0;
            m_TextField.RegisterCallback<ChangeEvent<string>>(OnValueChanged);
            // Enter and keypad Enter act like clicking the plus button; the enabled check inside
            // OnPlusButtonClicked stops this path from adding an invalid name.
            m_TextField.RegisterCallback<KeyDownEvent>((ev) => {
                if (ev.keyCode == KeyCode.KeypadEnter || ev.keyCode == KeyCode.Return)
                {
                    OnPlusButtonClicked();
                }
            });

            m_TextBackground = m_TextField.Q<VisualElement>("unity-text-input");
            m_TextDefaultColor = m_TextBackground.style.backgroundColor;

            topBox.Add(m_TextField);
            topBox.Add(m_PlusButton);
            m_NodeBox.Add(topBox);
        }

        void OnPlusButtonClicked()
        {
            // This check is needed because the Enter key handler calls this method directly, even
            // while the button is disabled.
            if (!m_PlusButton.enabledSelf) { return; }

            System.Guid newId = System.Guid.NewGuid();
            var flowOut = new OutputBase(NodeTree, NodeInstanceGuid, newId, m_TaskNameInInputField, NodeFactory.VarType.Flow, SYMBOL_CIRCLE_FILLED);
            flowOut.InputReference = NodeTree.INVALID_GUID;
            Outputs.Add(flowOut);
            // The output is also registered in the tree's output table, so NodeTree.FindOutput in
            // InsertVisual can resolve it by OutputGuid after a rebuild.
            NodeTree.Outputs.Add(flowOut.OutputGuid, flowOut);

            var entry = new TaskEntry() { Done = false, OutputGuid = newId, TaskName = m_TaskNameInInputField };

            m_TaskDescription.TaskList.Add(entry);

            AddTaskVisual(m_TaskNameInInputField, flowOut);

            // Disables the button and empties the field, so a further task needs a new valid name
            // to be typed.
            m_PlusButton.SetEnabled(false);
            m_TextField.value = "";
        }

        void AddTaskVisual(string taskName, WorldBuilder.Nodes.IO.OutputBase flowOut)
        {

            // AddOutputConnector builds the default connector, and its contents are then cleared
            // and replaced with a row holding delete, up and down buttons, the task label and a
            // new connector symbol.
            flowOut.AddOutputConnector(m_NodeTreeVisualizer, SYMBOL_FLOW);
            flowOut.OutputConnectorBox.Clear();
            VisualElement entryElem = new VisualElement();
            entryElem.AddToClassList("task_output");
            VisualElement upDownBox = new VisualElement();
            upDownBox.AddToClassList("node-editor-task_output-buttons");
            Button minusButton = new Button();
            upDownBox.Add(minusButton);
            minusButton.AddToClassList("task_minusbutton");
            minusButton.style.backgroundImage = NodeTree.ReferenceProvider.IconProvider.GetIconByName("LogicEditorDelete");
            minusButton.clicked += () => OnClickedMinusButton(flowOut);
            Button upButton = new Button();
            upButton.AddToClassList("up_button");
            upButton.style.backgroundImage = NodeTree.ReferenceProvider.IconProvider.GetIconByName("LogicEditorUp");
            upButton.clicked += () => OnClickedUpButton(flowOut);
            Button downButton = new Button();
            downButton.AddToClassList("down_button");
            downButton.style.backgroundImage = NodeTree.ReferenceProvider.IconProvider.GetIconByName("LogicEditorDown");
            downButton.clicked += () => OnClickedDownButton(flowOut);

            upDownBox.Add(upButton);
            upDownBox.Add(downButton);
            Label label = new Label();
            label.AddToClassList("task_label");
            label.text = taskName;

            entryElem.Add(upDownBox);
            entryElem.Add(label);
            flowOut.ConnectorSymbol = new VisualElement();
            flowOut.ConnectorSymbol.AddToClassList("outputconnector_symbol");
            flowOut.ConnectorSymbol.AddToClassList(SYMBOL_FLOW);
            // The manipulator lets a connection be dragged from this new symbol, which takes the
            // place of the one AddOutputConnector created.
            flowOut.ConnectorSymbol.AddManipulator(new Worldbuilder.Nodes.Manipulators.ManipulateConnection(m_NodeTreeVisualizer, m_NodeTreeVisualizer.Zoomer));
            flowOut.OutputConnectorBox.Add(entryElem);
            flowOut.OutputConnectorBox.Add(flowOut.ConnectorSymbol);
            m_OutputBox.Add(flowOut.OutputConnectorBox);
        }

        private void OnClickedDownButton(WorldBuilder.Nodes.IO.OutputBase flowOut)
        {
            OnClickedUpDownButton(flowOut, 1);
        }

        private void OnClickedUpButton(WorldBuilder.Nodes.IO.OutputBase flowOut)
        {
            OnClickedUpDownButton(flowOut, -1);
        }

        /// <summary>
        /// Moves a task one place up (-1) or down (+1) in both the task list and Outputs, then
        /// rebuilds the node's visual at its old position. The entry is matched by name, and only
        /// when the target index is in range. For example, with [A,B,C], moving C down gives a
        /// target of 3, which fails, so nothing changes.
        /// </summary>
        private void OnClickedUpDownButton(WorldBuilder.Nodes.IO.OutputBase flowOut, int direction)
        {
            var oldName = flowOut.DisplayName;
            TaskEntry upperEntry = null;
            int upperIndex = 0;
            int index = 0;
            foreach (var item in m_TaskDescription.TaskList)
            {
                int nextIndex = index + direction;
                if (item.TaskName == oldName && nextIndex >= 0 && nextIndex < m_TaskDescription.TaskList.Count)
                {
                    upperEntry = item;
                    break;
                }
                index++;
            }
            if (upperEntry == null)
            {
                return;
            }
            m_TaskDescription.TaskList.Remove(upperEntry);

            // The index is the entry's position before removal, so removing it and inserting at
            // index+direction swaps it with its neighbour; for example, B at 1 moved up lands at
            // 0.
            m_TaskDescription.TaskList.Insert(index + direction, upperEntry);
            int nodeIndex = Outputs.IndexOf(flowOut);
            Outputs.Remove(flowOut);
            // Outputs holds the task-list output at index 0 ahead of the task outputs, so applying
            // the same move here keeps both orders in step.
            Outputs.Insert(nodeIndex + direction, flowOut);
            var pos = new Vector2(m_NodeBox.layout.x, m_NodeBox.layout.y);
            var editor = m_NodeBox.parent;
            // The node box is removed and InsertVisual runs again, so the rows are rebuilt in the
            // new order at the saved layout position.
            editor.Remove(m_NodeBox);
            InsertVisual(m_NodeTreeVisualizer, editor, pos);
            m_NodeTreeVisualizer.ForceRedraw();
        }

        private void OnClickedMinusButton(WorldBuilder.Nodes.IO.OutputBase flowOut)
        {
            var name = flowOut.DisplayName;
            // Removes the row, the output and the first task entry whose name equals the output's
            // display name; the loop breaks right after Remove, so the foreach does not continue
            // over the changed list.
            flowOut.OutputConnectorBox.parent.Remove(flowOut.OutputConnectorBox);
            Outputs.Remove(flowOut);
            foreach (var item in m_TaskDescription.TaskList)
            {
                if (item.TaskName == name)
                {
                    m_TaskDescription.TaskList.Remove(item);
                    break;
                }
            }
            m_NodeTreeVisualizer.ForceRedraw();
        }
        void OnValueChanged(ChangeEvent<string> e)
        {
            // Only spaces are trimmed from both ends; tabs and other whitespace stay.
            m_TaskNameInInputField = e.newValue.Trim(' ');
            // A result of -1 means no task has the name. An existing name, matched without regard
            // to case, or "next" (which returns -2) turns the field to the warning colour and
            // disables the button.
            if (TaskNameToIndex(m_TaskNameInInputField) == -1 && m_TaskNameInInputField.Length > 0)
            {
                m_TextBackground.style.backgroundColor = m_TextDefaultColor;
                m_PlusButton.SetEnabled(true);
                return;
            }
            m_TextBackground.style.backgroundColor = TextWarningColor;
            m_PlusButton.SetEnabled(false);
        }

        private int TaskNameToIndex(string name)
        {
            name = name.ToLower();
            for (int i = 0; i < m_TaskDescription.TaskList.Count; i++)
            {
                if (name == m_TaskDescription.TaskList[i].TaskName.ToLower())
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

        public override string GetExtraData(NodeFile nodeFile)
        {
            // Serializes OutputGuid, TaskName and Done for every entry, though the loading
            // constructor clears Done again.
            return JsonConvert.SerializeObject(m_TaskDescription.TaskList);
        }

        public void RunAction()
        {
            // RunAction does not advance the current task; it only passes the run on to the input
            // wired to the current task's output. It does nothing when no task resolves or that
            // output has no connected input.
            var taskInList = FindTask(m_TaskDescription.CurrentTask);
            if (taskInList == null)
            {
                return;
            }
            var output = FindOutput(taskInList.OutputGuid);
            var input = NodeTree.FindInput(output.InputReference);
            if (input != null)
            {
                input.ExcuteRunAction();
            }
            return;
        }
    }
}
