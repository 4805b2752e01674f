/*
 * Output carrying a TaskNode.TaskDescription, built on StringOutput with no string getter and no
 * editable field. Reads of TaskDescriptionValue use a supplied function, or fall back to the
 * linked input's task description while that input is connected and to the stored value otherwise.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.Manipulators;

namespace WorldBuilder.Nodes.IO
{
    public class TaskDescriptionOutput : StringOutput
    {
        private TaskNode.TaskDescription m_TaskDescription;
        private Func<TaskNode.TaskDescription> GetTaskDescription;

        /// <summary>
        /// Reads go through GetTaskDescription; the setter only stores the value that the default
        /// getter falls back to.
        /// </summary>
        public TaskNode.TaskDescription TaskDescriptionValue
        {
            get { return GetTaskDescription.Invoke();}
            set { m_TaskDescription = value; }
        }

        private TaskNode.TaskDescription InternalGetTaskDescription()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase input = NodeTree.FindInput(LinkedInputReference);
                if (input.HasValidConnection())
                {
                    return input.GetTaskDescription();
                }
            }
            return m_TaskDescription;
        }
        public TaskDescriptionOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<TaskNode.TaskDescription> getValue) 
            : base(nodeTree, ownerGuid, outputGuid, null, false)
        {
            if (getValue != null)
            {
                GetTaskDescription = getValue;
            }
            else
            {
                GetTaskDescription = InternalGetTaskDescription;
            }

            Type = NodeFactory.VarType.TaskDescription;
            m_SymbolColor = NodeTree.VarTypeColor(NodeFactory.VarType.TaskDescription);
        }
    }
};
