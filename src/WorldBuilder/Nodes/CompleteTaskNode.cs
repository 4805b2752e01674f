/*
 * Defines the "Complete Task" graph node, which advances a connected task node when flow reaches
 * it. Flow enters through the first input, whose RunAction either moves the task to its next entry
 * or to the entry picked in a dropdown, and then calls Run. The second input links to a task
 * description output. Its connection changes refill the dropdown and enable or disable the toggle
 * and dropdown built in InsertVisual. The toggle state and dropdown index are shared by the UI
 * callbacks and RunAction, and are saved and restored as JSON extra data.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Worldbuilder.Nodes.FileIO;

using UnityEngine;
using UnityEngine.UIElements;

using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class CompleteTaskNode : NodeBase,INodeBase
    {
        /// <summary>
        /// Flow input; its RunAction is this node's RunAction.
        /// </summary>
        InputBase m_FlowInput;
        /// <summary>
        /// Links to a TaskDescriptionOutput; RunAction finds the owning TaskNode through this
        /// input's OutputReference.
        /// </summary>
        InputBase m_TaskDescriptionInput;
        OutputBase m_FlowOutput;
        /// <summary>
        /// True means "go to the next task"; false means "jump to m_SelectedIndex". It starts true
        /// for new nodes and for files without extra data.
        /// </summary>
        bool m_GoNextIsChecked;
        /// <summary>
        /// Index into the task description's string list, restored into the dropdown whenever the
        /// task input is connected.
        /// </summary>
        int m_SelectedIndex;
        Toggle m_GoNextToggle;
        /// <summary>
        /// Created only in InsertVisual; OnTaskInputChanged and VisualizeConnect use it unguarded.
        /// </summary>
        DropdownField m_NextStateDropDown;

        //Static
        public static string NODE_GUID { get { return "2ff75ea5-7493-4c1d-91cf-bda27c408c6e"; } }
        public static string NODE_CLASS_NAME { get { return ("Complete Task"); } }

        public override Guid NodeClassGuid
        {
            get
            {
                return Guid.Parse(NODE_GUID);
            }
        }

        public override string NodeClassName
        {
            get
            {
                return NODE_CLASS_NAME;
            }
        }

        //Use internally
        public CompleteTaskNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            // A new node gets fresh slot ids, with every link set to INVALID_GUID (unconnected).
            m_FlowInput = new(NodeTree, nodeInstanceGuid, Guid.NewGuid(), "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowInput.OutputReference = NodeTree.INVALID_GUID;
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);
            m_TaskDescriptionInput = new(NodeTree, nodeInstanceGuid, Guid.NewGuid(), "Task Entry List", NodeFactory.VarType.TaskDescription, SYMBOL_CIRCLE_FILLED);
            m_TaskDescriptionInput.OutputReference = NodeTree.INVALID_GUID;
            Inputs.Add(m_TaskDescriptionInput);
            m_TaskDescriptionInput.OnOutputRefChanged += OnTaskInputChanged;

            m_FlowOutput = new(NodeTree, nodeInstanceGuid, Guid.NewGuid(), "Task", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = NodeTree.INVALID_GUID;
            Outputs.Add(m_FlowOutput);

            m_GoNextIsChecked = true;
        }

        //Use when deserializing
        public CompleteTaskNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // Slot order must match the saved entry: Inputs[0] flow, Inputs[1] task description,
            // Outputs[0] flow.
            m_FlowInput = new(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowInput.OutputReference = nodeFileEntry.Inputs[0].ConnectionGuid;
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);
            m_TaskDescriptionInput = new(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Inputs[1].Identity, "Task", NodeFactory.VarType.TaskDescription, SYMBOL_CIRCLE_FILLED);
            m_TaskDescriptionInput.OutputReference = nodeFileEntry.Inputs[1].ConnectionGuid;
            Inputs.Add(m_TaskDescriptionInput);
            m_TaskDescriptionInput.OnOutputRefChanged += OnTaskInputChanged;

            m_FlowOutput = new(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Outputs[0].Identity, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = nodeFileEntry.Outputs[0].ConnectionGuid;
            Outputs.Add(m_FlowOutput);

            // ExtraDataStringId keys the file's string table; INVALID_GUID means no settings were
            // saved, so defaults apply.
            if(nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID)
            {
                TaskExtraData taskExtraData = JsonConvert.DeserializeObject<TaskExtraData>(nodeFile.StringList[nodeFileEntry.ExtraDataStringId]);
                m_GoNextIsChecked = taskExtraData.NextIsChecked;
                m_SelectedIndex = taskExtraData.SelectedIndex;
            }
            else
            {
                m_SelectedIndex = 0;
                m_GoNextIsChecked = true;
            }
        }

        /// <summary>
        /// Shape of the JSON written by GetExtraData, for example
        /// {"NextIsChecked":false,"SelectedIndex":2}.
        /// </summary>
        [Serializable]
        private class TaskExtraData
        {
            public bool NextIsChecked;
            public int SelectedIndex;
        }

        /// <summary>
        /// Called when the task input's link changes. A valid guid loads the task's entry strings
        /// into the dropdown; INVALID_GUID empties it.
        /// </summary>
        void OnTaskInputChanged(Guid guid)
        {
            if(guid != NodeTree.INVALID_GUID)
            {
                TaskNode.TaskDescription description = m_TaskDescriptionInput.GetTaskDescription();
                // No description leaves the UI untouched, skipping VisualizeConnect below.
                if (description == null)
                    return;

                m_NextStateDropDown.choices = description.StringList();
                // Reapplies the saved selection after the choices are replaced.
                m_NextStateDropDown.index = m_SelectedIndex;
            }
            else
            {
                m_NextStateDropDown.choices = new List<string>();
            }

            VisualizeConnect(guid != NodeTree.INVALID_GUID);
        }

        /// <summary>
        /// Sets the visualizer before the base call so later redraws have a target, then adds the
        /// toggle and a dropdown placed at child index 2 of the node box.
        /// </summary>
        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            m_NodeTreeVisualizer = visualizer;
            base.InsertVisual(m_NodeTreeVisualizer, root, position);

            m_GoNextToggle = new();
            m_GoNextToggle.label = "Complete Task (next)";
            m_NodeBox.Add(m_GoNextToggle);
            m_GoNextToggle.RegisterCallback<ChangeEvent<bool>>(OnCheckBox);
            m_GoNextToggle.value = m_GoNextIsChecked;

            m_NextStateDropDown = new();
            m_NextStateDropDown.RegisterValueChangedCallback(OnDropdownChanged);
            m_NodeBox.Insert(2, m_NextStateDropDown);

            if (Inputs[1].HasValidConnection())
            {
                m_NextStateDropDown.index = m_SelectedIndex;
            }
            else
            {
                // With no task linked there is nothing to choose, so the dropdown starts hidden.
                m_NextStateDropDown.style.display = DisplayStyle.None;
            }
            // Brings the dropdown contents and enabled state in line with the current connection.
            OnTaskInputChanged(Inputs[1].InputGuid);

        }

        /// <summary>
        /// The dropdown matters only when "next" is unchecked, so it is hidden while the toggle is
        /// on.
        /// </summary>
        void VisualizeGoNextCheck()
        {
            if (m_NextStateDropDown == null)
                return;

            if (m_GoNextIsChecked)
            {
                m_NextStateDropDown.style.display = DisplayStyle.None;
            }
            else
            {
                m_NextStateDropDown.style.display = DisplayStyle.Flex;
            }

            m_NodeTreeVisualizer.ForceRedraw();
        }

        /// <summary>
        /// Without a task link the toggle is forced back to "next", and both controls are greyed
        /// out.
        /// </summary>
        void VisualizeConnect(bool isConnected)
        {
            if (!isConnected)
            {
                m_GoNextToggle.value = true;
            }

            VisualizeGoNextCheck();

            m_GoNextToggle.SetEnabled(isConnected);
            m_NextStateDropDown.SetEnabled(isConnected);
        }

        void OnCheckBox(ChangeEvent<bool> evt)
        {
            m_GoNextIsChecked = evt.newValue;
            VisualizeGoNextCheck();
        }

        void OnDropdownChanged(ChangeEvent<string> evt)
        {
            // Stores the index, not the string, because RunAction passes an index to
            // SetCurrentTask.
            m_SelectedIndex = m_NextStateDropDown.index;
        }

        public override string GetExtraData(NodeFile nodeFile)
        {
            TaskExtraData taskExtraData = new TaskExtraData() { NextIsChecked = m_GoNextIsChecked, SelectedIndex = m_SelectedIndex };
            return JsonConvert.SerializeObject(taskExtraData);
        }

        /// <summary>
        /// Without a task link it only calls Run. If the link exists but no TaskDescriptionOutput
        /// or owning TaskNode is found, it returns without calling Run.
        /// </summary>
        public void RunAction()
        {

            if(!m_TaskDescriptionInput.HasValidConnection())
            {
                //can run and there is no task
                Run();
                return;
            }

            var taskOutput = NodeTree.FindOutput(m_TaskDescriptionInput.OutputReference) as TaskDescriptionOutput;
            if (taskOutput == null)
                return;

            var taskNode = NodeTree.FindNode(taskOutput.OwnerGuid) as TaskNode;
            if (taskNode == null)
                return;

            // With the saved example above, NextIsChecked false, this calls SetCurrentTask(2).
            if(m_GoNextIsChecked)
            {
                taskNode.SetNextTask();
            }
            else
            {
                taskNode.SetCurrentTask(m_SelectedIndex);
            }

            Run();

        }

    }
}
